using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Services;

/// <summary>
/// FAQ access over IFAQRepository; FAQSearch looks through the FAQs last loaded into FAQs.
/// </summary>
public class FAQService : IFAQService
{
    private readonly IFAQRepository _faqRepository;

    public FAQService(IFAQRepository faqRepository)
    {
        _faqRepository = faqRepository;
    }

    public List<FAQ> FAQs { get; set; } = new();

    public Task<List<FAQ>> GetAllFAQs() => _faqRepository.GetAll();

    public Task<FAQ> GetFAQByID(string ID) => _faqRepository.GetFAQByID(ID);

    public Task<List<FAQ>> GetFAQByMachineID(string machineID) => _faqRepository.GetFAQByMachineID(machineID);

    public Task<int> AddFAQ(FAQ faq) => _faqRepository.AddFAQ(faq);

    public Task<int> DeleteFAQ(FAQ faq) => _faqRepository.DeleteFAQ(faq);

    public Task<int> UpdateFAQ(FAQ faq) => _faqRepository.UpdateFAQ(faq);

    /// <summary>
    /// Searches in memory only, so FAQs must be loaded first or nothing matches.
    /// </summary>
    public Task<List<FAQ>> FAQSearch(string searchQuery)
    {
        // A null or blank query trims to empty. Every string contains the empty string, so every
        // FAQ with a non-null Name or Keywords then matches.
        var query = searchQuery?.Trim() ?? string.Empty;
        bool Has(string text) => text?.Contains(query, StringComparison.CurrentCultureIgnoreCase) == true;
        // A null FAQs list gives an empty result instead of an exception.
        return Task.FromResult((FAQs ?? new()).Where(f => Has(f.Name) || Has(f.Keywords)).ToList());
    }
}
