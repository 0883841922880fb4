using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IAdvancedTechnique interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IAdvancedTechniqueRepository
{
    /// <summary>
    /// Adds advanced technique
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddAdvancedTechnique(AdvancedTechnique advancedTechnique);
    /// <summary>
    /// Deletes the AdvancedTechnique details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteAdvancedTechnique(AdvancedTechnique advancedTechnique);
    /// <summary>
    /// Gets AdvancedTechnique details
    /// </summary>
    /// <returns>Task <List<AdvancedTechnique>> Gets the list of all AdvancedTechniques.</returns>
    Task<List<AdvancedTechnique>> GetAll();
    /// <summary>
    /// Gets AdvancedTechnique detail based on specific ID
    /// </summary>
    /// <returns>Task <AdvancedTechnique> single row value of AdvancedTechnique.</returns>
    Task<AdvancedTechnique> GetAdvancedTechniqueByID(string ID);
    /// <summary>
    /// Gets AdvancedTechnique detail based on machineID
    /// </summary>
    /// <returns>Task <List<AdvancedTechnique>> list value of AdvancedTechniques.</returns>
    Task<List<AdvancedTechnique>> GetAdvancedTechniqueByMachineID(string machineID);
    /// <summary>
    /// Gets AdvancedTechnique detail based on machineID and category
    /// </summary>
    /// <returns>Task <List<AdvancedTechnique>> list value of AdvancedTechniques.</returns>
    Task<List<AdvancedTechnique>> GetAdvancedTechniqueByMachineIDAndCategory(string machineID, string category);
    /// <summary>
    /// Gets AdvancedTechnique category Detail list based on machineID
    /// </summary>
    /// <returns>Task <CategoryDetail> CategoryDetail list.</returns>

    Task<List<CategoryDetail>> GetCategoryListByMachineID(string machineID);
    /// <summary>
    /// Update the AdvancedTechnique details
    /// </summary>
    Task<int> UpdateAdvancedTechnique(AdvancedTechnique advancedTechnique);
}
