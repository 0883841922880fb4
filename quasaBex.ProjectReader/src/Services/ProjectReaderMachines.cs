/*
 * Holds the table of supported machines, each row pairing a resource code with a numeric ID and a
 * boolean flag, and answers lookups against it. `GetProjectReaderMachines` queries the API for
 * machines matching a product ID and currently online, and maps them to `SendMachine` objects. The
 * other members scan the table by either code or ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Cyvarix.Crafting.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.Models;

namespace quasaBex.ProjectReader.Services
{
    internal class ProjectReaderMachines : IProjectReaderMachines
    {
        readonly IApi _api;
        /// <summary>
        /// Rows match on either the code or the ID. The third element is read only by
        /// `FabricChoiceShouldBeEmptyForMachine`.
        /// </summary>
        readonly (string code, string id, bool fabricChoiceBeEmpty)[] _machineCodeIdPairs = new[]
        {
                (ProjectReaderResources.FHV28802, "68026787", true),
                (ProjectReaderResources.FHV606, "68026788", true),
                (ProjectReaderResources.FPF600, "68026789", false),
                (ProjectReaderResources.FHV493, "68027369", true),
                (ProjectReaderResources.FPF15902, "68027375", false),
                (ProjectReaderResources.FHV291, "68027487", true),
                (ProjectReaderResources.FPF202, "68027492", false), 
                (ProjectReaderResources.AHV16202, "68027486", true),
                (ProjectReaderResources.FHV20902, "68027484", true),
            };
        public ProjectReaderMachines(IApi api)
        {
            _api = api;
        }

        /// <summary>
        /// Keeps machines whose `productId` equals `machineID` and whose `online` string is exactly
        /// `"true"`; null counts as offline. If the API call throws, the result is an empty list
        /// rather than an error.
        /// </summary>
        public async Task<List<IProjectReaderMachine>> GetProjectReaderMachines(string machineID)
        {
            var connectedMachines = new List<MachineDescription>();
            try { var machines = await _api.GetMachinesAsync();
                connectedMachines = machines.Where(m => m.productId == machineID && (m.online?.Equals("true") ?? false)).ToList();
            } catch {}

            var projectReaderMachines = new List<IProjectReaderMachine>();

            foreach (var machine in connectedMachines)
            {
                projectReaderMachines.Add(new SendMachine()
                {
                    ID = machine.productId,
                    Nickname = machine.name,
                    ClientID = machine.clientId
                });
            }
            return projectReaderMachines;
        }

        /// <summary>
        /// Returns a value derived from the first row whose code or ID equals `machineID`. An
        /// unknown identifier yields false.
        /// </summary>
        bool IProjectReaderMachines.FabricChoiceShouldBeEmptyForMachine(string machineID)
        {
            foreach (var (code, id, fabricChoiceBeEmpty) in _machineCodeIdPairs)
            {
                if (code == machineID || id == machineID) return !fabricChoiceBeEmpty;
            }
            return false;
        }

        /// <summary>
        /// Drops the flag. `ProjectProvider.IsMachineValid` uses these pairs.
        /// </summary>
        IEnumerable<(string code, string id)> IProjectReaderMachines.GetMachineCodeIDPairs()
        => _machineCodeIdPairs.Select(tup => (tup.code, tup.id));
    }
}
