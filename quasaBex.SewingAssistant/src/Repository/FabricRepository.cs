/*
 * Stores and queries Fabric rows on the shared SQLite connection. Basic writes and reads use
 * sqlite-net object mapping, and localised or machine-filtered lists use raw SQL. Localised
 * queries LEFT JOIN FabricLocalisation on the UI language captured at construction, falling back
 * to the base Name and Desc per column. The machine queries keep a fabric only if MachineFabric
 * links it to the machine and TechniqueDetails names it for a technique the machine has through
 * MachineTechnique. Each method logs any exception to the console and returns 0, null or an empty
 * list.
 */
using Microsoft.Maui.Graphics.Converters;
using Microsoft.Maui.Graphics.Platform;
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
    public class FabricRepository : IFabricRepository
    {
        SQLiteAsyncConnection _connection { get; }

        /// <summary>
        /// Two-letter code of the UI culture at construction time, bound as the first parameter of
        /// every localised query below.
        /// </summary>
        string _languageCode = CultureInfo.CurrentUICulture?.TwoLetterISOLanguageName;

        public FabricRepository(IDatabaseConnection databaseConnection)
        {
            _connection = databaseConnection.Connection;
        }

        public async Task<int> AddFabric(Fabric fabric)
        {
            // Holds the number of rows sqlite-net reports as inserted; 0 also stands for a caught
            // exception.
            var result = 0;
            try
            {
                result = await _connection.InsertAsync(fabric);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<int> DeleteFabric(Fabric fabric)
        {
            var result = 0;
            try
            {
                result = await _connection.DeleteAsync(fabric);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<Fabric>> GetAll()
        {
            try
            {
                // sqlite-net's TableQuery turns the OrderBy into an ORDER BY on SortName, so
                // SQLite does the sorting; names and descriptions come unlocalised.
                return await _connection.Table<Fabric>().OrderBy(f=>f.SortName).ToListAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Fabric>();
        }

        public async Task<List<Fabric>> GetAllWithLocalisation()
        {
            try
            {
                // Unlike GetAll this query has no ORDER BY, so the rows come back in whatever
                // order SQLite returns them.
                string query = "SELECT ID, COALESCE(fl.Name, f.Name) AS Name, COALESCE(fl.Desc, f.Desc) AS Desc, Steps, Image, SortName FROM Fabric f LEFT JOIN FabricLocalisation fl on f.ID = fl.FabricID AND fl.LanguageCode = ?";
                return await _connection.QueryAsync<Fabric>(query, _languageCode);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Fabric>();
        }

        public async Task<Fabric?> GetFabricByID(string ID)
        {
            try
            {
                // A plain lookup without localisation; FirstOrDefault gives null when the ID
                // matches no row.
                string query = "SELECT ID, Name, Desc, Steps, Image, SortName FROM Fabric WHERE ID=?";
                return (await _connection.QueryAsync<Fabric>(query, ID)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return null;
        }

        public async Task<List<Fabric>> GetFabricsByMachineID(string machineID)
        {
            try
            {                
                // A fabric is returned only if the machine lists it in MachineFabric and at least
                // one of the machine's techniques has a TechniqueDetails row naming it. A fabric
                // linked to the machine but used by none of its techniques is left out. DISTINCT
                // only trims the subquery's own list, since IN ignores duplicates anyway.
                string query = "SELECT f.ID, COALESCE(fl.Name, f.Name) AS Name, COALESCE(fl.Desc, f.Desc) AS Desc, f.Steps, f.Image, f.SortName FROM [Fabric] f " +
                    "JOIN [MachineFabric] mf on f.ID=mf.FabricID LEFT JOIN FabricLocalisation fl on f.ID = fl.FabricID AND fl.LanguageCode = ? " +
                    "WHERE mf.MachineID=? " +
                    "AND F.ID IN ( " +
                    "SELECT Distinct td.FabricID " +
                    "FROM [TechniqueDetails] td " +
                    "JOIN [MachineTechnique] mt ON td.TechniqueID = mt.TechniqueID " +
                    "WHERE mt.MachineID=?) " +
                    "ORDER BY SortName";
                // machineID is passed twice because the outer WHERE and the subquery each have
                // their own placeholder; the positions are language, outer machine, subquery
                // machine.
                return await _connection.QueryAsync<Fabric>(query, _languageCode, machineID, machineID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Fabric>();
        }

        public async Task<int> UpdateFabric(Fabric fabric)
        {
            var result = 0;
            try
            {
                result = await _connection.UpdateAsync(fabric);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return result;
        }

        public async Task<List<Fabric>> GetFabricsByMachineIDAndTechniqueiD(string machineID, string techniqueID)
        {
            try
            {
                // Same filter as GetFabricsByMachineID, but the subquery is narrowed to one
                // technique, giving the machine's fabrics that this technique uses on this
                // machine.
                string query = "SELECT f.ID, COALESCE(fl.Name, f.Name) AS Name, COALESCE(fl.Desc, f.Desc) AS Desc, f.Steps, f.Image, f.SortName FROM [Fabric] f JOIN [MachineFabric] mf on f.ID=mf.FabricID " +
                    "LEFT JOIN FabricLocalisation fl on f.ID = fl.FabricID AND fl.LanguageCode = ? WHERE mf.MachineID=? " +
                    "AND F.ID IN ( " +
                    "SELECT Distinct td.FabricID " +
                    "FROM [TechniqueDetails] td " +
                    "JOIN [MachineTechnique] mt ON td.TechniqueID = mt.TechniqueID " +
                    "WHERE mt.MachineID=?  AND td.TechniqueID = ?) ORDER BY SortName";
                // Four positional parameters: language, machine for MachineFabric, machine for
                // MachineTechnique, then technique ID.
                return await _connection.QueryAsync<Fabric>(query, _languageCode, machineID, machineID, techniqueID);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.Message);
            }

            return new List<Fabric>();
        }
    }
}
