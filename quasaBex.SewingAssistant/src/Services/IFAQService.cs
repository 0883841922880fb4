/*
 * Declares FAQ access: a settable in-memory FAQ list alongside asynchronous add, update, delete,
 * lookup by ID or machine, and search.
 */
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Services;

public interface IFAQService
{
    List<FAQ> FAQs { get; set; }
    Task<List<FAQ>> GetAllFAQs();
    Task<FAQ> GetFAQByID(string ID);
    Task<List<FAQ>> GetFAQByMachineID(string machineID);
    Task<int> AddFAQ(FAQ faq);
    Task<int> DeleteFAQ(FAQ faq); 
    Task<int> UpdateFAQ(FAQ faq);
    Task<List<FAQ>> FAQSearch(string searchQuery);

}
