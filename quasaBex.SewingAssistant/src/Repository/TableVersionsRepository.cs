/*
 * Keeps per-table version records, holding a version number, file name and last-update value for
 * each table name, in the shared SQLite connection. The CRUD methods wrap the library calls.
 * GetByTableName reads a single record by name. As in the other repositories, errors are printed
 * to the console and turned into 0, an empty list or null.
 */
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using SQLite;

namespace quasaBex.SewingAssistant.Repository
{
    public class TableVersionsRepository : ITableVersionsRepository
    {
        private SQLiteAsyncConnection _connection { get; }

        public TableVersionsRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        /// <summary>
        /// Returns 1 when the row is inserted. On any exception, such as a duplicate key, it
        /// returns 0.
        /// </summary>
        public async Task<int> AddTableVersion(TableVersion version)
        {
            int insertCounter = 0;

            try
            {
                insertCounter = await _connection.InsertAsync(version);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return insertCounter;
        }

        /// <summary>
        /// Deletes by primary key and returns the removed-row count.
        /// </summary>
        public async Task<int> DeleteTableVersion(TableVersion version)
        {
            int result = 0;

            try
            {
                result = await _connection.DeleteAsync(version);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<TableVersion>> GetAll()
        {
            // Empty list is the result if the read throws.
            List<TableVersion> versions = new();

            try
            {
                versions = await _connection.Table<TableVersion>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return versions;
        }

        /// <summary>
        /// Returns the number of rows changed, so 0 means either no matching key or a failure.
        /// </summary>
        public async Task<int> UpdateTableVersion(TableVersion version)
        {
            int updateCounter = 0;

            try
            {
                updateCounter = await _connection.UpdateAsync(version);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return updateCounter;
        }

        public async Task<TableVersion> GetByTableName(string tableName)
        {
            TableVersion tableVersion = null;

            try
            {
                // Selects only the four stored fields for the given table name.
                var cmd = @"SELECT TableName, VersionNumber, FileName, LastUpdated FROM TableVersion WHERE TableName=?";
                // Null when no record exists for that name, which also happens when the query
                // fails.
                tableVersion = (await _connection.QueryAsync<TableVersion>(cmd, tableName)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return tableVersion;
        }
    }
}
