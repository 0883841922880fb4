using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IPartList interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IPartListRepository
{
    /// <summary>
    /// Adds part list
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddPartList(PartList partList);
    /// <summary>
    /// Deletes the partList details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeletePartList(PartList partList);
    /// <summary>
    /// Gets partList details
    /// </summary>
    /// <returns>Task <List<PartList>> Gets the list of all partLists.</returns>
    Task<List<PartList>> GetAll();
    /// <summary>
    /// Gets partList detail based on specific ID
    /// </summary>
    /// <returns>Task <PartList> single row value of partList.</returns>
    Task<PartList> GetPartListByID(string ID);
    /// <summary>
    /// Gets partList detail based on machineID
    /// </summary>
    /// <returns>Task <PartList> list value of partList details.</returns>
    Task<List<PartList>> GetPartListByMachineID(string machineID);
    /// <summary>
    /// Update the PartList details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdatePartList(PartList partList);
}
