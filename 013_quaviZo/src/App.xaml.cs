using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Services;
using MR.Gestures;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Threading.Tasks;


#if IOS
using UIKit;
using quasaBex.App.Shared.Platforms.iOS;
using quaviZo.Platforms.iOS;
#endif
#if MACCATALYST
using quasaBex.App.Shared.Platforms.MacCatalyst;
#endif

namespace quaviZo;

public partial class App : Application
{
    public static int LastToken = 0;


    private readonly IAccessoryDataService _accessoryService;
    private readonly IAccessoryLookupService _accessoryLookupService;

    public App(INavigationInterceptor interceptor,
                    INavigationService navigation,
                    II18n i18,
                    IAccessoryDataService accessoryService,
                    IAccessoryLookupService accessoryLookupService
                )
    {
        InitializeComponent();
        MainPage = new AppShell(interceptor, navigation, i18);

        if (Current != null)
        {
            Current.RequestedThemeChanged += Current_RequestedThemeChanged;
            Current.RequestedThemeChanged += (s, a) => SetSewingAssistantTheme(a.RequestedTheme);

            SetTheme(Current.RequestedTheme);
            SetSewingAssistantTheme(Current.RequestedTheme);
            
            SetSewingAssistantStyles();
        }

        JsonConvert.DefaultSettings = () => new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
    }

    private void SetSewingAssistantStyles()
    {
        Current.Resources.MergedDictionaries.Add(
            new quasaBex.SewingAssistant.Resources.Styles.Styles());
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = base.CreateWindow(activationState);
        try
        {
            if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;

                var height = displayInfo.Height / displayInfo.Density;
                var width = displayInfo.Width / displayInfo.Density;

                var minHeight = (height / 1.15);
                var minWidth = (width / 1.28);


                window.MinimumHeight = minHeight;
                window.MinimumWidth = minWidth;
                window.Height = minHeight;
                window.Width = minWidth;

                var screenWidth = width;
                var screenHeight = height;

                var windowWidth = minWidth;
                var windowHeight = minHeight;

                var left = (screenWidth - windowWidth) / 2;
                var top = (screenHeight - windowHeight) / 2;

                window.X = left;
                window.Y = top;


            }
            window.Created += (s, e) =>
            {
                Task.Run(async () =>
                 {
                     IDatabaseSetup _databaseSetup = MainPage.Handler.MauiContext.Services.GetService<IDatabaseSetup>();
                     await _databaseSetup.SetDataCahceVariable();
                     await _databaseSetup.UpgradeTablesIfNecessary();
                 });
            };
            return window;
        }
        catch (Exception)
        {
            return window;
        }
    }

    protected override void OnResume()
    {
        base.OnResume();
        WeakReferenceMessenger.Default.Send("AppResumed");
    }

    private async Task SynchronizeAppVaultOnResume()
    {
        var synch = MainPage.Handler.MauiContext.Services.GetService<IVaultSynchronizeService>();
        var connectivityService = MainPage.Handler.MauiContext.Services.GetService<IAppConnectivityService>();

        if (synch == null || connectivityService == null)
            return;

        if (connectivityService.IsConnected())
        {
            await synch.SynchronizeOnDemandAsync();
        }
    }

    private void Current_RequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        SetTheme(e.RequestedTheme);
    }

    private void SetTheme(AppTheme mode)
    {
        mode = mode == AppTheme.Unspecified ? AppTheme.Light : mode;
        Resources["BackgroundColor"] = Resources[$"{mode}BackgroundColor"];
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

        quasaBex.App.Shared.Models.AppColors.BumpUpdateCounter();
    }

    private void SetSewingAssistantTheme(AppTheme requestedTheme)
    {

        var mergedDictonaries = Current.Resources.MergedDictionaries;

        if (requestedTheme == AppTheme.Light)
        {
            foreach (var i in mergedDictonaries.ToList())
            {
                if (i is quasaBex.SewingAssistant.Resources.Themes.DarkTheme)
                {
                    mergedDictonaries.Remove(i);
                    mergedDictonaries.Add(
                        new quasaBex.SewingAssistant.Resources.Themes.LightTheme());
                    return;
                }
            }
            mergedDictonaries.Add(
                new quasaBex.SewingAssistant.Resources.Themes.LightTheme());
        }

        if (requestedTheme == AppTheme.Dark)
        {
            foreach (var i in mergedDictonaries.ToList())
            {
                if (i is quasaBex.SewingAssistant.Resources.Themes.LightTheme)
                {
                    mergedDictonaries.Remove(i);
                    mergedDictonaries.Add(
                        new quasaBex.SewingAssistant.Resources.Themes.DarkTheme());
                    return;
                }
            }
            mergedDictonaries.Add(
                new quasaBex.SewingAssistant.Resources.Themes.DarkTheme());
        }
    }
}
