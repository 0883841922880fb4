using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IFabric interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IFabricRepository
{
    /// <summary>
    /// Adds fabric
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddFabric(Fabric fabric);
    /// <summary>
    /// Deletes the fabric details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteFabric(Fabric fabric);
    /// <summary>
    /// Gets fabric details
    /// </summary>
    /// <returns>Task <List<Fabric>> Gets the list of all fabrics.</returns>
    Task<List<Fabric>> GetAll();
    /// <summary>
    /// Returns the same Fabric rows as GetAll. How localisation is applied is left to the
    /// implementation.
    /// </summary>
    Task<List<Fabric>> GetAllWithLocalisation();
    /// <summary>
    /// Gets fabric detail based on specific ID
    /// </summary>
    /// <returns>Task <Fabric> single row value of fabric.</returns>
    Task<Fabric> GetFabricByID(string ID);
    /// <summary>
    /// Gets fabric detail based on machineID
    /// </summary>
    /// <returns>Task <List<Fabric>> list value of fabrics.</returns>
    Task<List<Fabric>> GetFabricsByMachineID(string machineID);
    /// <summary>
    /// Filters by a machine ID and a technique ID together. The machine ID comes first.
    /// </summary>
    Task<List<Fabric>> GetFabricsByMachineIDAndTechniqueiD(string machineID, string techniqueID);
    /// <summary>
    /// Update the fabric details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateFabric(Fabric fabric);
}
