/*
 * Declares asynchronous storage operations for sewing techniques and their details: adding,
 * updating, deleting and listing techniques, plus lookups narrowed by machine ID, fabric ID and
 * technique ID.
 */
using quasaBex.SewingAssistant.Models;
using SQLite;

namespace quasaBex.SewingAssistant.Interfaces;

public interface ITechniqueRepository
{
    Task<int> AddTechnique(Technique technique);
    Task<int> DeleteTechnique(Technique technique);
    Task<List<Technique>> GetAll();
    Task<List<TechniqueDetails>> GetAllTechniqueDetails();
    Task<Technique> GetTechniqueByID(string ID);

    Task<List<Technique>> GetTechniqueByMachineIDAndFabricID(string machineID, string fabricID);
    Task<List<TechniqueDetails>> GetTechniqueDetailsByMachineIDAndFabricID(string machineID, string fabricID);
    /// <summary>
    /// Combines all three IDs to return one details record, where the two lookups above return
    /// lists.
    /// </summary>
    Task<TechniqueDetails> GetTechniqueDetailsByMachineIDFabricIDAndTechniqueID(string machineID, string fabricID, string techniqueID);
 
    /// <summary>
    /// Adds a whole batch of details in one call.
    /// </summary>
    Task<int> AddTechniqueDetails(List<TechniqueDetails> techniqueDetails);
    Task<int> UpdateTechnique(Technique technique);
    Task<List<Technique>> GetTechniqueByMachineID(string machineID);
}
