using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IMachine interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IMachineRepository
{
    /// <summary>
    /// Adds Machine
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddMachine(Machine machine);
    /// <summary>
    /// Adds Machines
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddMachines(List<Machine> machines);
    /// <summary>
    /// Deletes the Machine details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteMachine(Machine machine);
    /// <summary>
    /// Gets Machine details
    /// </summary>
    /// <returns>Task <List<Machine>> Gets the list of all Machines.</returns>
    Task<List<Machine>> GetAll();
    /// <summary>
    /// Gets Machine detail based on specific ID
    /// </summary>
    /// <returns>Task <Machine> single row value of Machine.</returns>
    Task<Machine> GetMachineByID(string identifier);
    /// <summary>
    /// Gets all selected Machines 
    /// </summary>
    /// <returns>Task <List<Machine>> value of selected Machine.</returns>
    Task<List<Machine>> GetSelectedMachines();
    /// <summary>
    /// Update the Machine details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateMachine(Machine machine);
    /// <summary>
    /// Update the selected Machine details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateMachineSelectedStatus(Machine machine);
}
