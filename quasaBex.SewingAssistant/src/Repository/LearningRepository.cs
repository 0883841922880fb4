/*
 * Serves the learning content for each machine. Learning rows hold the material, and
 * MachineLearning links them to a machine with a StepNumber order, a SortName and a Completed
 * flag. LearningLocalisation supplies translated Name, Steps and Category. List queries return
 * items in StepNumber order and number them from 1 in memory, and the detail queries also mark the
 * first and last entries. Completion is read and written on MachineLearning, for a whole machine
 * or for one item, and each method logs any exception and returns a neutral value.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Storage;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.Repository
{
    public class LearningRepository : ILearningRepository
    {
        SQLiteAsyncConnection _connection { get; }

        string _languageCode = CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName;

        public LearningRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddLearning(Learning learning)
        {
            var result = 0;
            try
            {
                result = await _connection.InsertAsync(learning);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<int> DeleteLearning(Learning learning)
        {
            var result = 0;
            try
            {
                result = await _connection.DeleteAsync(learning);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<Learning>> GetAll()
        {
            try
            {
                return await _connection.Table<Learning>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Learning>();
        }


        public async Task<Learning?> GetLearningByID(string ID)
        {
            try
            {
                // Only Name, Steps and Category are overlaid from the localisation row; Desc and
                // the media columns always come from the base Learning row.
                string query = "SELECT ID, COALESCE(ll.Name, l.Name) AS Name, Desc, COALESCE(ll.Steps, l.Steps) AS Steps, Video, Thumbnail, Image, HtmlImageList ,COALESCE(ll.Category, l.Category) AS Category FROM Learning l " +
                    "LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? WHERE ID=?";
                return (await _connection.QueryAsync<Learning>(query, _languageCode, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return null;
        }

        public async Task<List<Learning>> GetLearningByMachineID(string machineID)
        {
            try
            {
                string query = "SELECT l.ID, COALESCE(ll.Name, l.Name) AS Name, Desc, COALESCE(ll.Steps, l.Steps) AS Steps, l.Video, l.Thumbnail, l.Image, l.HtmlImageList, COALESCE(ll.Category, l.Category) AS Category FROM [Learning] l " +
                    "JOIN [MachineLearning] ml on l.ID = ml.LearningID LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? " +
                    "WHERE ml.MachineID=? ORDER BY ml.StepNumber;";

                // LearnItemNumber is not read from the database; it is assigned here after the
                // query as 1, 2, 3 in StepNumber order, so StepNumbers 3, 7 and 9 become items 1,
                // 2 and 3.
                var counter = 1;
                var learnings = await _connection.QueryAsync<Learning>(query, _languageCode, machineID);
                learnings.ForEach(learning => learning.LearnItemNumber = counter++);
                return learnings;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Learning>();
        }

        public async Task<List<Learning>> GetNewUserLearningByMachineID(string machineID)
        {
            try
            {
                // The IN list is written into the SQL text from
                // Constants.NewUserLearningFilteredSortNames as quoted literals joined by ',', so
                // names A and B give in ('A','B'). An empty constant list gives in (''), which
                // matches only an empty SortName.
                string query = "SELECT l.ID, COALESCE(ll.Name, l.Name) AS Name, Desc, COALESCE(ll.Steps, l.Steps) AS Steps, l.Video, l.Thumbnail, l.Image, l.HtmlImageList, COALESCE(ll.Category, l.Category) AS Category FROM [Learning] l " +
                    "JOIN [MachineLearning] ml on l.ID = ml.LearningID LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? " +
                    $"WHERE ml.MachineID=? AND ml.SortName in ('{string.Join("','", Constants.NewUserLearningFilteredSortNames)}') ORDER BY ml.StepNumber;";

                // Numbering restarts at 1 over the filtered subset, so each number is a position
                // among the new-user items only.
                var counter = 1;
                var learnings = await _connection.QueryAsync<Learning>(query, _languageCode, machineID);
                learnings.ForEach(learning => learning.LearnItemNumber = counter++);
                return learnings;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Learning>();
        }

        public async Task<List<LearningDetail>> GetLearningDetailsByMachineID(string machineID)
        {
            try
            {
                // Selects the MachineLearning link fields plus the display name and maps them onto
                // LearningDetail, not Learning.
                string query = "SELECT ml.StepNumber, ml.MachineID, ml.LearningID, COALESCE(ll.Name, l.Name) AS Name, ml.Completed FROM [Learning] l " +
                    "JOIN [MachineLearning] ml on l.ID = ml.LearningID LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? " +
                    "WHERE ml.MachineID=? ORDER BY ml.StepNumber;";

                var learningDetails = await _connection.QueryAsync<LearningDetail>(query, _languageCode, machineID);

                // PositionStatus marks the ends of the list: the first entry gets -1, the last
                // gets 1, and middle entries keep their default. Three items give -1, default, 1.
                // With one item the same entry is set to -1, then 1, then 2 by the check below, so
                // these steps must run in this order. An empty result makes index 0 throw, and the
                // catch turns that into an empty list.
                learningDetails[0].PositionStatus = -1;
                learningDetails[learningDetails.Count-1].PositionStatus = 1;
                if (learningDetails.Count == 1)
                {
                    learningDetails[0].PositionStatus = 2;
                }

                return learningDetails;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<LearningDetail>();
        }

        public async Task<List<LearningDetail>> GetNewUserLearningDetailsByMachineID(string machineID)
        {
            try
            {
                string query = "SELECT ml.StepNumber, ml.MachineID, ml.LearningID, COALESCE(ll.Name, l.Name) AS Name, ml.Completed FROM [Learning] l " +
                    "JOIN [MachineLearning] ml on l.ID = ml.LearningID LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? " +
                    $"WHERE ml.MachineID=? AND ml.SortName in ('{string.Join("','", Constants.NewUserLearningFilteredSortNames)}') ORDER BY ml.StepNumber;";

                var learningDetails = await _connection.QueryAsync<LearningDetail>(query, _languageCode, machineID);

                // Same end marking as GetLearningDetailsByMachineID, applied to the filtered
                // new-user list.
                learningDetails[0].PositionStatus = -1;
                learningDetails[learningDetails.Count - 1].PositionStatus = 1;
                if (learningDetails.Count == 1)
                {
                    learningDetails[0].PositionStatus = 2;
                }

                return learningDetails;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<LearningDetail>();
        }

        public async Task<bool> CheckLearningIsCompleted(string machineID)
        {
            try
            {
                // Selects only incomplete links, treating a NULL Completed as not done.
                var query = "SELECT MachineID, LearningID, Completed FROM [MachineLearning] WHERE MachineID=? AND (Completed is NULL or Completed = 0);";
                var learningDetails = await _connection.QueryAsync<Learning>(query, machineID);
                // True when no incomplete row exists, which includes a machine with no learning
                // links at all; any incomplete row, or a caught exception, gives false.
                if (learningDetails == null || learningDetails.Count == 0)
                    return true;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return false;
        }

        public async Task SetLearningAsCompleted(string machineID)
        {
            try
            {
                // Marks every learning link of the machine as done in one statement, whatever each
                // row held before.
                var query = "UPDATE MachineLearning SET Completed = 1 WHERE MachineID = ?;";
                var numLines = await _connection.ExecuteAsync(query, machineID);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
        }

        public async Task UpdateCompletionStatus(string machineID, string learningID, bool completed)
        {
            try
            {
                // Targets one MachineLearning row by machine and learning ID. sqlite-net stores
                // the bool as 1 or 0, which matches the Completed = 0 test in
                // CheckLearningIsCompleted.
                var query = "UPDATE MachineLearning SET Completed = ? WHERE MachineID = ? AND LearningID = ?;";
                var numLines = await _connection.ExecuteAsync(query, completed, machineID, learningID);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
        }

        public async Task<int> UpdateLearning(Learning learning)
        {
            var result = 0;
            try
            {
                result = await _connection.UpdateAsync(learning);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<CategoryDetail>> GetCategoryList(string machineID)
        {
            try
            {
                // Groups the machine's learnings by base category and counts them. The base name
                // is returned as DefaultCategory for later filtering, and the localised name is
                // returned for display. The CASE orders 'Set up Machine', 'Stitch Settings' and
                // 'Machine Functions' first to third. Any other category gets NULL, which SQLite
                // sorts before all values in ascending order, so such categories come ahead of
                // these three.
                string query = "SELECT DISTINCT l.Category as DefaultCategory, COALESCE(ll.Category, l.Category) AS Category, count(*) as Count " +
                    "FROM [Learning] l " +
                    "JOIN [MachineLearning] ml on l.ID = ml.LearningID LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? " +
                    "WHERE ml.MachineID=? " +
                    "GROUP BY l.Category ORDER BY CASE WHEN l.Category = 'Set up Machine' THEN 1 WHEN l.Category = 'Stitch Settings' THEN 2 WHEN l.Category = 'Machine Functions' THEN 3 END;";

                return await _connection.QueryAsync<CategoryDetail>(query, _languageCode, machineID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<CategoryDetail>();
        }

        public async Task<List<Learning>> GetLearningByMachineIDAndCategoryID(string machineID, string categoryID)
        {
            try
            {
                // Filters on the base l.Category, so categoryID must be a base name, such as
                // DefaultCategory from GetCategoryList, not the localised text.
                string query = "SELECT l.ID, COALESCE(ll.Name, l.Name) AS Name, Desc, COALESCE(ll.Steps, l.Steps) AS Steps, l.Video, l.Thumbnail, l.Image, l.HtmlImageList, COALESCE(ll.Category, l.Category) AS Category FROM [Learning] l " +
                    "JOIN [MachineLearning] ml on l.ID = ml.LearningID LEFT JOIN LearningLocalisation ll on l.ID = ll.LearningID AND ll.LanguageCode = ? " +
                    "WHERE ml.MachineID=? AND l.Category=? ORDER BY ml.StepNumber;";

                // Numbering restarts at 1 within the chosen category.
                var counter = 1;
                var learnings = await _connection.QueryAsync<Learning>(query, _languageCode, machineID, categoryID);
                learnings.ForEach(learning => learning.LearnItemNumber = counter++);
                return learnings;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Learning>();
        }
    }
}
