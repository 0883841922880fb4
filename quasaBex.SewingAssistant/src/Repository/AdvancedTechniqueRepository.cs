/*
 * Reads and writes AdvancedTechnique rows, merging in text from AdvancedTechniqueLocalisation for
 * the UI language captured at construction. Add, update and delete forward the model to sqlite-net
 * and return its affected-row count. The queries bind the language code before any technique ID,
 * machine ID or category, because that is where their ? marks sit. The category list and the
 * by-category query work as a pair: the first returns each stored category with its localised
 * label and count, and the second filters on the stored name. Each method logs its exceptions to
 * the console and returns 0, null or an empty list.
 */
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using System.Linq;

namespace quasaBex.SewingAssistant.Repository

{
    public class AdvancedTechniqueRepository : IAdvancedTechniqueRepository
    {
        SQLite.SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Evaluated once when the instance is created, so later culture changes are not picked up.
        /// </summary>
        private string _languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public AdvancedTechniqueRepository(IDatabaseConnection databaseConnection)

        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddAdvancedTechnique(AdvancedTechnique advancedTechnique)
        {
            // 0 is returned both when sqlite-net reports no inserted row and when the insert
            // throws.
            int response = 0;
            try
            {
                response = await _connection.InsertAsync(advancedTechnique);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<int> DeleteAdvancedTechnique(AdvancedTechnique advancedTechnique)
        {
            int response = 0;
            try
            {
                response = await _connection.DeleteAsync(advancedTechnique);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<List<AdvancedTechnique>> GetAll()
        {
            try
            {
                // No localisation join here: Name, Desc, Steps and Category come back in their
                // stored form.
                return await _connection.Table<AdvancedTechnique>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return new List<AdvancedTechnique>();
        }
        public async Task<AdvancedTechnique> GetAdvancedTechniqueByID(string ID)
        {
            // Unlike the advanced-feature lookup, Desc is localised here too, and FontIconName
            // comes from the base row. A technique whose localisation row has a null Steps still
            // gets a.Steps through COALESCE.
            try
            {
                // Get advancedTechnique detail
                string query = "SELECT ID, COALESCE(al.Name, a.Name) AS Name, COALESCE(al.Desc, a.Desc) AS Desc, COALESCE(al.Steps, a.Steps) AS Steps, Video, COALESCE(al.Category, a.Category) AS Category, a.Thumbnail, a.Image, a.FontIconName FROM AdvancedTechnique a " +
                            "LEFT JOIN AdvancedTechniqueLocalisation al on a.ID = al.AdvancedTechniqueID AND al.LanguageCode = ? WHERE ID=?";

                // Execute the query
                var result = await _connection.QueryAsync<AdvancedTechnique>(query, _languageCode, ID);

                // FirstOrDefault gives null when no row has this ID.
                return result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return null;
        }

        public async Task<List<AdvancedTechnique>> GetAdvancedTechniqueByMachineID(string machineID)
        {
            // Only techniques linked through MachineAdvancedTechnique to this machine are
            // returned. The LEFT JOIN keeps techniques that have no translation, and for those
            // every COALESCE falls back to the base column.
            try
            {

                // Get advancedTechnique detail
                string query = $"SELECT a.ID, " +
                  $"COALESCE(al.Name, a.Name) AS Name, " +
                  $"COALESCE(al.Desc, a.Desc) AS Desc, " +
                  $"COALESCE(al.Steps, a.Steps) AS Steps, " +
                  $"Video, " +
                  $"COALESCE(al.Category, a.Category) AS Category, " +
                  $"a.Thumbnail, " +
                  $"a.Image, " +
                  $"a.FontIconName FROM [AdvancedTechnique] a " +
                  $"JOIN [MachineAdvancedTechnique] ma on a.ID = ma.AdvancedTechniqueID " +
                  "LEFT JOIN AdvancedTechniqueLocalisation al on a.ID = al.AdvancedTechniqueID AND al.LanguageCode = ? WHERE ma.MachineID=?;";

                // Execute the query
                var result = await _connection.QueryAsync<AdvancedTechnique>(query, _languageCode, machineID);

                return result;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return new List<AdvancedTechnique>();

        }

        public async Task<int> UpdateAdvancedTechnique(AdvancedTechnique advancedTechnique)
        {
            int response = 0;
            try
            {
                response = await _connection.UpdateAsync(advancedTechnique);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<List<AdvancedTechnique>> GetAdvancedTechniqueByMachineIDAndCategory(string machineID, string category)
        {
            // Starts empty so that an exception leaves an empty result instead of null.
            List<AdvancedTechnique> advancesTechniques = new List<AdvancedTechnique>();

            // The filter compares against a.Category, the stored value, not the COALESCE alias.
            // Pass a DefaultCategory from GetCategoryListByMachineID; a translated label matches
            // no rows unless it equals the stored text.
            try
            {
                // Get advancedTechnique detail
                string query = $"SELECT a.ID, " +
                  $"COALESCE(al.Name, a.Name) AS Name, " +
                  $"COALESCE(al.Desc, a.Desc) AS Desc, " +
                  $"COALESCE(al.Steps, a.Steps) AS Steps, " +
                  $"Video, " +
                  $"COALESCE(al.Category, a.Category) AS Category, " +
                  $"a.Thumbnail, " +
                  $"a.Image, " +
                  $"a.FontIconName FROM [AdvancedTechnique] a " +
                  $"JOIN [MachineAdvancedTechnique] ma on a.ID=ma.AdvancedTechniqueID " +
                  "LEFT JOIN AdvancedTechniqueLocalisation al on a.ID = al.AdvancedTechniqueID AND al.LanguageCode = ? " +
                  "WHERE ma.MachineID=? and a.Category=?;";


                // Execute the query
                advancesTechniques = await _connection.QueryAsync<AdvancedTechnique>(query, _languageCode, machineID, category);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return advancesTechniques;

        }

        public async Task<List<CategoryDetail>> GetCategoryListByMachineID(string machineID)
        {
            // Returned unchanged if the query throws.
            List<CategoryDetail> categoryDetails = new List<CategoryDetail>();

            // GROUP BY a.Category gives one row per stored category among this machine's
            // techniques. DefaultCategory carries the stored name for later filtering, Category
            // the label in the current language, and Count the number of joined rows. For example,
            // three linked techniques in a category, each with at most one translation, give a
            // Count of 3.
            try
            {

                // Get category list by machine ID
                string query = $"SELECT DISTINCT a.Category as DefaultCategory, " +
                  $"COALESCE(al.Category, a.Category) AS Category, " +
                  $"count(*) as Count " +
                  $"FROM [AdvancedTechnique] a " +
                  $"JOIN [MachineAdvancedTechnique] ma on a.ID = ma.AdvancedTechniqueID " +
                  "LEFT JOIN AdvancedTechniqueLocalisation al on a.ID = al.AdvancedTechniqueID AND al.LanguageCode = ? " +
                  "WHERE ma.MachineID=? " +
                  $"GROUP BY a.Category;";

                // Execute the query
                categoryDetails = await _connection.QueryAsync<CategoryDetail>(query, _languageCode, machineID);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return categoryDetails;
        }
    }
}
