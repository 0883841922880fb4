/*
 * Startup class for a .NET MAUI app. The constructor builds the shell and applies the current
 * light or dark theme in two ways: it copies mode-prefixed colors into the app's generic color
 * keys, and it swaps the sewing assistant's theme dictionary. It subscribes both to later theme
 * changes, sets Newtonsoft.Json defaults, and on Windows exits when the mutex is already held.
 * CreateWindow sizes and centers the desktop window, and once the window exists it resolves the
 * database setup service in the background to prime its cache and upgrade tables. Sleep and resume
 * are broadcast as plain string messages through the weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Services;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.QR.Services;
using quasaBex.SewingAssistant.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace quaviZo;

public partial class App : Application
{
    private readonly IAccessoryDataService? _accessoryService;
    private readonly IAccessoryLookupService? _accessoryLookupService;

	public App(INavigationInterceptor interceptor, INavigationService navigation, II18n i18, IAccessoryDataService accessoryService, IAccessoryLookupService accessoryLookupService)
	{
        InitializeComponent();

        // The shell gets the injected navigation and localization services, and the theme code
        // below reads Application.Current resources.
        MainPage = new AppShell(interceptor, navigation, i18);

        if (Application.Current is not null)
        {
            // Two separate handlers run on every theme change: one refreshes the app's own color
            // keys, the other swaps the sewing assistant dictionary.
            Application.Current.RequestedThemeChanged += Current_RequestedThemeChanged;
            Application.Current.RequestedThemeChanged += (s, a) => SetSewingAssistantTheme(a.RequestedTheme);

            // Theme change events fire only on later changes, so the current theme is applied once
            // here at startup.
            SetTheme(Application.Current.RequestedTheme);
            SetSewingAssistantTheme(Application.Current.RequestedTheme);
            SetSewingAssistantStyles();
        }

        // Setup JsonConvert to camel casing and indented formatting by default
        JsonConvert.DefaultSettings = () => new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        // Limit the app to one instance
        if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI) && !mutex.WaitOne(TimeSpan.Zero, true))
        {
            // Quit alone may not stop the constructor from finishing, so Exit(0) ends the process
            // immediately after a second instance fails to take the mutex.
            Application.Current.Quit();
            Environment.Exit(0);
        }
    }

    private void SetSewingAssistantStyles()
    {        
        Application.Current.Resources.MergedDictionaries.Add(new quasaBex.SewingAssistant.Resources.Styles.Styles());        
    }

    /// <summary>
    /// Replaces the opposite theme dictionary if one is found, otherwise appends the requested one.
    /// AppTheme.Unspecified matches neither branch and leaves the dictionaries as they are.
    /// </summary>
    private void SetSewingAssistantTheme(AppTheme requestedTheme)
    {
        ICollection<ResourceDictionary> dictionary = Application.Current.Resources.MergedDictionaries;

        if (requestedTheme == AppTheme.Light)
        {
            // ToList iterates over a copy, so removing an entry does not change the collection
            // being enumerated.
            foreach (var item in dictionary.ToList())
            {
                if (item is quasaBex.SewingAssistant.Resources.Themes.DarkTheme)
                {
                    dictionary.Remove(item);
                    dictionary.Add(new quasaBex.SewingAssistant.Resources.Themes.LightTheme());
                    // Returning after the swap skips the fallback append below, so only one theme
                    // dictionary is added per call.
                    return;
                }
            }

            dictionary.Add(new quasaBex.SewingAssistant.Resources.Themes.LightTheme());
        }

        if (requestedTheme == AppTheme.Dark)
        {
            foreach (var item in dictionary.ToList())
            {
                if (item is quasaBex.SewingAssistant.Resources.Themes.LightTheme)
                {
                    dictionary.Remove(item);
                    dictionary.Add(new quasaBex.SewingAssistant.Resources.Themes.DarkTheme());
                    return;
                }
            }

            dictionary.Add(new quasaBex.SewingAssistant.Resources.Themes.DarkTheme());
        }
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = base.CreateWindow(activationState);

        try
        {
            // Window sizing applies only to desktop platforms; other platforms keep the default
            // window.
            if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;
                // Pixels are divided by density to get device-independent units. For example, a
                // 1920x1080 display at density 1.5 becomes 1280x720, so the window is 1280/1.28 =
                // 1000 wide and 720/1.15 ≈ 626.1 high.
                double height = displayInfo.Height / displayInfo.Density;
                double width = displayInfo.Width / displayInfo.Density;
                double windowHeight = height / 1.15;
                double windowWidth = width / 1.28;
                // The minimum equals the starting size, so the user cannot shrink the window below
                // it.
                window.MinimumHeight = windowHeight;
                window.MinimumWidth = windowWidth;
                window.Height = windowHeight;
                window.Width = windowWidth;
                // Centering uses half the leftover space: (1280 - 1000) / 2 = 140 for X and (720 -
                // 626.1) / 2 ≈ 47 for Y in the example above.
                double xLocation = (width - windowWidth) / 2;
                double yLocation = (height - windowHeight) / 2;
                window.X = xLocation;
                window.Y = yLocation;
            }

            // Database work waits until the window is created, when the main page's handler and
            // MauiContext are available for service lookup.
            window.Created += (s, e) =>
            {
                // The task is not awaited, so window creation does not wait for database setup.
                // The cache variable is set before any table upgrade runs.
                Task.Run(async () =>
                {
                    var _databaseSetup = Application.Current.MainPage.Handler.MauiContext.Services.GetService<IDatabaseSetup>();
                    await _databaseSetup.SetDataCahceVariable();
                    await _databaseSetup.UpgradeTablesIfNecessary();
                });
            };

            return window;
        }
        catch (Exception)
        {
            // If sizing fails, the window is still returned with its default size and without the
            // database setup hook.
            return window;
        }
    }

    protected override void OnSleep()
    {
        base.OnSleep();

        // Sends a bare string, so any recipient registered for string messages receives it and
        // must check the value.
        WeakReferenceMessenger.Default.Send("AppOnSleep");
    }

    protected override void OnResume()
    {
        base.OnResume();

        WeakReferenceMessenger.Default.Send("AppResumed");
    }

    /// <summary>
    /// Resolves the vault sync and connectivity services from the current page's MauiContext. It
    /// returns without syncing if either service is missing or the device is offline.
    /// </summary>
    private async Task SynchronizeAppVaultOnResume()
    {
        var synchronizedataService = Application.Current.MainPage.Handler.MauiContext.Services.GetService<IVaultSynchronizeService>();
        var connectivityService = Application.Current.MainPage.Handler.MauiContext.Services.GetService<IAppConnectivityService>();

        // no point litigating further if these services don't exist
        if (synchronizedataService == null || connectivityService == null)
        {
            return;
        }

        if (connectivityService.IsConnected())
        {
            await synchronizedataService.SynchronizeOnDemandAsync();
        }
    }

    private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        // This will be called when the device theme is changed
        SetTheme(e.RequestedTheme);
    }

    private void SetTheme(AppTheme mode)
    {
        // An unspecified theme falls back to the light palette, so the prefixed lookups below
        // always use "Light" or "Dark".
        mode = mode == AppTheme.Unspecified ? AppTheme.Light : mode;

        // These are merged resources that should get updated when runtime viewmodels needs to update

        Resources["BackgroundColor"] = Resources[$"{mode}BackgroundColor"];
        // Each generic key receives the value stored under its mode-prefixed twin. For example,
        // with Dark, "PageBackgroundColor" takes "DarkPageBackgroundColor". Every prefixed key
        // must exist in Resources for each mode.
        Resources["PageBackgroundColor"] = Resources[$"{mode}PageBackgroundColor"];
        Resources["PrimaryColor"] = Resources[$"{mode}PrimaryColor"];
        Resources["OnPrimaryTextColor"] = Resources[$"{mode}OnPrimaryTextColor"];
        Resources["PrimaryTextColor"] = Resources[$"{mode}PrimaryTextColor"];
        Resources["SecondaryTextColor"] = Resources[$"{mode}SecondaryTextColor"];
        Resources["ButtonHighlightColor"] = Resources[$"{mode}ButtonHighlightColor"];
        Resources["PlaceholderColor"] = Resources[$"{mode}PlaceholderColor"];
        Resources["DividerColor"] = Resources[$"{mode}DividerColor"];
        Resources["FilmstripDragColor"] = Resources[$"{mode}FilmstripDragColor"];
        Resources["AccentColor"] = Resources[$"{mode}AccentColor"];
        Resources["AccentColorLight"] = Resources[$"{mode}AccentColorLight"];
        Resources["AccentTextColor"] = Resources[$"{mode}AccentTextColor"];
        Resources["ErrorColor"] = Resources[$"{mode}ErrorColor"];
        Resources["ErrorTextColor"] = Resources[$"{mode}ErrorTextColor"];
        Resources["SuccessColor"] = Resources[$"{mode}SuccessColor"];
        Resources["SuccessTextColor"] = Resources[$"{mode}SuccessTextColor"];
        Resources["CloudColor"] = Resources[$"{mode}CloudColor"];
        Resources["GradientColorDark"] = Resources[$"{mode}GradientColorDark"];
        Resources["GradientColorLight"] = Resources[$"{mode}GradientColorLight"];
        Resources["EmbroideryPanelColor"] = Resources[$"{mode}EmbroideryPanelColor"];
        Resources["EmbroideryBorderColor"] = Resources[$"{mode}EmbroideryBorderColor"];
        Resources["EmbroideryFilmstripDividerColor"] = Resources[$"{mode}EmbroideryFilmstripDividerColor"];
        Resources["EmbroideryHighlightColor"] = Resources[$"{mode}EmbroideryHighlightColor"];
        Resources["EmbroideryHighlightTextColor"] = Resources[$"{mode}EmbroideryHighlightTextColor"];
        Resources["EmbroideryMenuButtonColor"] = Resources[$"{mode}EmbroideryMenuButtonColor"];
        Resources["EmbroideryMenuButtonIconColor"] = Resources[$"{mode}EmbroideryMenuButtonIconColor"];
        Resources["EmbroideryMenuButtonActiveIconColor"] = Resources[$"{mode}EmbroideryMenuButtonActiveIconColor"];
        Resources["PanelBackground"] = Resources[$"{mode}PanelBackground"];
        Resources["PanelButtonBackground"] = Resources[$"{mode}PanelButtonBackground"];
        Resources["PanelButtonBorder"] = Resources[$"{mode}PanelButtonBorder"];
        Resources["PanelButtonPressedBackground"] = Resources[$"{mode}PanelButtonPressedBackground"];
        Resources["PanelButtonPressedText"] = Resources[$"{mode}PanelButtonPressedText"];
        Resources["PanelButtonInactiveBackground"] = Resources[$"{mode}PanelButtonInactiveBackground"];
        Resources["PanelButtonInactiveBorder"] = Resources[$"{mode}PanelButtonInactiveBorder"];
        Resources["PanelButtonInactiveText"] = Resources[$"{mode}PanelButtonInactiveText"];
        Resources["PanelButtonPressedInactiveBackground"] = Resources[$"{mode}PanelButtonPressedInactiveBackground"];
        Resources["PanelTextboxBackground"] = Resources[$"{mode}PanelTextboxBackground"];
        Resources["PanelTextboxBorder"] = Resources[$"{mode}PanelTextboxBorder"];
        Resources["CellBackground"] = Resources[$"{mode}CellBackground"];
        Resources["SelectedCellBackground"] = Resources[$"{mode}SelectedCellBackground"];
        Resources["SelectedCellBorder"] = Resources[$"{mode}SelectedCellBorder"];
        Resources["CellBorder"] = Resources[$"{mode}CellBorder"];
        Resources["SelectedCellText"] = Resources[$"{mode}SelectedCellText"];
        Resources["CellText"] = Resources[$"{mode}CellText"];
        Resources["HoverTileColor"] = Resources[$"{mode}HoverTileColor"];
        Resources["WizardBackground"] = Resources[$"{mode}WizardBackground"];
        Resources["DividerBackgroundColor"] = Resources[$"{mode}DividerBackgroundColor"];
        Resources["WizardIconsAndTextColor"] = Resources[$"{mode}WizardIconsAndTextColor"];
        Resources["OutlineButtonHoverBackground"] = Resources[$"{mode}OutlineButtonHoverBackground"];

        // Called once, after every generic key has been reassigned for the new mode.
        AppColors.BumpUpdateCounter();
    }
}
