/*
 * Stores Machine rows on the shared SQLite connection and tracks which machines are selected
 * through the Selected column. Writes use sqlite-net object mapping, except the selection change,
 * which updates one column by SQL. Reads return the whole table, the selected subset or one ID.
 * Machine rows carry no localisation, so no language code is kept. Every method catches
 * exceptions, logs the message and returns 0, null or an empty list.
 */
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.Repository
{
    public class MachineRepository : IMachineRepository
    {
        SQLiteAsyncConnection _connection { get; }

        public MachineRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddMachine(Machine machine)
        {
            var result = 0;
            try
            {
                result = await _connection.InsertAsync(machine);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<int> AddMachines(List<Machine> machines)
        {
            var result = 0;
            try
            {
                // The true argument wraps all inserts in one transaction, so the count is the
                // number of rows written. If any insert throws, the batch is rolled back and 0 is
                // returned.
                result = await _connection.InsertAllAsync(machines,true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<int> DeleteMachine(Machine machine)
        {
            var result = 0;
            try
            {
                result = await _connection.DeleteAsync(machine);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<Machine>> GetAll()
        {
            try
            {
                return await _connection.Table<Machine>().ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Machine>();
        }

        public async Task<List<Machine>> GetSelectedMachines()
        {
            try
            {
                // Selected is tested as greater than zero, so any positive value counts as
                // selected, and zero or NULL does not.
                var query = "SELECT ID, Name, ShortName, Manufacturer, Description, Image, ThumbnailImage, Selected, ProductPageURL, LearningCenter, UserGuide, DesignBooklet FROM Machine WHERE SELECTED > 0;";
                return await _connection.QueryAsync<Machine>(query);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Machine>();
        }

        public async Task<Machine?> GetMachineByID(string ID)
        {
            try
            {
                string query = "SELECT ID, Name, ShortName, Manufacturer, Description, Image, ThumbnailImage, Selected, ProductPageURL, LearningCenter, UserGuide, DesignBooklet FROM Machine WHERE ID=?";
                // Null when no machine has this ID or when the query throws.
                return (await _connection.QueryAsync<Machine>(query, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return null;
        }

        public async Task<int> UpdateMachine(Machine machine)
        {
            var result = 0;
            try
            {
                result = await _connection.UpdateAsync(machine);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<int> UpdateMachineSelectedStatus(Machine machine)
        {
            var result = 0;
            try
            {
                // Writes only Selected and leaves any other changed properties of the machine
                // object unsaved, whereas UpdateMachine writes the whole row by primary key.
                string query = "UPDATE Machine SET Selected = ? WHERE ID = ?;";
                result = await _connection.ExecuteAsync(query, machine.Selected, machine.ID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }
    }
}
