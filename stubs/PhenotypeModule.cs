// Stand-in for the flag service, which can't be had here: the flags come from a JSON file
// (protobuf's JSON form of Flags) instead of the server.
using Google.Hpe.Scoping;
using System.IO;
using System.Threading.Tasks;

namespace Google.Play.Games.Service.Phenotype
{
    /// <summary>
    /// An <see cref="IPhenotypeModule" /> whose flags are read from a JSON file.
    /// </summary>
    public sealed class PhenotypeModule : IPhenotypeModule
    {
        public PhenotypeModule(string flagsPath)
        {
            var flags = Flags.Parser.ParseJson(File.ReadAllText(flagsPath));
            FlagsController = new Scoped<FlagsController>(Task.FromResult(new FlagsController(flags)));
        }

        public Scoped<FlagsController> FlagsController { get; }
    }
}
