using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// ILearning interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface ILearningRepository
{
    /// <summary>
    /// Adds learning
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddLearning(Learning learning);
    /// <summary>
    /// Deletes the learning details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteLearning(Learning learning);
    /// <summary>
    /// Gets learning details
    /// </summary>
    /// <returns>Task <List<learning>> Gets the list of all learnings.</returns>
    Task<List<Learning>> GetAll();
    /// <summary>
    /// Gets learning detail based on specific ID
    /// </summary>
    /// <returns>Task <learning> single row value of learning.</returns>
    Task<Learning> GetLearningByID(string ID);
    /// <summary>
    /// Gets learning detail based on machineID
    /// </summary>
    /// <returns>Task <learning> list value of learnings.</returns>
    Task<List<Learning>> GetLearningByMachineID(string machineID);
    /// <summary>
    /// Filters learnings by both a machine ID and a category ID. Category IDs pair with
    /// GetCategoryList, which lists the categories for one machine. Completion is handled at two
    /// levels. CheckLearningIsCompleted and SetLearningAsCompleted take only a machineID.
    /// UpdateCompletionStatus targets a single learningID under that machine and can set the flag
    /// either way.
    /// </summary>
    Task<List<Learning>> GetLearningByMachineIDAndCategoryID(string machineID, string categoryID);
    /// <summary>
    /// Gets LearningDetail based on machineID
    /// </summary>
    /// <returns>Task <learning> list value of Learningdetail.</returns>
    Task<List<LearningDetail>> GetLearningDetailsByMachineID(string machineID);
    /// <summary>
    /// Check LearningDetail Completion Status
    /// </summary>
    /// <returns>Task <learning> single row value of LearningdetailCompletion Status.</returns>
    Task<bool> CheckLearningIsCompleted(string machineID);
    /// <summary>
    /// Sets Learning Completion Status
    /// </summary>
    /// <returns>Task.</returns>
    Task SetLearningAsCompleted(string machineID);
    /// <summary>
    /// Updates Learning Completion Status
    /// </summary>
    /// <returns>Task.</returns>
    Task UpdateCompletionStatus(string machineID, string learningID, bool completed);
    /// <summary>
    /// Update the learning details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateLearning(Learning learning);
    /// <summary>
    /// Gets newUser LearningDetail based on machineID
    /// </summary>
    /// <returns>Task <learning> list newUser value of Learningdetail.</returns>
    Task<List<LearningDetail>> GetNewUserLearningDetailsByMachineID(string machineID);
    /// <summary>
    /// Gets newUser Learning based on machineID
    /// </summary>
    /// <returns>Task <learning> list newUser value of Learningdetail.</returns>

    Task<List<Learning>> GetNewUserLearningByMachineID(string machineID);
    /// <summary>
    /// Gets category list based on machineID
    /// </summary>
    /// <returns>Task <learning> list value of category detail.</returns>
    Task<List<CategoryDetail>> GetCategoryList(string machineID);
}
