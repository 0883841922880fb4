/*
 * Loads the newest what's-new entry from the service and exposes its version label, description
 * and feature categories for a popup. The close command dismisses that popup by popping the modal.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models.WhatsNew;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;

namespace Cyvarix.Crafting.ViewModels;

public partial class WhatsNewViewModel : ViewModelBase
{
    private List<WhatsNewItem> WhatsNewItems { get; set; } = new();
    
    private readonly II18n _i18n;
    private readonly IWhatsNewService _whatsNewService;

    [ObservableProperty] private string _versionNo;
    [ObservableProperty] private string _whatsNewDescription;

    public ObservableRangeCollection<FeatureCategory> FeatureList { get; set; } = new();
    
    public WhatsNewViewModel(IAnalytics analytics, INavigationService navigationService, II18n i18N, IWhatsNewService whatsNewService) : base(analytics,
        navigationService)
    {
        _i18n = i18N;
        _whatsNewService = whatsNewService;
    }

    public async Task InitializeAsync()
    {
        // A null item leaves the feature list and both labels empty.
        var (latestVersion, latestWhatsNewItem) = await _whatsNewService.GetLatestWhatsNewItemAsync();
        
        if (latestWhatsNewItem != null)
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Compact)
            {
                // On compact viewports the crafting and quilting categories are removed in place
                // from the item's own list before display.
                latestWhatsNewItem.Features.RemoveAll(feature =>
                    feature.CategoryId == "crafting" || feature.CategoryId == "quilting");
            }

            // reverse features to make the latest patches at the top
            FeatureList.AddRange(latestWhatsNewItem.Features.AsEnumerable().Reverse(),
                System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            // The label is the localized version word, a space, then the version returned by the
            // service.
            VersionNo = $"{_i18n.GetString2(LanguageKeys.version)} {latestVersion}";
            WhatsNewDescription = latestWhatsNewItem.Description;
        }
        
    }

    /// <summary>
    /// The toolkit generates a CloseWhatsNewPopupCommand from this method for binding.
    /// </summary>
    [RelayCommand]
    public async Task CloseWhatsNewPopup()
    {
        await Navigation.PopModalAsync();
    }
}
