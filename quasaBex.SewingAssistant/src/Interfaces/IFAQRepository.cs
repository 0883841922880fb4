using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Interfaces;

/// <summary>
/// IFAQ interface contains the signature of all methods needed to perform Add, Update, Delete and Get
/// </summary>
public interface IFAQRepository
{
    /// <summary>
    /// Adds FAQ
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> AddFAQ(FAQ faq);
    /// <summary>
    /// Deletes the FAQ details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> DeleteFAQ(FAQ faq);
    /// <summary>
    /// Gets FAQ details
    /// </summary>
    /// <returns>Task <List<FAQ>> Gets the list of all FAQs.</returns>
    Task<List<FAQ>> GetAll();
    /// <summary>
    /// Gets FAQ detail based on specific ID
    /// </summary>
    /// <returns>Task <FAQ> single row value of FAQ.</returns>
    Task<FAQ> GetFAQByID(string ID);
    /// <summary>
    /// Gets FAQ detail based on machineID
    /// </summary>
    /// <returns>Task <List<FAQ>> list value of FAQs.</returns>
    Task<List<FAQ>> GetFAQByMachineID(string machineID);
    /// <summary>
    /// Update the FAQ details
    /// </summary>
    /// <returns>Task <int> value of returns resulted from database.</returns>
    Task<int> UpdateFAQ(FAQ faq);
}
