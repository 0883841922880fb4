using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IAccessories interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IAccessoryRepository
{
    /// <summary>
    /// Adds machine accessory
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddAccessory(Accessory accessory);
    /// <summary>
    /// Deletes the Accessory details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteAccessory(Accessory accessory);
    /// <summary>
    /// Gets Accessory details
    /// </summary>
    /// <returns>Task <List<Accessory>> Gets the list of all Accessories.</returns>
    Task<List<Accessory>> GetAll();
    /// <summary>
    /// Gets Accessory detail based on specific ID
    /// </summary>
    /// <returns>Task <Accessory> single row value of Accessory.</returns>
    Task<Accessory> GetAccessoryByID(string ID);
    /// <summary>
    /// Gets Accessory detail based on machineID
    /// </summary>
    /// <returns>Task <List<Accessory>> list value of Accessories.</returns>
    Task<List<Accessory>> GetAccessoryByMachineID(string machineID);
    /// <summary>
    /// Update the Accessory details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateAccessory(Accessory accessory);
}
