using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IStitch interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IStitchRepository
{
    /// <summary>
    /// Adds stitch
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddStitch(Stitch stitch);
    /// <summary>
    /// Deletes the stitch details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteStitch(Stitch stitch);
    /// <summary>
    /// Gets stitch details
    /// </summary>
    /// <returns>Task <List<Stitch>> Gets the list of all stitches.</returns>
    Task<List<Stitch>> GetAll();
    /// <summary>
    /// Gets stitch detail based on specific ID
    /// </summary>
    /// <returns>Task <Stitch> single row value of stitch.</returns>
    Task<Stitch> GetStitchByID(string ID);
    /// <summary>
    /// Gets stitch detail based on machineID
    /// </summary>
    /// <returns>Task <List<Stitch>> list value of stitches.</returns>
    Task<List<Stitch>> GetStitchByMachineID(string machineID);
    /// <summary>
    /// Update the Stitch details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateStitch(Stitch stitch);
}
