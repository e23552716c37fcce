/*
 * Tests PcGameLibraryStorage against a SQLite store. Saved library and system state must load back
 * without the dropped games, and missing or unparsable bytes must load as empty state. The storage
 * filter, given no filters, must return emptied state while leaving its argument intact. The
 * System helper builds system state from a library's "home" games, so both kinds of state come
 * from one fixture.
 */
using Google.Play.Games.DataStore;
using Google.Play.Games.Service.PcGameLibrary.Api;
using Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PcGameLibraryService.Tests
{
    public class PcGameLibraryStorageTests
    {
        /// <summary>
        /// xUnit creates a new test-class instance for each test, so each test gets its own store
        /// on a fresh temp file.
        /// </summary>
        private readonly SqliteDataStore _dataStore = new(Games.TempFile());

        private static SystemPcGameModuleState System(PcGameLibraryModuleState library)
        {
            return new SystemPcGameModuleState { PcGameStates = { library.PcGameLibraries["home"].PcGames } };
        }

        [Fact]
        public async Task RoundTrips_KeepOnlyInstalledInstallingAndPausedGames()
        {
            var storage = new PcGameLibraryStorage(_dataStore);
            // The saved state holds both kept and dropped games, but the expected state is built
            // from the kept games alone, in both library and system form.
            var saved = Games.Library(Games.Kept().Concat(Games.Dropped()).ToArray());
            var expected = Games.Library(Games.Kept());

            await storage.SaveLibraryStateAsync(saved);
            await storage.SaveSystemStateAsync(System(saved));

            Assert.Equal(expected, await storage.LoadLibraryStateAsync());
            Assert.Equal(System(expected), await storage.LoadSystemStateAsync());
        }

        [Fact]
        public async Task Loads_AsEmpty_WhenNothingIsStoredOrTheBytesAreCorrupt()
        {
            var storage = new PcGameLibraryStorage(_dataStore);
            Assert.Equal(new PcGameLibraryModuleState(), await storage.LoadLibraryStateAsync());
            Assert.Equal(new SystemPcGameModuleState(), await storage.LoadSystemStateAsync());

            byte[] corrupt = [0xFF, 0xFF, 0xFF];
            // Writes the bytes straight through the data store, bypassing the storage's
            // serialisation, so the loads that follow must cope with them and fall back to empty
            // state.
            await _dataStore.SavePcGameLibraryModuleStateAsync(new() { PcGameLibraryModuleStateBytes = corrupt });
            await _dataStore.SaveSystemPcGameModuleStateAsync(new() { SystemPcGameModuleStateBytes = corrupt });

            Assert.Equal(new PcGameLibraryModuleState(), await storage.LoadLibraryStateAsync());
            Assert.Equal(new SystemPcGameModuleState(), await storage.LoadSystemStateAsync());
        }

        [Fact]
        public void Filter_WithNoFilters_EmptiesEachLibraryAndLeavesTheArgument()
        {
            var library = Games.Library(Games.Installed());
            var system = System(library);

            var filteredLibrary = new PcGameLibraryStorageFilter().Filter(library);
            var filteredSystem = new PcGameLibraryStorageFilter().Filter(system);

            Assert.Empty(filteredLibrary.PcGameLibraries["home"].PcGames);
            Assert.Empty(filteredSystem.PcGameStates);
            // These checks show that the filter works on copies: the input library and system
            // state still hold their games afterwards.
            Assert.Equal(Games.Library(Games.Installed()), library);
            Assert.Single(system.PcGameStates);
        }
    }
}
