/*
 * Holds the app settings screen's state, reading and writing every value straight through
 * IPreferences, so nothing is cached in fields. Each category's units (crafting, quilting,
 * embroidery) come from its own key and fall back to the global "Units" value while that key is
 * empty. The constructor sets the three visibility flags once, from the device idiom and the
 * screen size in dp. Preferences raise no change events, so each command writes a value and then
 * raises PropertyChanged for the booleans that derive from it. Changing the global or crafting
 * units also sends a "MeasurementChanged" message through WeakReferenceMessenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels
{
    public partial class AppSettingsPageViewModel : ViewModelBase
    {
        private readonly IPreferences _preferences;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Per-category unit keys; an empty or missing value under one of them means "use the
        /// global Units value".
        /// </summary>
        const string CraftingUnitsKey = "unit_Crafting";
        const string QuiltingUnitsKey = "unit_Quilting";
        const string EmbroideryUnitsKey = "unit_Embroidery";

        /// <summary>
        /// The toolkit generates public IsCraftingUnitVisble, IsQuiltingUnitVisible and
        /// IsEmbroideryUnitVisible properties from these fields; all three start false and only the
        /// constructor turns them on.
        /// </summary>
        [ObservableProperty] private bool _isCraftingUnitVisble;
        [ObservableProperty] private bool _isQuiltingUnitVisible;
        [ObservableProperty] private bool _isEmbroideryUnitVisible;

        public AppSettingsPageViewModel(IAnalytics analytics, IPreferences preferences, INavigationService navigationService)
            : base(analytics, navigationService)
        {
            _preferences = preferences;
            _navigationService = navigationService;

            // Get screen size to show/hide options
            DisplayInfo screenInfo = DeviceDisplay.MainDisplayInfo;
            // Pixel size is converted to dp so the size test does not depend on screen density,
            // e.g. 2560x1600 px at density 2 gives 1280x800 dp and passes, while 1080x2400 px at
            // density 2.75 gives 392x872 dp and fails.
            int width = PixelsToDp((float)screenInfo.Width);
            int height = PixelsToDp((float)screenInfo.Height);
			// Embroidery units are offered on every idiom except desktop.
			if (DeviceInfo.Idiom != DeviceIdiom.Desktop)
			{
				IsEmbroideryUnitVisible = true;
			}
			// Both sides must reach 640 dp, so a screen that is long but narrow does not get the
			// crafting option.
			if (width >= 640 && height >= 640)
            {
                IsCraftingUnitVisble = true;
            }
            // Quilting units are offered on every idiom except phone.
            if (DeviceInfo.Idiom != DeviceIdiom.Phone)
            {
                IsQuiltingUnitVisible = true;
            }
        }

		public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

        public string MeasurementUnits
        {
            get
            {
                // Falls back to "mm" when nothing has been stored yet.
                return _preferences.Get<string>("Units", "mm");
            }
            set
            {
                _preferences.Set("Units", value);
            }
        }

        public string CraftingMeasurementUnits
        {
            get
            {
                // Worked case: with nothing stored under the crafting key and Units set to "inch",
                // this getter returns "inch"; storing an empty string here brings back the same
                // fallback.
                string craftingUnits = _preferences.Get<string>(CraftingUnitsKey, string.Empty);
                if (!string.IsNullOrEmpty(craftingUnits))
                {
                    return craftingUnits;
                }
                return MeasurementUnits;
            }
            set
            {
                _preferences.Set(CraftingUnitsKey, value);
            }
        }

        public string QuiltingMeasurementUnits
        {
            get
            {
                string quiltingUnits = _preferences.Get<string>(QuiltingUnitsKey, string.Empty);
                if (!string.IsNullOrEmpty(quiltingUnits))
                {
                    return quiltingUnits;
                }
                return MeasurementUnits;
            }
            set
            {
                _preferences.Set(QuiltingUnitsKey, value);
            }
        }

        public string EmbroideryMeasurementUnits
        {
            get
            {
                string embroideryUnits = _preferences.Get<string>(EmbroideryUnitsKey, string.Empty);
                if (!string.IsNullOrEmpty(embroideryUnits))
                {
                    return embroideryUnits;
                }
                return MeasurementUnits;
            }
            set
            {
                _preferences.Set(EmbroideryUnitsKey, value);
            }
        }

        /// <summary>
        /// These flags compare exact strings, so any value other than "inch" or "mm" leaves both
        /// flags of a pair false.
        /// </summary>
        public bool UseInch
        {
            get
            {
                return MeasurementUnits == "inch";
            }
        }

        public bool UseMm
        {
            get
            {
                return MeasurementUnits == "mm";
            }
        }

        public bool UseInchCrafting
        {
            get
            {
                return CraftingMeasurementUnits == "inch";
            }
        }

        public bool UseMmCrafting
        {
            get
            {
                return CraftingMeasurementUnits == "mm";
            }
        }

        public bool UseInchQuilting
        {
            get
            {
                return QuiltingMeasurementUnits == "inch";
            }
        }

        public bool UseMmQuilting
        {
            get
            {
                return QuiltingMeasurementUnits == "mm";
            }
        }

        public bool UseInchEmbroidery
        {
            get
            {
                return EmbroideryMeasurementUnits == "inch";
            }
        }

        public bool UseMmEmbroidery
        {
            get
            {
                return EmbroideryMeasurementUnits == "mm";
            }
        }


        public bool PushNotifications
        {
            get
            {
                // Notifications count as enabled until the user turns them off.
                return _preferences.Get<bool>("PushNotifications", true);
            }
            set
            {
                _preferences.Set("PushNotifications", value);
                // The preference store raises no events, so the binding is told directly.
                OnPropertyChanged(nameof(PushNotifications));
            }
        }

        public bool SendAnonymousData
        {
            get
            {
                // defaults to true for usage analytics
                return _preferences.Get<bool>("SendAnonymousData", true);
            }
            set
            {
                _preferences.Set("SendAnonymousData", value);
                OnPropertyChanged(nameof(SendAnonymousData));
            }
        }

		/// <summary>
		/// The command parameter is the unit string from the view, and the Use* flags only
		/// recognise "mm" and "inch".
		/// </summary>
		public IRelayCommand UseMeasurementUnitsCommand => new RelayCommand<string>(units => OnUseMeasurementUnits(units));
        public IRelayCommand UseCraftingMeasurementUnitsCommand => new RelayCommand<string>(units => OnUseMeasurementUnitsCrafting(units));
        public IRelayCommand UseQuiltingMeasurementUnitsCommand => new RelayCommand<string>(units => OnUseMeasurementUnitsQuilting(units));
        public IRelayCommand UseEmbroideryMeasurementUnitsCommand => new RelayCommand<string>(units => OnUseMeasurementUnitsEmbroidery(units));

        private void OnUseMeasurementUnits(string units)
        {
            // The old and new values are compared first, so the message goes out only on a real
            // change; messenger receivers run during Send, before the new value has been stored.
            if (MeasurementUnits != units)
            {
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send("MeasurementChanged");
            }
			MeasurementUnits = units;
			OnPropertyChanged(nameof(UseMm));
            OnPropertyChanged(nameof(UseInch));
        }

		/// <summary>
		/// Quilting and embroidery changes store the value and refresh their flags, but send no
		/// message.
		/// </summary>
		private void OnUseMeasurementUnitsQuilting(string units)
		{
			QuiltingMeasurementUnits = units;
			OnPropertyChanged(nameof(UseMmQuilting));
			OnPropertyChanged(nameof(UseInchQuilting));
		}
		private void OnUseMeasurementUnitsEmbroidery(string units)
		{
			EmbroideryMeasurementUnits = units;
			OnPropertyChanged(nameof(UseMmEmbroidery));
			OnPropertyChanged(nameof(UseInchEmbroidery));
		}

		private void OnUseMeasurementUnitsCrafting(string units)
		{
            if (CraftingMeasurementUnits != units)
            {
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send("MeasurementChanged");
            }
			CraftingMeasurementUnits = units;
			OnPropertyChanged(nameof(UseInchCrafting));
			OnPropertyChanged(nameof(UseMmCrafting));
		}

		/// <summary>
		/// Reads the current value, stores its inverse, and relies on the setter to raise the
		/// change notification.
		/// </summary>
		public ICommand TogglePushNotifications => new Command(() =>
		{
			PushNotifications = !PushNotifications;
		});

		public ICommand ToggleSendAnonymousData => new Command(() =>
		{
			SendAnonymousData = !SendAnonymousData;
		});

		protected override string ScreenName => "app_settings";

		/// <summary>
		/// ".." navigates one level back; any exception is written to the console and swallowed, so
		/// the command always completes normally.
		/// </summary>
		private async Task OnGoBackCommand()
        {
            try
            {
                await _navigationService.NavigateAsync("..");
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
            }
		}

		/// <summary>
		/// Divides by the main display's density and truncates, e.g. 1919 px at density 2 gives
		/// 959.5 and returns 959.
		/// </summary>
		public static int PixelsToDp(float pixelValue)
		{
			DisplayInfo screenInfo = DeviceDisplay.MainDisplayInfo;
			return (int)(pixelValue / screenInfo.Density);
		}

		/// <summary>
		/// Each method below sends one fixed analytics event with a single parameter; none of them
		/// changes any settings.
		/// </summary>
		public void TriggerAppSettingsViewEvent()
		{
			Analytics.TrackEvent("page_view", new Dictionary<string, object>
			{
				{ "page_name", "settings_app_settings" }
			}
			);
		}

		public void TriggerMillimeterTappedEvent()
		{
			Analytics.TrackEvent("settings_app_settings_unit_selected", new Dictionary<string, object>
			{
				{ "unit_name", "millimeter" }
			}
			);
		}

		public void TriggerInchesTappedEvent()
		{
			Analytics.TrackEvent("settings_app_settings_unit_selected", new Dictionary<string, object>
			{
				{ "unit_name", "inches" }
			}
			);
		}
	}
}
