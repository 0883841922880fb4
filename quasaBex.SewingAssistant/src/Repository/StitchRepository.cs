/*
 * Reads and writes Stitch rows over the shared async SQLite connection. Each method swallows
 * exceptions after logging them to the console and returns 0, an empty list or null. The UI
 * language code fixed at construction selects localised names and descriptions in the machine
 * query.
 */
using System.Globalization;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using SQLite;

namespace quasaBex.SewingAssistant.Repository
{
    public class StitchRepository : IStitchRepository
    {
        private SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Read once from CurrentUICulture when the repository is created.
        /// </summary>
        private string _languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public StitchRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        /// <summary>
        /// Returns 1 on a successful insert and 0 if the insert threw.
        /// </summary>
        public async Task<int> AddStitch(Stitch stitch)
        {
            int insertCounter = 0;

            try
            {
                insertCounter = await _connection.InsertAsync(stitch);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return insertCounter;
        }

        /// <summary>
        /// Row count removed by primary key, 0 when nothing matched or on error.
        /// </summary>
        public async Task<int> DeleteStitch(Stitch stitch)
        {
            int result = 0;

            try
            {
                result = await _connection.DeleteAsync(stitch);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<Stitch>> GetAll()
        {
            // Non-null default returned when the table read fails.
            List<Stitch> stitches = new();

            try
            {
                stitches = await _connection.Table<Stitch>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return stitches;
        }

        public async Task<Stitch> GetStitchByID(string ID)
        {
            Stitch stitch = null;

            try
            {
                // Base-language values only, with no localisation join. Returns null when the ID
                // is absent.
                string cmd = "SELECT ID, Name, Desc, Image, Thumbnail FROM Stitch WHERE ID=?";
                stitch = (await _connection.QueryAsync<Stitch>(cmd, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return stitch;
        }

        public async Task<List<Stitch>> GetStitchByMachineID(string machineID)
        {
            List<Stitch> stitches = new();

            try
            {
                // Keeps the stitches linked to the machine through MachineStitch. Name and Desc
                // are each taken from StitchLocalisation when a row exists for the current
                // language, and from the Stitch table otherwise. The fallback is per column, so a
                // localisation row with a NULL Name still shows the base name.
                string cmd = @"SELECT s.ID, COALESCE(sl.Name, s.Name) AS Name, COALESCE(sl.Desc, s.Desc) AS Desc, s.Image, s.Thumbnail FROM [Stitch] s "
                            + @"JOIN [MachineStitch] ms on s.ID = ms.StitchID "
                            + @"LEFT JOIN StitchLocalisation sl on s.ID = sl.StitchID AND sl.LanguageCode = ? WHERE ms.MachineID=?;";

                // Parameter order matches the placeholders: language code, then machine ID.
                stitches = await _connection.QueryAsync<Stitch>(cmd, _languageCode, machineID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return stitches;
        }

        /// <summary>
        /// Returns the number of rows updated by primary key, 0 on no match or error.
        /// </summary>
        public async Task<int> UpdateStitch(Stitch stitch)
        {
            int updateCounter = 0;

            try
            {
                updateCounter = await _connection.UpdateAsync(stitch);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return updateCounter;
        }
    }
}
