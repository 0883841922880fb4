/*
 * Prepares the design-placement editing step. It reads the image path and the machine from the
 * navigation parameters, locates the hoop's corner points in the image, and restores the last
 * chosen hoop from preferences. A saved hoop is kept only if the hoop service still lists one with
 * the same Identifier for the machine's productId; otherwise no hoop is selected. When the hoop
 * picker returns, OnNavigatedTo receives the new hoop under "SelectedHoop", shows it and saves it
 * as JSON. Preview then passes the hoop, image path and machine onward, or opens the picker if no
 * hoop is chosen yet.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using quasaBex.DesignPlacement.Services;
using quasaBex.EmbSupport.Interfaces;
using EmbroideryApp.Models;
using EmbroideryApp.Services;

namespace EmbroideryApp.ViewModels
{
    public class DesignPlacementPageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
    {
        private readonly IHoopFinder _hoopFinder;
        private readonly INavigationService _navigationService;
        private readonly IPreferences _preferences;
        private readonly IHoopService _hoopService;
        private string _imagePath;
        private bool _isActive;
        private Hoop _selectedHoop;

        public DesignPlacementPageViewModel(IAnalytics analytics, INavigationService navigationService, IPreferences preferences, IHoopFinder hoopFinder, IHoopService hoopService) : base(analytics)
        {
            _navigationService = navigationService;
            _preferences = preferences;
            _hoopFinder = hoopFinder;
            _hoopService = hoopService;
        }

        /// <summary>
        /// Corner points that the hoop finder returns for ImagePath. They are filled once, in
        /// InitializeAsync.
        /// </summary>
        public Point[] Corners { get; private set; }

        public string ImagePath
        {
            get => _imagePath;
            private set => SetProperty(ref _imagePath, value);
        }
        public bool IsActive
        {
            get => _isActive;
            private set => SetProperty(ref _isActive, value);
        }
        public MachineDescription Machine { get; private set; }
        public Hoop SelectedHoop 
        {
            get => _selectedHoop;
            private set => SetProperty(ref _selectedHoop, value);
        }

        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
        public IAsyncRelayCommand SelectHoopPopupPageCommand => new AsyncRelayCommand(OnSelectHoopPopupPageCommand);
        public IAsyncRelayCommand GoHomePageCommand => new AsyncRelayCommand(OnGoHomePageCommand);
        public IAsyncRelayCommand<string> Preview => new AsyncRelayCommand<string>(OnPreview);
        protected override string ScreenName => "design_placement_set_image";

        public async Task InitializeAsync()
        {
            var parameters = _navigationService.GetParameters();
            parameters.TryGetValue(nameof(ImagePath), out string imagePath);
            ImagePath = imagePath;
            Corners = await _hoopFinder.FindHoopAsync(ImagePath);
            parameters.TryGetValue("MachineDescription", out MachineDescription md);
            Machine = md;
            // The hoop is stored as a JSON string under "SelectedHoop". The empty default means
            // nothing was saved, and in that case SelectedHoop is cleared.
            string selectedHoopJson = _preferences.Get<string>("SelectedHoop", string.Empty);
            if (!string.IsNullOrEmpty(selectedHoopJson))
            {
                Hoop h = Newtonsoft.Json.JsonConvert.DeserializeObject<Hoop>(selectedHoopJson);
                // The check needs Machine, so the machine must be read from the parameters before
                // this point.
                if (await IsValidSavedHoop(Machine, h))
                {
                    SelectedHoop = h;
                }
                else
                {
                    SelectedHoop = null;
                }
            }
            else
            {
                SelectedHoop = null;
            }
        }
        public Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            IsActive = true;
            // The key matches the one SelectHoopPopupPageViewModel.OnSelected passes back. When
            // the parameters lack it, SelectedHoop is left unchanged.
            if (parameters.TryGetValue(nameof(SelectedHoop), out Hoop hoop))
            {
                SelectedHoop = hoop;
                _preferences.Set("SelectedHoop", Newtonsoft.Json.JsonConvert.SerializeObject(hoop));
            }
            return Task.CompletedTask;
        }

        private async Task OnGoBackCommand() => await _navigationService.NavigateAsync("..");
        /// <summary>
        /// The picker reads the machine under this key to load the hoops for its productId.
        /// </summary>
        private async Task OnSelectHoopPopupPageCommand() => await _navigationService.NavigateAsync("SelectHoopPopupPage", new Dictionary<string, object>() { { "MachineDescription", Machine } });
        private async Task OnGoHomePageCommand() => await _navigationService.NavigateAsync("../../");
        /// <summary>
        /// Expects Machine to be set; with no hoop chosen, the hoop picker is opened
        /// instead of the preview.
        /// </summary>
        private Task OnPreview(string path)
        {
            if (SelectedHoop is null)
                return OnSelectHoopPopupPageCommand();
            // Tracked before navigating, with the machine's productId as the item and the hoop's
            // Identifier as the variant.
            Analytics.TrackEvent("design_placement_editing_complete", new Dictionary<string, object>{
                { "item_id", Machine.productId },
                { "item_variant", SelectedHoop.Identifier }});

            return _navigationService.NavigateAsync("DesignPlacementFinalPreviewPage",
                new Dictionary<string, object>() { { "Hoop", SelectedHoop }, { "PreviewImagePath", path }, { "MachineDescription", Machine } });
        }

        public Task OnNavigatedFrom(NavigationType navigationType)
        {
            IsActive = false;
            return Task.CompletedTask;
        }

        private async Task<bool> IsValidSavedHoop(MachineDescription md, Hoop hoop)
        {
            try
            {
                // A null machine throws here and is caught below, so it counts as invalid, just
                // like a null result or a service error.
                var hoopsResult = await _hoopService.GetHoopsAsync(md.productId);
                if (hoopsResult is null)
                    return false;
                // Only Identifier is compared, so the rest of the saved JSON may differ from the
                // service's current data.
                return hoopsResult.Where(x => x.Identifier.Equals(hoop.Identifier)).Any();
            }
            catch { }
            return false;
        }
    }
}
