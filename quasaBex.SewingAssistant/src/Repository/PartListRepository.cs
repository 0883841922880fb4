/*
 * Reads and writes PartList rows over the shared async SQLite connection. Every method catches any
 * exception, writes its message to the console and returns a default instead of throwing: 0 for
 * writes, an empty list for lists, null for single lookups. Callers can tell failure from "nothing
 * found" only by that default. The UI language is captured once when the repository is built and
 * used for the localised machine query.
 */
using System.Globalization;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using SQLite;

namespace quasaBex.SewingAssistant.Repository
{
    public class PartListRepository : IPartListRepository
    {
        private SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Two-letter ISO code of the UI culture at construction, for example "sv". A culture
        /// change afterwards is not picked up by this instance.
        /// </summary>
        private string _languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public PartListRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        /// <summary>
        /// Returns the row count from InsertAsync, normally 1. It returns 0 when the insert threw,
        /// for example on a duplicate primary key.
        /// </summary>
        public async Task<int> AddPartList(PartList partList)
        {
            int insertCounter = 0;

            try
            {
                insertCounter = await _connection.InsertAsync(partList);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return insertCounter;
        }

        /// <summary>
        /// Deletes by primary key and returns the number of rows removed, 0 if none matched or on
        /// error.
        /// </summary>
        public async Task<int> DeletePartList(PartList partList)
        {
            int result = 0;

            try
            {
                result = await _connection.DeleteAsync(partList);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<PartList>> GetAll()
        {
            // Starts as an empty list so a failed query still returns a non-null result.
            List<PartList> partLists = new();

            try
            {
                partLists = await _connection.Table<PartList>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return partLists;
        }

        public async Task<PartList> GetPartListByID(string ID)
        {
            PartList partList = null;

            try
            {
                // Only these four columns are read, and the text is not localised. Any other
                // PartList properties stay at their defaults.
                string cmd = "SELECT ID, Steps, Image, Type FROM PartList WHERE ID=?";
                // FirstOrDefault yields null when no row has this ID.
                partList = (await _connection.QueryAsync<PartList>(cmd, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return partList;
        }

        public async Task<List<PartList>> GetPartListByMachineID(string machineID)
        {
            List<PartList> partLists = new();

            try
            {
                // Joins through MachinePartList to keep the part lists of one machine. The LEFT
                // JOIN keeps a part list even without a localisation row, so COALESCE falls back
                // to the base Steps. For example, with language "de" and only a base row, pl.Steps
                // is NULL and p.Steps is returned.
                string cmd = @"SELECT p.ID, COALESCE(pl.Steps, p.Steps) AS Steps, p.Image, p.Type FROM [PartList] p "
                            + @"JOIN [MachinePartList] mp on p.ID = mp.PartListID "
                            + @"LEFT JOIN PartListLocalisation pl on p.ID = pl.PartListID AND pl.LanguageCode = ? WHERE mp.MachineID=?;";

                // Arguments follow placeholder order: the language for the join condition first,
                // then the machine for WHERE.
                partLists = await _connection.QueryAsync<PartList>(cmd, _languageCode, machineID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return partLists;
        }

        /// <summary>
        /// Updates by primary key and returns the affected row count, 0 if no row matched or on
        /// error.
        /// </summary>
        public async Task<int> UpdatePartList(PartList partList)
        {
            int updateCounter = 0;

            try
            {
                updateCounter = await _connection.UpdateAsync(partList);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return updateCounter;
        }
    }
}
