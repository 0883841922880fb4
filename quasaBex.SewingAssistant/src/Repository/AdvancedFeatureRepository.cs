/*
 * Serves AdvancedFeature rows from SQLite, either as stored or merged with
 * AdvancedFeatureLocalisation for the UI language read when the repository is constructed. Add,
 * update and delete hand the model to sqlite-net and return its row count. The parameterised reads
 * bind the language code first because its ? sits in the JOIN, ahead of the WHERE.
 * GetCategoryListByMachineID yields one entry per stored category for a machine, and its
 * DefaultCategory value is what GetAdvancedFeatureByMachineIDAndCategory filters on. Each method
 * catches its errors, writes them to the console and returns 0, null or an empty list.
 */
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;

namespace quasaBex.SewingAssistant.Repository

{
    public class AdvancedFeatureRepository : IAdvancedFeatureRepository
    {
        SQLite.SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Captured once per instance. It must use the same two-letter form as
        /// AdvancedFeatureLocalisation.LanguageCode, or the LEFT JOINs match nothing and every
        /// COALESCE falls back to the base text.
        /// </summary>
        private string _languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public AdvancedFeatureRepository(IDatabaseConnection databaseConnection)

        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddAdvancedFeature(AdvancedFeature advancedFeature)
        {
            int response = 0;
            try
            {
                response = await _connection.InsertAsync(advancedFeature);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<int> DeleteAdvancedFeature(AdvancedFeature advancedFeature)
        {
            int response = 0;
            try
            {
                response = await _connection.DeleteAsync(advancedFeature);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<List<AdvancedFeature>> GetAll()
        {
            try
            {
                // Returns the raw stored rows with default-language Name, Steps and Category.
                return await _connection.Table<AdvancedFeature>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return new List<AdvancedFeature>();
        }
        public async Task<AdvancedFeature> GetAdvancedFeatureByID(string ID)
        {
            // Name, Steps and Category fall back from the localised row to the base row through
            // COALESCE, while Desc is selected without COALESCE. The language code is passed
            // before the ID because its ? appears in the JOIN ahead of the ID's ? in WHERE.
            try
            {
                // Get advancedFeature detail
                string query = "SELECT ID, COALESCE(al.Name, a.Name) AS Name, Desc, COALESCE(al.Steps, a.Steps) AS Steps, Video, COALESCE(al.Category, a.Category) AS Category, Thumbnail, Image FROM AdvancedFeature a " +
                             "LEFT JOIN AdvancedFeatureLocalisation al on a.ID = al.AdvancedFeatureID AND al.LanguageCode = ? WHERE ID=?";

                // Execute the query
                var result = await _connection.QueryAsync<AdvancedFeature>(query, _languageCode, ID);

                // Null when no feature has this ID.
                return result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return null;
        }

        public async Task<List<AdvancedFeature>> GetAdvancedFeatureByMachineID(string machineID)
        {
            // The inner JOIN on MachineAdvancedFeature keeps only features linked to this machine.
            // The LEFT JOIN keeps each of them even when no localisation exists for the current
            // language, and COALESCE then yields the base text.
            try
            {

                // Get advancedFeature detail
                string query = "SELECT " +
                  "a.ID, " +
                  $"COALESCE(al.Name, a.Name) AS Name, " +
                  "Desc, " +
                  $"COALESCE(al.Steps, a.Steps) AS Steps, " +
                  "Video, " +
                  $"COALESCE(al.Category, a.Category) AS Category, " +
                  "a.Thumbnail, " +
                  "a.Image " +
                  "FROM [AdvancedFeature] a JOIN [MachineAdvancedFeature] ma on a.ID=ma.AdvancedFeatureID " +
                  "LEFT JOIN AdvancedFeatureLocalisation al on a.ID = al.AdvancedFeatureID AND al.LanguageCode = ? " +
                    "WHERE ma.MachineID=?;";


                // Execute the query
                var result = await _connection.QueryAsync<AdvancedFeature>(query, _languageCode, machineID);

                return result;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return new List<AdvancedFeature>();

        }

        public async Task<int> UpdateAdvancedFeature(AdvancedFeature advancedFeature)
        {
            int response = 0;
            try
            {
                response = await _connection.UpdateAsync(advancedFeature);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<List<AdvancedFeature>> GetAdvancedFeatureByMachineIDAndCategory(string machineID, string category)
        {
            // Created up front so that a failing query still returns an empty list rather than
            // null.
            List<AdvancedFeature> advancedFeatures = new List<AdvancedFeature>();

            // a.Category is the stored, unlocalised value, so the category argument must be a
            // DefaultCategory from GetCategoryListByMachineID and not the translated label shown
            // to the user. Arguments bind as language, machine, category, matching the order of
            // their ? marks.
            try
            {
                // Get advancedFeature detail
                string query = "SELECT " +
                  "a.ID, " +
                  $"COALESCE(al.Name, a.Name) AS Name, " +
                  "Desc, " +
                  $"COALESCE(al.Steps, a.Steps) AS Steps, " +
                  "Video, " +
                  $"COALESCE(al.Category, a.Category) AS Category, " +
                  "a.Thumbnail, " +
                  "a.Image " +
                  "FROM [AdvancedFeature] a " +
                  "JOIN [MachineAdvancedFeature] ma on a.ID = ma.AdvancedFeatureID " +
                  "LEFT JOIN AdvancedFeatureLocalisation al on a.ID = al.AdvancedFeatureID AND al.LanguageCode = ? " +
                  "WHERE ma.MachineID=? and a.Category=?;";


                // Execute the query
                advancedFeatures = await _connection.QueryAsync<AdvancedFeature>(query, _languageCode, machineID, category);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return advancedFeatures;

        }

        public async Task<List<CategoryDetail>> GetCategoryListByMachineID(string machineID)
        {
            // Groups by the stored category and counts the machine's joined rows in each. For
            // example, four linked features stored under one category, each with at most one
            // localisation row in the current language, give a single row: DefaultCategory is the
            // stored name, Category is its translation or the same name, and Count is 4.
            try
            {

                // Get category list by machine ID
                string query = "SELECT DISTINCT a.Category as DefaultCategory, " +
                  $"COALESCE(al.Category, a.Category) AS Category, " +
                  $"count(*) as Count " +
                  $"FROM [AdvancedFeature] a " +
                  $"JOIN [MachineAdvancedFeature] ma on a.ID = ma.AdvancedFeatureID " +
                  "LEFT JOIN AdvancedFeatureLocalisation al on a.ID = al.AdvancedFeatureID AND al.LanguageCode = ? " +
                  "WHERE ma.MachineID=? " +
                  "GROUP BY a.Category;";


                // Execute the query
                var result = await _connection.QueryAsync<CategoryDetail>(query, _languageCode, machineID);

                // Empty when the machine has no linked features.
                return result;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return new List<CategoryDetail>();
        }
    }
}
