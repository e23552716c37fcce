using Google.Hpe.Scoping;

namespace Google.Play.Games.Service.Phenotype
{
    /// <summary>
    /// Provides the feature flags.
    /// </summary>
    public interface IPhenotypeModule
    {
        Scoped<FlagsController> FlagsController { get; }
    }
}
