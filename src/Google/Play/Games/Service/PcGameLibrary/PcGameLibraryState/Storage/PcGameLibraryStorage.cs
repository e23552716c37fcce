/*
 * Persists the PC game library state and the system game state as serialized protobuf bytes in the
 * data store, one row type per state. Each load reads the bytes, parses them and passes the result
 * through a shared filter that returns a pruned copy holding only installed, installing or paused
 * games. A load falls back to a new empty state when the bytes are empty or when anything throws.
 * Saves serialize the given state as is, with no filtering and no exception handling, so store
 * failures reach the caller.
 */
using Google.Hpe.Utils;
using Google.Protobuf;
using Google.Play.Games.DataStore;
using Google.Play.Games.Logging;
using Google.Play.Games.Service.PcGameLibrary.Api;
using System.Linq;
using System.Threading.Tasks;

namespace Google.Play.Games.Service.PcGameLibrary.PcGameLibraryState.Storage
{
    /// <summary>
    /// An IPcGameLibraryStorage implementation which loads and saves the PcGameLibrary state to the local device storage.
    /// </summary>
    public class PcGameLibraryStorage : IPcGameLibraryStorage
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        private readonly IDataStore _dataStore;
        /// <summary>
        /// A game survives if any one predicate is true, so a paused game that is not installed is
        /// kept, while a game with all three flags false is removed; both load methods share this
        /// instance.
        /// </summary>
        private readonly PcGameLibraryStorageFilter _pcGameLibraryStorageFilter
            = new PcGameLibraryStorageFilter(
                pcGameState => pcGameState.IsInstallComplete,
                pcGameState => pcGameState.IsInstalling,
                pcGameState => pcGameState.IsPaused);

        /// <summary>
        /// Constructor to initialize the PC game library storage with a data store.
        /// The data store is a SQL database that stores the PC game library state. 
        /// </summary>
        /// <param name="dataStore">The data store.</param>
        public PcGameLibraryStorage(IDataStore dataStore)
        {
            _dataStore = Require.NotNull(dataStore);
        }

        /// <inheritdoc />
        public async Task<PcGameLibraryModuleState> LoadLibraryStateAsync()
        {
            // The store call, reading the bytes and parsing all sit inside this block, so any
            // failure, including malformed bytes, yields an empty state instead of an exception.
            try
            {
                var serializedState =  await _dataStore.LoadPcGameLibraryModuleStateAsync();
                var state = serializedState.PcGameLibraryModuleStateBytes;
                // Zero-length bytes mean no state has been stored yet, and parsing is skipped.
                if (state.Length == 0)
                {
                    _log.Warn($"No {nameof(PcGameLibraryModuleState)} found in the database.");
                    return new PcGameLibraryModuleState();
                }

                var pcGameLibraryModuleState = PcGameLibraryModuleState.Parser.ParseFrom(state);
                // keeps only the installed, installing or paused games in the PcGameLibrary cache.
                var filteredLibrary = _pcGameLibraryStorageFilter.Filter(pcGameLibraryModuleState);
                // Logs the whole filtered state, not just a message.
                _log.Info($"{nameof(PcGameLibraryModuleState)} read from DB: {filteredLibrary}");
                return filteredLibrary;
            }
            catch (System.Exception ex)
            {
                // Unlike the system load, this warning includes the exception text.
                _log.Warn($"Error loading {nameof(PcGameLibraryModuleState)} from DB. Returning empty state {ex}");
                return new PcGameLibraryModuleState();
            }
        }

        /// <inheritdoc />
        public async Task<SystemPcGameModuleState> LoadSystemStateAsync()
        {
            try
            {
                // Same load, fallback and filter sequence as the library state, but for the system
                // row.
                var serializedState = await _dataStore.LoadSystemPcGameModuleStateAsync();
                var state = serializedState.SystemPcGameModuleStateBytes;
                if (state.Length == 0)
                {
                    _log.Warn($"No {nameof(SystemPcGameModuleState)} found in the database.");
                    return new SystemPcGameModuleState();
                }

                var systemPcGameModuleState = SystemPcGameModuleState.Parser.ParseFrom(state);
                // keeps only the installed, installing or paused games in the SystemStore cache.
                var filteredSystem = _pcGameLibraryStorageFilter.Filter(systemPcGameModuleState);
                // Only a message is logged here; the state contents are not.
                _log.Info($"{nameof(SystemPcGameModuleState)} read from DB");
                return filteredSystem;
            }
            catch (System.Exception)
            {
                _log.Warn($"Error loading {nameof(SystemPcGameModuleState)} from DB. Returning empty state.");
                return new SystemPcGameModuleState();
            }
        }

        /// <inheritdoc />
        public async Task SaveLibraryStateAsync(PcGameLibraryModuleState state)
        {
            // The state is written unfiltered, so games that are not installed, installing or
            // paused stay in the stored row until the next load drops them from the returned copy.
            var serializedState = state.ToByteArray();
            var pcGameLibraryData = new PcGameLibraryModuleStateRowData
            {
                PcGameLibraryModuleStateBytes = serializedState
            };
            await _dataStore.SavePcGameLibraryModuleStateAsync(pcGameLibraryData);
        }

        /// <inheritdoc />
        public async Task SaveSystemStateAsync(SystemPcGameModuleState state)
        {
            // Mirrors the library save for the system row; exceptions from the store are not
            // caught.
            var serializedState = state.ToByteArray();
            var systemPcGameModuleData = new SystemPcGameModuleStateRowData
            {
                SystemPcGameModuleStateBytes = serializedState
            };
            await _dataStore.SaveSystemPcGameModuleStateAsync(systemPcGameModuleData);
        }
    }
}
