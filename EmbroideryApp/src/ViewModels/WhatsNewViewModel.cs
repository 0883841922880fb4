/*
 * Fills the "what's new" popup with the latest release entry from the what's-new service and
 * closes it by popping the modal. InitializeAsync has to be called to load anything; until then
 * the version text, description and feature list stay empty.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using EmbroideryApp.Models.WhatsNew;
using EmbroideryApp.Services;
using Task = System.Threading.Tasks.Task;


namespace EmbroideryApp.ViewModels
{
    public partial class WhatsNewViewModel : ViewModelBase
    {
        #region Fields
        private readonly II18n _i18n;
        private readonly IWhatsNewService _whatsNewService;
        
        
        #endregion
        #region Observable Properties

        #region Private Observable Properties

        /// <summary>
        /// The CommunityToolkit source generator turns these fields into the VersionNo and
        /// WhatsNewDescription properties, which raise change notifications.
        /// </summary>
        [ObservableProperty] private string _versionNo;
        [ObservableProperty] private string _whatsNewDescription;
        

        #endregion
        
        #region Public Observable Properties

        private List<WhatsNewItem> WhatsNewItems { get; set; } = new List<WhatsNewItem>();

        public ObservableRangeCollection<FeatureCategory> FeatureList { get; set; } = new ObservableRangeCollection<FeatureCategory>();


        #endregion

        #endregion
        #region Commands

        /// <summary>
        /// The RelayCommand attribute generates a CloseWhatsNewPopupCommand that wraps this method.
        /// </summary>
        [RelayCommand]
        public async Task CloseWhatsNewPopup()
        {
            await Navigation.PopModalAsync();
            return; 
        }
        #endregion
        #region Constructor
        public WhatsNewViewModel(IAnalytics analytics, INavigationService navigationService, II18n i18N, IWhatsNewService whatsNewService)
            : base(analytics, navigationService)
        {
            _i18n = i18N;
            _whatsNewService = whatsNewService;
            
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// A null item leaves every property untouched. Features are appended to whatever
        /// FeatureList already holds, because it is not cleared first.
        /// </summary>
        public async Task InitializeAsync()
        {
            (var version, var item) = await _whatsNewService.GetLatestWhatsNewItemAsync();
            if (item != null)
            {
                if (DisplayUtility.ViewportSize == ViewportSize.Tablet)
                {
                    // Removes crafting and quilting features from the returned item's own list,
                    // not from a copy, when running at tablet size.
                    item.Features.RemoveAll(feature => feature.CategoryId == "crafting" || feature.CategoryId == "quilting");
                }
                // Added in reverse of the service's order, so the last feature listed shows first.
                FeatureList.AddRange(item.Features.AsEnumerable().Reverse());
                // The localised "version" word followed by a space and the version value.
                VersionNo = $"{_i18n.GetString2(LanguageKeys.version)} {version}";
                WhatsNewDescription = item.Description;
            }
        }
        #endregion
    }
}
