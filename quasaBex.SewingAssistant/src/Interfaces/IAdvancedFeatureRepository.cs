using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IAdvancedFeatures interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IAdvancedFeatureRepository
{
    /// <summary>
    /// Adds advanced feature
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddAdvancedFeature(AdvancedFeature advancedFeature);
    /// <summary>
    /// Deletes the AdvancedFeature details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteAdvancedFeature(AdvancedFeature advancedFeature);
    /// <summary>
    /// Gets AdvancedFeature details
    /// </summary>
    /// <returns>Task <List<AdvancedFeature>> Gets the list of all AdvancedFeatures.</returns>
    Task<List<AdvancedFeature>> GetAll();
    /// <summary>
    /// Gets AdvancedFeature detail based on specific ID
    /// </summary>
    /// <returns>Task <AdvancedFeature> single row value of AdvancedFeature.</returns>
    Task<AdvancedFeature> GetAdvancedFeatureByID(string ID);
    /// <summary>
    /// Gets AdvancedFeature detail based on machineID
    /// </summary>
    /// <returns>Task <List<AdvancedFeature>> list value of AdvancedFeatures.</returns>
    Task<List<AdvancedFeature>> GetAdvancedFeatureByMachineID(string machineID);
    /// <summary>
    /// Update the AdvancedFeature details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateAdvancedFeature(AdvancedFeature advancedFeature);
    /// <summary>
    /// Gets AdvancedFeature category list based on machineID
    /// </summary>
    /// <returns>Task <AdvancedFeature> AdvancedFeature list.</returns>
    Task<List<AdvancedFeature>> GetAdvancedFeatureByMachineIDAndCategory(string machineID, string category);
    /// <summary>
    /// Gets AdvancedFeature category Detail list based on machineID
    /// </summary>
    /// <returns>Task <CategoryDetail> CategoryDetail list.</returns>

    Task<List<CategoryDetail>> GetCategoryListByMachineID(string machineID);
}
