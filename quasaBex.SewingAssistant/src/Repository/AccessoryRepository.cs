/*
 * Reads and writes Accessory rows through a sqlite-net async connection taken from the injected
 * IDatabaseConnection. Insert, update and delete pass the model straight to sqlite-net and return
 * its row count. The lookups either load the whole table or run SQL with positional ? parameters.
 * Only the by-machine query joins the localisation table, using the UI language captured when the
 * repository is built. Each method catches its own exceptions, writes the message to the console
 * and returns 0, null or an empty list, so callers cannot tell a failure from "nothing found".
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
    public class AccessoryRepository : IAccessoryRepository
    {
        SQLite.SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// A field initializer runs once per instance, so a later change of UI culture does not
        /// reach this repository. The two-letter code (for example "de") is compared with
        /// AccessoryLocalisation.LanguageCode.
        /// </summary>
        private string _languageCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public AccessoryRepository(IDatabaseConnection databaseConnection)

        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddAccessory(Accessory accessory)
        {
            // Stays 0 if InsertAsync throws, which is the same value a zero-row insert reports.
            int response = 0;
            try
            {
                response = await _connection.InsertAsync(accessory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<int> DeleteAccessory(Accessory accessory)
        {
            int response = 0;
            try
            {
                response = await _connection.DeleteAsync(accessory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

        public async Task<List<Accessory>> GetAll()
        {
            try
            {
                // Returns the stored rows with their default-language Name and Desc; no
                // localisation is applied.
                return await _connection.Table<Accessory>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return new List<Accessory>();
        }
        public async Task<Accessory> GetAccessoryByID(string ID)
        {
            // This query has no localisation join, so Name and Desc come back in their stored
            // form.
            try
            {
                // Get accessory detail
                string query = "SELECT ID, Name, Desc, Image, Thumbnail FROM Accessory WHERE ID=?";

                // Execute the query
                var result = await _connection.QueryAsync<Accessory>(query, ID);

                // Null when no row has this ID.
                return result.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return null;
        }

        public async Task<List<Accessory>> GetAccessoryByMachineID(string machineID)
        {
            // The ? marks bind in order of appearance, so the language code (used in the LEFT
            // JOIN) must come before the machine ID (used in WHERE). An accessory with no row in
            // the current language gets a null al.Name, and COALESCE falls back to a.Name.
            try
            {

                // Get accessory detail
                string query = "SELECT " +
                    "a.ID, " +
                    "COALESCE(al.Name, a.Name) AS Name, " +
                    "COALESCE(al.Desc, a.Desc) AS Desc, " +
                    "a.Image, " +
                    "a.Thumbnail " +
                    "FROM [Accessory] a JOIN [MachineAccessory] ma on a.ID = ma.AccessoryID " +
                    "LEFT JOIN AccessoryLocalisation al on a.ID = al.AccessoryID AND al.LanguageCode = ? " +
                    "WHERE ma.MachineID=?;";

                // Execute the query
                var result = await _connection.QueryAsync<Accessory>(query, _languageCode, machineID);

                return result;

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            // An empty list, not null, on failure.
            return new List<Accessory>();

        }

        public async Task<int> UpdateAccessory(Accessory accessory)
        {
            int response = 0;
            try
            {
                response = await _connection.UpdateAsync(accessory);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }
            return response;
        }

    }
}
