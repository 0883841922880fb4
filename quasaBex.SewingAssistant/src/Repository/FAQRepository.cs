/*
 * Reads and writes FAQ rows through the SQLite connection supplied by IDatabaseConnection. Basic
 * inserts, updates, deletes and full-table reads use sqlite-net object mapping, and lookups use
 * parameterised SQL. Every method catches any exception, writes its message to the console and
 * returns a neutral value (0 rows, an empty list or null) in place of throwing. Machine lookups
 * join the MachineFAQ link table and overlay text from FAQLocalisation for the current UI
 * language.
 */
using Microsoft.Extensions.Configuration;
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
    public class FAQRepository : IFAQRepository
    {
        SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Set once when the repository is built, so this instance does not see a later UI culture
        /// change; en-GB, for example, gives "en". If CurrentUICulture were null, the bound
        /// parameter is null, no localisation row matches and the base text is returned.
        /// </summary>
        string _languageCode = CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName;

        public FAQRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddFAQ(FAQ faq)
        {
            // Stays 0 when the insert throws, so callers can only see a failure as zero rows
            // added.
            var result = 0;
            try
            {
                result = await _connection.InsertAsync(faq);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<int> DeleteFAQ(FAQ faq)
        {
            var result = 0;
            try
            {
                result = await _connection.DeleteAsync(faq);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<FAQ>> GetAll()
        {
            try
            {
                return await _connection.Table<FAQ>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<FAQ>();
        }


        public async Task<FAQ?> GetFAQByID(string ID)
        {
            try
            {
                // Reads only the base FAQ columns, with no localisation overlay. FirstOrDefault
                // yields null when no row has this ID.
                string query = "SELECT ID, Name, Steps, Video, Thumbnail, Image, IssueNumbers, Keywords FROM FAQ WHERE ID=?";
                return (await _connection.QueryAsync<FAQ>(query, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return null;
        }

        public async Task<List<FAQ>> GetFAQByMachineID(string machineID)
        {
            try
            {

                // Each COALESCE picks the localised value column by column: if the localisation
                // row has Steps but a null Name, the result has the base Name and the localised
                // Steps. The LEFT JOIN keeps FAQs that have no row for the language, while the
                // inner JOIN drops FAQs not linked to the machine. Parameters bind in order:
                // language code, then machine ID.
                string query = "SELECT f.ID, COALESCE(fl.Name, f.Name) AS Name, COALESCE(fl.Steps, f.Steps) AS Steps, f.Video, f.Thumbnail, f.Image, f.IssueNumbers AS IssueNumbers, COALESCE(fl.Keywords, f.Keywords) AS Keywords " +
                    "FROM [FAQ] f " +
                    "JOIN [MachineFAQ] mf on f.ID=mf.FAQID LEFT JOIN FAQLocalisation fl on f.ID = fl.FAQID AND fl.LanguageCode = ? WHERE mf.MachineID=?;";
                return await _connection.QueryAsync<FAQ>(query, _languageCode, machineID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<FAQ>();
        }

        public async Task<int> UpdateFAQ(FAQ faq)
        {
            var result = 0;
            try
            {
                // UpdateAsync writes all mapped columns by primary key, so a key matching no row
                // updates nothing and returns 0.
                result = await _connection.UpdateAsync(faq);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }
    }
}
