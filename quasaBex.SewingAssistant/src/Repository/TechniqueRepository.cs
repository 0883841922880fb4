/*
 * Serves techniques and their per-fabric details from the shared SQLite connection.
 * Machine-specific queries go through MachineTechnique. Technique names and descriptions are
 * localised through TechniqueLocalisation with a fallback to the base row. TechniqueDetails rows
 * carry their own LanguageCode: the list query keeps only the current language, while the
 * single-item query prefers the current language and falls back to English per column. Every
 * method logs exceptions to the console and returns 0, an empty list or null instead of throwing.
 */
using System.Globalization;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using SQLite;

namespace quasaBex.SewingAssistant.Repository
{
    public class TechniqueRepository : ITechniqueRepository
    {
        private SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Captured once from the current UI culture and passed as the first parameter of every
        /// localised query.
        /// </summary>
        private string _languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public TechniqueRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        /// <summary>
        /// Returns 1 on insert, 0 when the insert threw.
        /// </summary>
        public async Task<int> AddTechnique(Technique technique)
        {
            int insertCounter = 0;

            try
            {
                insertCounter = await _connection.InsertAsync(technique);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return insertCounter;
        }

        /// <summary>
        /// Removed-row count, 0 on no match or error.
        /// </summary>
        public async Task<int> DeleteTechnique(Technique technique)
        {
            int result = 0;

            try
            {
                result = await _connection.DeleteAsync(technique);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<Technique>> GetAll()
        {
            List<Technique> techniques = new();

            try
            {
                techniques = await _connection.Table<Technique>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return techniques;
        }

        /// <summary>
        /// Reads every TechniqueDetails row, across all languages and fabrics, with no filtering.
        /// </summary>
        public async Task<List<TechniqueDetails>> GetAllTechniqueDetails()
        {
            List<TechniqueDetails> techniqueDetails = new();

            try
            {
                techniqueDetails = await _connection.Table<TechniqueDetails>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return techniqueDetails;
        }

        public async Task<Technique> GetTechniqueByID(string ID)
        {
            Technique technique = null;

            try
            {
                // Unlocalised lookup. The result is null when the ID is not found.
                string cmd = "SELECT ID, Name, Desc, Image, FontIconName FROM Technique WHERE ID=?";
                technique = (await _connection.QueryAsync<Technique>(cmd, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return technique;
        }

        public async Task<List<Technique>> GetTechniqueByMachineIDAndFabricID(string machineID, string fabricID)
        {
            List<Technique> techniques = new();

            try
            {
                // The join to TechniqueDetails keeps only techniques that have details for the
                // fabric. Those details can span several rows, for example one per language, so
                // one technique could appear more than once, and DISTINCT collapses those repeats.
                // Name and Desc come from the localisation row for the current language when one
                // exists.
                string cmd = @"SELECT DISTINCT t.ID, COALESCE(tl.Name, t.Name) AS Name, COALESCE(tl.Desc, t.Desc) AS Desc, t.Image, t.FontIconName FROM [Technique] t "
                            + @"JOIN [MachineTechnique] mt ON t.ID = mt.TechniqueID JOIN [TechniqueDetails] td ON t.ID =  td.TechniqueID "
                            + @"LEFT JOIN TechniqueLocalisation tl on t.ID = tl.TechniqueID AND tl.LanguageCode = ? WHERE mt.MachineID=? AND td.FabricID=?;";

                // Placeholders in order: language for the LEFT JOIN, then machine and fabric for
                // WHERE.
                techniques = await _connection.QueryAsync<Technique>(cmd, _languageCode, machineID, fabricID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return techniques;
        }

        public async Task<List<TechniqueDetails>> GetTechniqueDetailsByMachineIDAndFabricID(string machineID, string fabricID)
        {
            List<TechniqueDetails> techniqueDetails = new();

            try
            {
                // The language filter sits in the join condition, so only details in the current
                // language come back. With no rows for that language the list is empty, and there
                // is no English fallback here.
                string cmd = @"SELECT Distinct td.TechniqueID, td.FabricID, td.Steps, td.AccessorySetting, td.Video, td.Thumbnail, td.ImageList  FROM [TechniqueDetails] td "
                            + @"JOIN [MachineTechnique] mt ON td.TechniqueID = mt.TechniqueID AND td.LanguageCode = ? WHERE mt.MachineID=? AND td.FabricID=?;";

                techniqueDetails = await _connection.QueryAsync<TechniqueDetails>(cmd, _languageCode, machineID, fabricID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return techniqueDetails;
        }

        public async Task<TechniqueDetails> GetTechniqueDetailsByMachineIDFabricIDAndTechniqueID(string machineID, string fabricID, string techniqueID)
        {
            TechniqueDetails techniqueDetails = null;

            try
            {
                // td only anchors the technique and fabric pair. td_sv matches the current
                // language row and td_en the English row, and each column is taken from td_sv when
                // non-NULL, else from td_en. Example: UI language "fr" with only "de" and "en"
                // rows gives a NULL td_sv, so English values are used. Both td rows yield
                // identical output, and DISTINCT reduces them to one. The last condition drops the
                // pair when neither language exists.
                string cmd = @"SELECT DISTINCT td.TechniqueID, td.FabricID, COALESCE(td_sv.Steps, td_en.Steps) AS Steps, COALESCE(td_sv.AccessorySetting, td_en.AccessorySetting) AS AccessorySetting, COALESCE(td_sv.Video, td_en.Video) AS Video, COALESCE(td_sv.Thumbnail, td_en.Thumbnail) AS Thumbnail, COALESCE(td_sv.ImageList, td_en.ImageList) AS ImageList  FROM [TechniqueDetails] td "
                            + @"JOIN [MachineTechnique] mt ON td.TechniqueID = mt.TechniqueID JOIN [Technique] t on t.ID = td.TechniqueID "
                            + @"LEFT JOIN TechniqueDetails td_sv ON td_sv.TechniqueID = td.TechniqueID AND td_sv.FabricID = td.FabricID AND td_sv.LanguageCode = ? "
                            + @"LEFT JOIN TechniqueDetails td_en ON td_en.TechniqueID = td.TechniqueID AND td_en.FabricID = td.FabricID AND td_en.LanguageCode = 'en' "
                            + @"WHERE mt.MachineID=? AND td.FabricID=? AND t.ID=? AND (td_sv.TechniqueID IS NOT NULL OR td_en.TechniqueID IS NOT NULL);";

                // Parameters follow placeholder order: current language, machine, fabric,
                // technique. FirstOrDefault returns null when no row qualifies.
                techniqueDetails = (await _connection.QueryAsync<TechniqueDetails>(cmd, _languageCode, machineID, fabricID, techniqueID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return techniqueDetails;
        }

        public async Task<int> AddTechniqueDetails(List<TechniqueDetails> techniqueDetails)
        {
            int insertCounter = 0;

            try
            {
                // Inserts the whole list in one transaction, so a failure part way leaves none of
                // the rows and the method returns 0. Otherwise it returns the number of rows
                // inserted.
                insertCounter = await _connection.InsertAllAsync(techniqueDetails, runInTransaction: true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return insertCounter;
        }

        /// <summary>
        /// Updates by primary key and returns the affected row count, or 0.
        /// </summary>
        public async Task<int> UpdateTechnique(Technique technique)
        {
            int updateCounter = 0;

            try
            {
                updateCounter = await _connection.UpdateAsync(technique);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return updateCounter;
        }

        public async Task<List<Technique>> GetTechniqueByMachineID(string machineID)
        {
            List<Technique> techniques = new();

            try
            {
                // Returns every technique linked to the machine, with Name and Desc localised when
                // a TechniqueLocalisation row matches the current language and the base values
                // otherwise. There is no fabric filter, so no DISTINCT is applied.
                string cmd = @"SELECT t.ID, COALESCE(tl.Name, t.Name) AS Name, COALESCE(tl.Desc, t.Desc) AS Desc, t.Image, t.FontIconName FROM [Technique] t "
                            + @"JOIN [MachineTechnique] mt ON t.ID = mt.TechniqueID LEFT JOIN TechniqueLocalisation tl on t.ID = tl.TechniqueID AND tl.LanguageCode = ? WHERE mt.MachineID=?;";

                techniques = await _connection.QueryAsync<Technique>(cmd, _languageCode, machineID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return techniques;
        }
    }
}
