/*
 * Keeps each module state as one BLOB row of a module_state table, keyed by a fixed name per
 * state. Each load or save opens its own connection through OpenAsync, which first creates the
 * table if absent, so a new or empty database file works on the first call. A load of a name with
 * no row returns an empty array, and a save inserts or overwrites, so the table holds at most one
 * row per name.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Threading.Tasks;

namespace Google.Play.Games.DataStore
{
    /// <summary>
    /// An <see cref="IDataStore" /> on a SQLite database file, one row a state.
    /// </summary>
    public sealed class SqliteDataStore : IDataStore
    {
        /// <summary>
        /// These strings are the stored primary keys; renaming one makes loads miss the rows saved
        /// under the old name and return empty arrays.
        /// </summary>
        private const string PcGameLibraryModuleStateName = "PcGameLibraryModuleState";
        private const string SystemPcGameModuleStateName = "SystemPcGameModuleState";

        private readonly string _connectionString;

        public SqliteDataStore(string databasePath)
        {
            // Going through the builder quotes the path as needed, so a path holding a semicolon
            // or quote stays one data source value.
            _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
        }

        public async Task<PcGameLibraryModuleStateRowData> LoadPcGameLibraryModuleStateAsync()
        {
            return new PcGameLibraryModuleStateRowData
            {
                PcGameLibraryModuleStateBytes = await LoadAsync(PcGameLibraryModuleStateName)
            };
        }

        public Task SavePcGameLibraryModuleStateAsync(PcGameLibraryModuleStateRowData data)
        {
            return SaveAsync(PcGameLibraryModuleStateName, data.PcGameLibraryModuleStateBytes);
        }

        public async Task<SystemPcGameModuleStateRowData> LoadSystemPcGameModuleStateAsync()
        {
            return new SystemPcGameModuleStateRowData
            {
                SystemPcGameModuleStateBytes = await LoadAsync(SystemPcGameModuleStateName)
            };
        }

        public Task SaveSystemPcGameModuleStateAsync(SystemPcGameModuleStateRowData data)
        {
            return SaveAsync(SystemPcGameModuleStateName, data.SystemPcGameModuleStateBytes);
        }

        private async Task<byte[]> LoadAsync(string name)
        {
            await using var connection = await OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT state FROM module_state WHERE name = $name";
            command.Parameters.AddWithValue("$name", name);
            // ExecuteScalarAsync yields null when no row matches; since the column is NOT NULL,
            // null here means the state was never saved, and it becomes an empty array.
            return await command.ExecuteScalarAsync() as byte[] ?? Array.Empty<byte>();
        }

        private async Task SaveAsync(string name, byte[] state)
        {
            await using var connection = await OpenAsync();
            await using var command = connection.CreateCommand();
            // The upsert keeps name unique: saving twice under one name replaces the state, where
            // excluded.state is the value the rejected insert carried.
            command.CommandText = "INSERT INTO module_state (name, state) VALUES ($name, $state) "
                + "ON CONFLICT (name) DO UPDATE SET state = excluded.state";
            command.Parameters.AddWithValue("$name", name);
            command.Parameters.AddWithValue("$state", state);
            await command.ExecuteNonQueryAsync();
        }

        /// <summary>
        /// Opens the database, creating its table when missing.
        /// </summary>
        private async Task<SqliteConnection> OpenAsync()
        {
            var connection = new SqliteConnection(_connectionString);
            await connection.OpenAsync();
            await using var command = connection.CreateCommand();
            command.CommandText = "CREATE TABLE IF NOT EXISTS module_state (name TEXT PRIMARY KEY, state BLOB NOT NULL)";
            await command.ExecuteNonQueryAsync();
            return connection;
        }
    }
}
