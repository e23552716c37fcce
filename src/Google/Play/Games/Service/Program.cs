/*
 * Builds the storage on the SQLite file and the library state module with flags from the second
 * argument, gives the module an app library observable held here, and prints each published
 * library and legacy state as JSON on standard output. After Start it awaits the mutable state,
 * then reads one command per line: app-library and library commit a parsed message, and system
 * saves a state and prints it reloaded. Shutdown runs once input ends.
 */
using Google.Hpe.Service.AppLibrary;
using Google.Play.Games.DataStore;
using Google.Play.Games.Observables;
using Google.Play.Games.Service.PcGameLibrary.Api;
using Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState;
using Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage;
using Google.Play.Games.Service.Phenotype;
using Google.Protobuf;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Google.Play.Games.Service
{
    /// <summary>
    /// Starts the PC game library state module on a database file and a flags file, and drives it
    /// with the commands read from standard input.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PcGameLibraryService <database-file> <flags-file>");
                // Exit code 2 marks a usage error; 0 is returned after input ends normally.
                return 2;
            }

            var storage = new PcGameLibraryStorage(new SqliteDataStore(args[0]));
            var module = new PcGameLibraryStateModule(storage, new StatePersister(), new PhenotypeModule(args[1]));
            // Stands in for the app library module, which this program does not hold.
            var appLibrary = new MutableProtoObservable<AppLibraryModuleState>(new AppLibraryModuleState());
            module.SetAppLibraryObservable(appLibrary);
            // Both subscriptions are made before Start, and SetAppLibraryObservable is called
            // before the legacy observable is requested, the order the tests also use.
            module.GetPcGameLibraryModuleState().Subscribe(state => Print("library", state));
            (await module.GetLegacyPcGameLibraryAsync()).Subscribe(state => Print("legacy", state));
            // Fetched once and kept: the module test expects a second call to return
            // Scoped.Invalidated.
            var mutableState = module.GetMutableState();
            module.Start();
            var libraryState = await mutableState.Value;
            Console.WriteLine($"pmi-enabled: {module.IsPmiEnabled}");

            string? line;
            while ((line = Console.ReadLine()) is not null)
            {
                // Splitting at the first space only keeps the JSON whole: "library {"a": 1}" gives
                // the command library and the JSON {"a": 1}. A bare command leaves the JSON empty.
                var parts = line.Split(' ', 2);
                var json = parts.Length > 1 ? parts[1] : "";
                try
                {
                    switch (parts[0])
                    {
                        case "app-library":
                            appLibrary.Commit(AppLibraryModuleState.Parser.ParseJson(json));
                            break;
                        case "library":
                            libraryState.Commit(PcGameLibraryModuleState.Parser.ParseJson(json));
                            break;
                        case "system":
                            await storage.SaveSystemStateAsync(SystemPcGameModuleState.Parser.ParseJson(json));
                            // Prints the reloaded state rather than the input, so the output shows
                            // what the storage returned.
                            await Print("system", await storage.LoadSystemStateAsync());
                            break;
                        default:
                            Console.Error.WriteLine($"unknown command: {parts[0]}");
                            break;
                    }
                }
                catch (IOException ex)
                {
                    // The protobuf JSON parser reports bad input with IOException subtypes, so a
                    // bad message is reported and the loop goes on; other exceptions leave Main.
                    Console.Error.WriteLine($"invalid {parts[0]} message: {ex.Message}");
                }
            }

            module.Shutdown();
            return 0;
        }

        private static Task Print(string name, IMessage message)
        {
            Console.WriteLine($"{name}: {JsonFormatter.Default.Format(message)}");
            return Task.CompletedTask;
        }
    }
}
