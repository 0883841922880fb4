using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.MediaElement;
using CommunityToolkit.Maui.Storage;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Handlers;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.CaptureMat;
using Cyvarix.Crafting.Views.Controls.Crafting;
using Cyvarix.Crafting.Views.Controls.VaultLibrary;
using Cyvarix.Crafting.Views.Controls.Vault_Library;
using Cyvarix.Crafting.Views.InsertImageWizard;
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Views.NewConnection;
using Cyvarix.Crafting.Views.PrepareProject;
using Cyvarix.Crafting.Views.SendToCutter;
using FFImageLoading.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.LifecycleEvents;
#if WINDOWS
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Media;
using quaviZo.Platforms.Windows;
using WinRT.Interop;
#endif
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Repository;
using quasaBex.SewingAssistant.Services;
using Mopups.Services;
using quaviZo.Views;
using NetworkConnection;
using Plugin.Maui.AppRating;
using Zeroconf;
using MR.Gestures;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.Views;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.Services;
using Mopups.Interfaces;
using quasaBex.App.Shared;
using ApiConfig = Cyvarix.Crafting.Services.ApiConfig;
using System.Threading.Tasks;
using quasaBex.Quilting.Views.Controls;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.ViewModels.Print;

namespace quaviZo;

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.UseMauiCommunityToolkit()
			.UseMauiCommunityToolkitMarkup()
			.UseMauiCommunityToolkitMediaElement()
			.ConfigureMauiHandlers(handlers =>
			{
				// Maps the crafting BorderlessEntry to its own handler rather than the default
				// EntryHandler.
				handlers.AddHandler(typeof(Cyvarix.Crafting.CustomControls.BorderlessEntry), typeof(BorderlessEntryHandler));
#if WINDOWS
				// The Windows ToggleSwitch shows On/Off text labels by default. Clearing both
				// content values hides them for every Switch.
				SwitchHandler.Mapper.AppendToMapping("NoLabel", (handler, View) =>
				{
					handler.PlatformView.OnContent = null;
					handler.PlatformView.OffContent = null;
				});

				// Removes the switch's minimum width so it looks more like a button than a switch
				SwitchHandler.Mapper.AppendToMapping("Custom", (h, _) =>
				{
					// Remove the "On" and "Off" text that appears on the switch
					h.PlatformView.OffContent = string.Empty;
					h.PlatformView.OnContent = string.Empty;

					// Removes the ToggleSwitch's default minimum width so the switch takes only
					// the width of its toggle.
					h.PlatformView.MinWidth = 0;
				});
#endif
			})
			.ConfigureFonts(fonts =>
			{
				// The second argument is the alias that XAML FontFamily uses. Renaming an alias
				// breaks every style that refers to it.
				fonts.AddFont("common_platform_app.ttf", "FontIcons");
				fonts.AddFont("fa-solid-900.ttf", "FontAwesome");
				fonts.AddFont("MaterialIcons-Regular.ttf", "MaterialIcons");
				fonts.AddFont("PoppinsLatinRegular.ttf", "PoppinsRegular");
				fonts.AddFont("PoppinsLatinSemibold.ttf", "PoppinsSemiBold");
				
				// The same files are registered again under the PoppinsLatin* aliases, so styles
				// can use either name.
				fonts.AddFont("PoppinsLatinRegular.ttf",  "PoppinsLatinRegular");
				fonts.AddFont("PoppinsLatinSemibold.ttf", "PoppinsLatinSemiBold");
				fonts.AddFont("PoppinsLatinBold.ttf",     "PoppinsLatinBold");
				fonts.AddFont("PoppinsLatinMedium.ttf",   "PoppinsLatinMedium");
				fonts.AddFont("PoppinsLatinItalic.ttf",   "PoppinsLatinItalic");
				
				// A separate file from PoppinsLatinSemibold.ttf, exposed under its own alias.
				fonts.AddFont("PoppinsSemiBold.ttf", "SemiBoldPoppins");
			});

		// Every Entry-based control goes through this one mapping. The later checks match
		// subclasses too, so a BorderlessEntry first gets the grey border and then has it
		// overwritten. Keep the subclass blocks after the general one.
#if WINDOWS
		EntryHandler.Mapper.AppendToMapping("CustomEntry", (handler, view) =>
		{
			// A grey 1.3 px border with 8 px rounded corners for plain entries.
			if (view is Microsoft.Maui.Controls.Entry)
			{
				handler.PlatformView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.LightGray);
				handler.PlatformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(1.3);
				handler.PlatformView.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(8);
			}

			if (view is quasaBex.Quilting.Views.Controls.BorderlessEntry)
			{
				handler.PlatformView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
				handler.PlatformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
				handler.PlatformView.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(0);
				handler.PlatformView.Padding = new Microsoft.UI.Xaml.Thickness(10, 0, 10, 2);
				// Overrides the focused-border theme resource for this control only. Without it,
				// WinUI would still draw its accent border on focus even though the normal border
				// is transparent.
				handler.PlatformView.Resources["TextControlBorderBrushFocused"] = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
			}

			if (view is quasaBex.SewingAssistant.Views.Controls.BorderlessEntry)
			{
				handler.PlatformView.BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
				handler.PlatformView.BorderThickness = new Microsoft.UI.Xaml.Thickness(0);
				handler.PlatformView.CornerRadius = new Microsoft.UI.Xaml.CornerRadius(0);
				handler.PlatformView.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
				// Clears both focus visual brushes so no focus rectangle appears around this
				// borderless entry.
				handler.PlatformView.FocusVisualSecondaryBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
				handler.PlatformView.FocusVisualPrimaryBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent);
				handler.PlatformView.Padding = new Microsoft.UI.Xaml.Thickness(10, 0, 10, 2);
				// The -2 bottom margin offsets the 2 px bottom padding above, so the text baseline
				// lines up with neighbouring controls.
				handler.PlatformView.Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, -2);
			}
		});
#endif

		EditorHandler.Mapper.AppendToMapping("CustomEditor", (h, v) =>
		{
		});

#if WINDOWS
		builder.RegisterFirebaseServices();
#endif

		// The language is set before services and pages are registered and before Build, so
		// anything created from here on sees the chosen culture.
		SetupLanguage();
		SetupServices(builder);
		Platforms.PluginConsumer.SetupServices(builder);
		SetupPages(builder);
		Platforms.PluginConsumer.SetupPages(builder);

		return builder.Build();
	}

	private static void SetupLanguage()
	{
		// On first launch the preference is missing, so it is seeded with "SL". Later launches
		// keep whatever language the user picked.
		if (!Preferences.ContainsKey("languagePreference"))
		{
			Preferences.Set("languagePreference", "SL");
		}

		// "SL" is stored as the default and means "follow the system". In that case, the OS UI
		// language's two-letter code is used instead. For example, a German Windows install gives
		// "de".
		var p = Preferences.Get("languagePreference", "SL");
		if (p == "SL")
		{
			p = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
		}

		// Any other stored value is passed straight to CultureInfo. A name .NET does not recognise
		// throws CultureNotFoundException during startup.
		var culture = new System.Globalization.CultureInfo(p);

		// Sets the culture on the current thread and as the default for new threads. Without the
		// Default* properties, threads and thread-pool work started later would fall back to the
		// OS culture.
		System.Globalization.CultureInfo.CurrentCulture = culture;
		System.Threading.Thread.CurrentThread.CurrentCulture = culture;
		System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
		System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
		System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
	}

	private static void SetupServices(MauiAppBuilder builder)
	{
		builder.Services.AddSingleton<NavigationService>();
		// Both interfaces forward to the single concrete NavigationService. Navigation and
		// interception therefore share one instance and its state. Registering either interface
		// with its own implementation type would create a second, separate instance.
		builder.Services.AddSingleton<quasaBex.App.Shared.Services.INavigationService>(c => c.GetRequiredService<NavigationService>());
		// Resolved from the same NavigationService singleton as the line above.
		builder.Services.AddSingleton<INavigationInterceptor>(c => c.GetRequiredService<NavigationService>());

		// Platform default instances are registered directly, so consumers share the same object
		// as the static Preferences and SecureStorage APIs.
		builder.Services.AddSingleton(Preferences.Default);
		builder.Services.AddSingleton(SecureStorage.Default);
		builder.Services.AddSingleton<quasaBex.App.Shared.Services.IEncryptionService, AesEncryptionService>();
		builder.Services.AddSingleton<DataStorageService>();
		builder.Services.AddSingleton<IApi, API>();
		builder.Services.AddSingleton<IOfflineService, OfflineService>();
		builder.Services.AddSingleton<ApiConfig>();
		builder.Services.AddSingleton<II18n, I18n>();
		builder.Services.AddSingleton<IAuth, Auth>();
		builder.Services.AddSingleton<ISubscriptionService, SubscriptionService>();
		builder.Services.AddSingleton<IRecentFilesService, RecentFilesService>();
		builder.Services.AddSingleton<IRemoteConfig, RemoteConfigStatic>();

		builder.Services.AddSingleton<ILibraryAPI, LibraryAPI>();
		builder.Services.AddSingleton<ILibraryFontsService, LibraryFontsService>();
		builder.Services.AddSingleton<ILibraryFileService, LibraryFileService>();
		builder.Services.AddSingleton<IFilesCommonActionsService, FilesCommonActionsService>();
		builder.Services.AddSingleton<IVaultFileService, VaultFileService>();
		builder.Services.AddSingleton<IVaultSynchronizeService, VaultSynchronizeService>();
		builder.Services.AddSingleton<IAppConnectivityService, AppConnectivityService>();
		builder.Services.AddSingleton<ICraftingMachinesService, CraftingMachinesService>();

		builder.Services.AddSingleton<IAnalytics, Analytics>();
		builder.Services.AddSingleton<IJsonService, JsonService>();

		builder.Services.AddSingleton<IAppInfoService, AppInfoService>();
		builder.Services.AddSingleton<IAppFileService, AppFileService>();
		builder.Services.AddSingleton<IPageDialogService, PageDialogService>();
		builder.Services.AddSingleton<ICraftingFontProvider, CraftingFontProvider>();
		builder.Services.AddSingleton<ICraftingFontDownloaderService, CraftingFontDownloaderService>();
		builder.Services.AddSingleton<ICraftingMaterialsService, CraftingMaterialsService>();
		builder.Services.AddSingleton<ICraftingSamplesOrShapesService, CraftingSamplesOrShapesService>();

		builder.Services.AddSingleton<ILibSodium, LibSodiumService>();
		builder.Services.AddSingleton<IMsnCryptKeys, QuasaBexCryptKeyService>();

		builder.Services.AddSingleton<LibraryApiSetup>();
		builder.Services.AddSingleton<ILibraryAPI, LibraryAPI>();

		builder.Services.AddSingleton<VaultApiSetup>();
		builder.Services.AddSingleton<IVault2API, Vault2API>();

		builder.Services.AddSingleton<ICraftingDesignPlacementAPI, CraftingDesignPlacementAPI>();

		builder.Services.AddSingleton<IBrowser>(x => Browser.Default);
		builder.Services.AddSingleton<IDeviceIdentifier, DeviceIdentifier>();
		
		builder.Services.AddSingleton<IReviewService, ReviewService>();
		builder.Services.AddSingleton<IAppRating>(AppRating.Default);
		
		builder.Services.AddSingleton<IXamarinFormsDevice, XamarinFormsDevice>();
		// Add Services
		builder.Services.AddSingleton<ICraftingLastUsedColors, CraftingLastUsedColors>();
		builder.Services.AddSingleton<IZeroconf, ZeroCon>();
		builder.Services.AddSingleton<IWifiConnector, WifiConnector>();
		builder.Services.AddSingleton<ISettingsService, SettingsService>();

		builder.Services.AddSingleton<IAppColorsWrapperService, AppColorsWrapperService>();

		builder.Services.AddSingleton<ICraftingWalkThroughService, CraftingWalkThroughService>();
		builder.Services.AddSingleton<IDatabaseSetup, DatabaseSetup>();

		builder.Services.AddSingleton<IMomentoUsbFactory, MomentoUsbFactory>();
		builder.Services.AddSingleton<quasaBex.ProjectReader.Interfaces.IGetQuasaBexToken, Services.GetQuasaBexToken>();

		// This goes into the MAUI DependencyService, not the DI container. It can only be resolved
		// with DependencyService.Get, not by constructor injection.
#if WINDOWS
		DependencyService.Register<IAppRestartService, AppRestartService>();
#endif

		builder.Services.AddSingleton<ICanvasTransformService, CanvasTransformService>();
		builder.Services.AddSingleton<Cyvarix.Crafting.Services.IPrintService, Cyvarix.Crafting.Services.PrintService>();
		builder.Services.AddSingleton<IProductUpsellJSONService, ProductUpsellJSONService>();
		// Repositories
		builder.Services.AddTransient<IDatabaseConnection, DatabaseConnection>();
		builder.Services.AddSingleton<IMachineRepository, MachineRepository>();

		// The receiver gets its own new ApiConfig built from IPreferences, not the ApiConfig
		// singleton registered above. Any state set on the singleton is not seen here.
		builder.Services.AddSingleton<IQuasaBexMessageReceiver>(sp =>
			new QuasaBexMessageReceiver(sp.GetRequiredService<ISecureStorage>(), sp.GetRequiredService<IApi>(),
				new ApiConfig(sp.GetRequiredService<IPreferences>()), sp.GetRequiredService<DataStorageService>()));

		builder.Services.AddSingleton<IFileService, FileService>();
		builder.Services.AddSingleton<IQpfParserService, QpfParserService>();
		builder.Services.AddSingleton<IMenuLayoutService, MenuLayoutService>();
		builder.Services.AddSingleton<IPlatformInfoService, PlatformInfoService>();
		builder.Services.AddSingleton<IStorageService, StorageService>();
		builder.Services.AddSingleton<IQuiltLayoutService, QuiltLayoutService>();

		builder.Services.AddSingleton(FileSaver.Default);
		builder.Services.AddSingleton(FilePicker.Default);
		builder.Services.AddSingleton<IFileSystem>(FileSystem.Current);
		// Popup navigation goes through the library's global instance, so pages opened through DI
		// and through MopupService.Instance share one popup stack.
		builder.Services.AddSingleton<IPopupNavigation>(MopupService.Instance);
		builder.Services.AddSingleton<IRecentsService, RecentsService>();
		builder.Services.AddSingleton<IFabricStashService, FabricStashService>();
		builder.Services.AddSingleton<IQuiltBlockDesignService, QuiltBlockDesignService>();
		builder.Services.AddSingleton<quasaBex.App.Shared.Services.IImageService, quasaBex.App.Shared.Services.ImageService>();
		builder.Services.AddSingleton<IStitchingInstructionsService, StitchingInstructionsService>();
		builder.Services.AddSingleton<IHelpPopupService, HelpPopupService>();
		builder.Services.AddSingleton<IScreenCaptureService, ScreenCaptureService>();
		builder.Services.AddSingleton<VaultApiConfig>();
		builder.Services.AddSingleton<IVaultAPIService, VaultAPIService>();
		builder.Services.AddSingleton<IVaultDataService, VaultDataService>();
		builder.Services.AddSingleton(Connectivity.Current);
		builder.Services.AddSingleton<IQpfDataSyncService, QpfDataSyncService>();
		builder.Services.AddSingleton<IQuickHelpContentService, QuickHelpContentService>();

		//MSN2
		builder.Services.AddSingleton<IWindowsToolbarTitleService, TitleService>();
		// Shared-library counterparts of the crafting encryption, storage and print services. They
		// are registered under different interface types, so both sets coexist.
		builder.Services.AddSingleton<quasaBex.App.Shared.Services.IEncryptionService, quasaBex.App.Shared.Services.AesEncryptionService>();
		builder.Services.AddSingleton<IDataStorageService, quasaBex.App.Shared.Services.DataStorageService>();
		builder.Services.AddSingleton<quasaBex.App.Shared.Services.IPrintService, quasaBex.App.Shared.Services.PrintService>();
		builder.Services.AddSingleton<IWhatsNewService, WhatsNewService>();
	}

	private static void SetupPages(MauiAppBuilder builder)
	{
		// Add Pages
		// Springboard, Crafting Views

		builder.Services.AddSingleton<quaviZo.Views.DummyRootPage>();

		//Load,Welcome View
		builder.Services.AddTransient<LoadingPage>();
		builder.Services.AddTransient<LoadingPageViewModel>();
		// The route name is the type name, so navigating with nameof(LoadingPage) resolves the
		// page from DI along with its injected view model. The same pattern applies to each route
		// below.
		Routing.RegisterRoute(nameof(LoadingPage), typeof(LoadingPage));

		builder.Services.AddTransient<WelcomePage>();
		builder.Services.AddTransient<WelcomePageViewModel>();
		Routing.RegisterRoute(nameof(WelcomePage), typeof(WelcomePage));


		//Home,Settings View
		builder.Services.AddTransient<SewnetHomePage>();
		builder.Services.AddTransient<SewnetHomePageViewModel>();
		Routing.RegisterRoute(nameof(SewnetHomePage), typeof(SewnetHomePage));

		builder.Services.AddTransient<SettingsPage>();
		builder.Services.AddTransient<SettingsPageViewModel>();
		Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));

		builder.Services.AddTransient<UserSettingsPage>();
		builder.Services.AddTransient<UserSettingsPageViewModel>();
		Routing.RegisterRoute(nameof(UserSettingsPage), typeof(UserSettingsPage));

		builder.Services.AddTransient<AppSettingsPage>();
		builder.Services.AddTransient<AppSettingsPageViewModel>();
		Routing.RegisterRoute(nameof(AppSettingsPage), typeof(AppSettingsPage));

		builder.Services.AddTransient<LanguagePreferencePage>();
		builder.Services.AddTransient<LanguagePreferenceViewModel>();
		Routing.RegisterRoute(nameof(LanguagePreferencePage), typeof(LanguagePreferencePage));

		builder.Services.AddTransient<AppIntroPage>();
		builder.Services.AddTransient<AppIntroPageViewModel>();
		Routing.RegisterRoute(nameof(AppIntroPage), typeof(AppIntroPage));

		builder.Services.AddTransient<AboutPage>();
		builder.Services.AddTransient<AboutPageViewModel>();
		Routing.RegisterRoute(nameof(AboutPage), typeof(AboutPage));

		builder.Services.AddTransient<LicensePage>();
		builder.Services.AddTransient<LicensePageViewModel>();
		Routing.RegisterRoute(nameof(LicensePage), typeof(LicensePage));

		//Accounts ,login
		builder.Services.AddTransient<LoginPage>();
		builder.Services.AddTransient<LoginPageViewModel>();
		Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));

		builder.Services.AddTransient<RegisterAccountPage>();
		builder.Services.AddTransient<RegisterAccountPageViewModel>();
		Routing.RegisterRoute(nameof(RegisterAccountPage), typeof(RegisterAccountPage));
		builder.Services.AddTransient<SubscriptionPage>();
		builder.Services.AddTransient<SubscriptionPageViewModel>();
		Routing.RegisterRoute(nameof(SubscriptionPage), typeof(SubscriptionPage));
		// No app store here: the billing stand-in answers unpaid.
		builder.Services.AddSingleton<IInAppPurchaseService, InAppPurchaseServiceUnpaid>();

		//Crafting Pages
		builder.Services.AddTransient<CraftingMachineHomePage>();
		builder.Services.AddTransient<CraftingMachineHomePageViewModel>();
		Routing.RegisterRoute(nameof(CraftingMachineHomePage), typeof(CraftingMachineHomePage));

		builder.Services.AddTransient<CraftingMachineCanvasPage>();
		builder.Services.AddTransient<CraftingMachineCanvasPageViewModel>();
		Routing.RegisterRoute(nameof(CraftingMachineCanvasPage), typeof(CraftingMachineCanvasPage));

		// Crafting - Library page
		builder.Services.AddTransient<CraftingMachineLibraryPage>();
		builder.Services.AddTransient<CraftingMachineLibraryPageViewModel>();
		Routing.RegisterRoute(nameof(CraftingMachineLibraryPage), typeof(CraftingMachineLibraryPage));

		builder.Services.AddTransient<CraftingMachineLibraryLeftPanel>();
		// This panel is registered and routed without a view model of its own.
		Routing.RegisterRoute(nameof(CraftingMachineLibraryLeftPanel), typeof(CraftingMachineLibraryLeftPanel));


		// Common Action Upload Image
		builder.Services.AddTransient<InsertImageWizardPage>();
		builder.Services.AddTransient<InsertImagePageViewModel>();
		Routing.RegisterRoute(nameof(InsertImageWizardPage), typeof(InsertImageWizardPage));

		builder.Services.AddTransient<InsertPDFWizard>();
		builder.Services.AddTransient<InsertImagePageViewModel>();
		Routing.RegisterRoute(nameof(InsertPDFWizard), typeof(InsertPDFWizard));

		builder.Services.AddTransient<RecentFilesView>();
		//- common viewModel as its a singleton
		builder.Services.AddSingleton<RecentFilesViewModel>();
		Routing.RegisterRoute(nameof(RecentFilesView), typeof(RecentFilesView));

		builder.Services.AddTransient<CraftingEmptyCanvas>();
		builder.Services.AddTransient<CraftingEmptyCanvasViewModel>();
		Routing.RegisterRoute(nameof(CraftingEmptyCanvas), typeof(CraftingEmptyCanvas));

		builder.Services.AddTransient<SendDesignPopupPage>();
		builder.Services.AddTransient<SendDesignPopupPageViewModel>();
		Routing.RegisterRoute(nameof(SendDesignPopupPage), typeof(SendDesignPopupPage));

		builder.Services.AddTransient<SaveDesignPopupPage>();
		builder.Services.AddTransient<SaveDesignPopupPageViewModel>();
		Routing.RegisterRoute(nameof(SaveDesignPopupPage), typeof(SaveDesignPopupPage));

		// Registers the popup view together with its view model for the toolkit popup service, not
		// as a Shell route.
		builder.Services.AddTransientPopup<Cyvarix.Crafting.Views.SharedPrompts.CommonDialogView, Cyvarix.Crafting.ViewModels.SharedPrompts.CommonDialogViewModel>();

		builder.Services.AddTransient<DesignsAndShapesPopUp>();
		builder.Services.AddTransient<DesignsAndShapesPopUpViewModel>();
		Routing.RegisterRoute(nameof(DesignsAndShapesPopUp), typeof(DesignsAndShapesPopUp));

		// Help button
		builder.Services.AddTransient<HelpButtonDialog>();
		builder.Services.AddTransient<HelpButtonDialogViewModel>();
		Routing.RegisterRoute(nameof(HelpButtonDialog), typeof(HelpButtonDialog));

		builder.Services.AddTransient<CraftingAddBorderViewModel>();
		builder.Services.AddTransient<CustomSettingsViewModel>();
		builder.Services.AddTransient<CraftingFirmwareUpdatePopupViewModel>();

		// Crafting - Vault page
		builder.Services.AddTransient<CraftingMachineVaultPage>();
		builder.Services.AddTransient<CraftingMachineVaultPageViewModel>();
		Routing.RegisterRoute(nameof(CraftingMachineVaultPage), typeof(CraftingMachineVaultPage));

		builder.Services.AddTransient<CraftingMachineVaultLeftPanel>();
		Routing.RegisterRoute(nameof(CraftingMachineVaultLeftPanel), typeof(CraftingMachineVaultLeftPanel));

		builder.Services.AddTransient<UpgradePopupPage>();
		builder.Services.AddTransient<UpgradePopupPageViewModel>();
		Routing.RegisterRoute(nameof(UpgradePopupPage), typeof(UpgradePopupPage));

		builder.Services.AddTransient<CantFindMachinePopupPage>();
		builder.Services.AddTransient<CantFindMachinePopupPageViewModel>();
		Routing.RegisterRoute(nameof(CantFindMachinePopupPage), typeof(CantFindMachinePopupPage));

		// Also a toolkit popup pairing, so it is shown through the popup service rather than
		// navigated to by route.
		builder.Services.AddTransientPopup<Cyvarix.Crafting.Views.Modals.CraftingFontDialog, Cyvarix.Crafting.ViewModels.Modals.CraftingFontDialogViewModel>();

		builder.Services.AddTransient<NewConnection>();
		builder.Services.AddTransient<NewConnectionViewModel>();
		Routing.RegisterRoute(nameof(NewConnection), typeof(NewConnection));

		builder.Services.AddTransient<ManageMachines>();
		builder.Services.AddTransient<ManageMachinesViewModel>();
		Routing.RegisterRoute(nameof(ManageMachines), typeof(ManageMachines));

		builder.Services.AddTransient<RenameMachineView>();
		builder.Services.AddTransient<ManageMachinesViewModel>();
		Routing.RegisterRoute(nameof(RenameMachineView), typeof(RenameMachineView));

		builder.Services.AddTransient<DeleteMachineConfirmationView>();
		Routing.RegisterRoute(nameof(DeleteMachineConfirmationView), typeof(DeleteMachineConfirmationView));

		builder.Services.AddTransient<PrepareProjectPopup>();
		builder.Services.AddTransient<PrepareProjectViewModel>();
		Routing.RegisterRoute(nameof(PrepareProjectPopup), typeof(PrepareProjectPopup));

		builder.Services.AddTransient<CraftingProject>();
		builder.Services.AddTransient<CraftingProjectViewModel>();
		Routing.RegisterRoute(nameof(CraftingProject), typeof(CraftingProject));

		builder.Services.AddTransient<CraftingProjectForQuilt>();
		builder.Services.AddTransient<CraftingProjectForQuiltViewModel>();
		Routing.RegisterRoute(nameof(CraftingProjectForQuilt), typeof(CraftingProjectForQuilt));

		builder.Services.AddTransient<PrepareProjectMatPopUp>();
		builder.Services.AddTransient<PrepareProjectViewModel>();
		Routing.RegisterRoute(nameof(PrepareProjectMatPopUp), typeof(PrepareProjectMatPopUp));

		builder.Services.AddTransient<PrepareProjectMaterialOption>();
		Routing.RegisterRoute(nameof(PrepareProjectMaterialOption), typeof(PrepareProjectMaterialOption));

		builder.Services.AddTransient<PrepareProjectMaterialSizePopUp>();
		Routing.RegisterRoute(nameof(PrepareProjectMaterialSizePopUp), typeof(PrepareProjectMaterialSizePopUp));

		builder.Services.AddTransient<TestCutPopUp>();
		Routing.RegisterRoute(nameof(TestCutPopUp), typeof(TestCutPopUp));

		builder.Services.AddTransient<SendToCutterPopupPage>();
		builder.Services.AddTransient<SendToCutterPopupPageViewModel>();
		Routing.RegisterRoute(nameof(SendToCutterPopupPage), typeof(SendToCutterPopupPage));

		builder.Services.AddTransient<CommonShapes>();
		builder.Services.AddTransient<CommonShapesViewModel>();
		Routing.RegisterRoute(nameof(CommonShapes), typeof(CommonShapes));

		// The close handler resolves this by interface. It must stay a singleton so the page that
		// sets HasUnsavedChanges and the close handler see the same instance.
		builder.Services.AddSingleton<IQuitConfirmationService, QuitConfirmationService>();
		
		//Quilting pages
		builder.Services.AddTransient<QuiltingHomePage>();
		builder.Services.AddTransient<QuiltingHomePageViewModel>();
		Routing.RegisterRoute(nameof(QuiltingHomePage), typeof(QuiltingHomePage));

		builder.Services.AddTransient<QuiltingCanvasPage>();
		builder.Services.AddTransient<CanvasPageViewModel>();
		builder.Services.AddTransient<QuiltTemplatesPopupViewModel>();
        builder.Services.AddTransient<QuiltblockDesignViewModel>();
        builder.Services.AddTransient<FabricStashViewModel>();
		builder.Services.AddTransient<CanvasSaveChangesPopupViewModel>();
		Routing.RegisterRoute(nameof(QuiltingCanvasPage), typeof(QuiltingCanvasPage));

		builder.Services.AddTransient<QuiltingProjectOverview>();
		builder.Services.AddTransient<QuiltingProjectOverviewViewModel>();
	    builder.Services.AddTransient<PrintInstructionsViewModel>();
		Routing.RegisterRoute(nameof(QuiltingProjectOverview), typeof(QuiltingProjectOverview));

		builder.Services.AddTransient<SendToCraftingOverview>();
		builder.Services.AddTransient<SendToCraftingOverviewViewModel>();
		Routing.RegisterRoute(nameof(SendToCraftingOverview), typeof(SendToCraftingOverview));

		builder.Services.AddTransient<SendToCraftingAnimationPage>();
		builder.Services.AddTransient<SendToCraftingAnimationPageViewModel>();
		Routing.RegisterRoute(nameof(SendToCraftingAnimationPage), typeof(SendToCraftingAnimationPage));

		builder.Services.AddTransient<SendToCraftingPreview>();
		builder.Services.AddTransient<SendToCraftingPreviewViewModel>();
		Routing.RegisterRoute(nameof(SendToCraftingPreview), typeof(SendToCraftingPreview));

		builder.Services.AddTransient<VaultScreenPage>();
		builder.Services.AddTransient<VaultScreenPageViewModel>();
		Routing.RegisterRoute(nameof(VaultScreenPage), typeof(VaultScreenPage));

		// The fabric stash (Cyvarix.FabricStash).
		builder.Services.AddTransient<Cyvarix.FabricStash.ViewModels.FabricViewModel>();
		builder.Services.AddTransient<Cyvarix.FabricStash.ViewModels.StashHomeContentViewModel>();
		builder.Services.AddTransient<Cyvarix.FabricStash.Views.StashPage>();
		builder.Services.AddTransient<Cyvarix.FabricStash.Views.FabricListPage>();
		Routing.RegisterRoute(nameof(Cyvarix.FabricStash.Views.FabricListPage), typeof(Cyvarix.FabricStash.Views.FabricListPage));
		builder.Services.AddTransient<Cyvarix.FabricStash.Views.FabricImageOptionsPage>();
		builder.Services.AddTransient<Cyvarix.FabricStash.ViewModels.FabricImageOptions.FabricImageOptionsViewModel>();
		Routing.RegisterRoute(nameof(Cyvarix.FabricStash.Views.FabricImageOptionsPage), typeof(Cyvarix.FabricStash.Views.FabricImageOptionsPage));
		builder.Services.AddTransient<Cyvarix.FabricStash.Views.FabricStashImageEditPage>();
		builder.Services.AddTransient<Cyvarix.FabricStash.ViewModels.FabricStashImageEditPageViewModel>();
		Routing.RegisterRoute(nameof(Cyvarix.FabricStash.Views.FabricStashImageEditPage), typeof(Cyvarix.FabricStash.Views.FabricStashImageEditPage));
		Routing.RegisterRoute(nameof(Cyvarix.FabricStash.Views.EditFabricStashPage), typeof(Cyvarix.FabricStash.Views.EditFabricStashPage));

        builder.Services.AddTransient<MeasurementPopupViewmodel>();

        builder.Services.AddSingleton<IAccessoryDataService, AccessoryDataService>();

        builder.Services.AddTransient<PrepareCapturePopup>();
        builder.Services.AddTransient<PrepareCaptureViewModel>();
        Routing.RegisterRoute(nameof(PrepareCapturePopup), typeof(PrepareCapturePopup));

        builder.Services.AddTransient<CaptureMatDeviceSelectionPopup>();
        builder.Services.AddTransient<CaptureMatDeviceSelectionViewModel>();
        Routing.RegisterRoute(nameof(CaptureMatDeviceSelectionPopup), typeof(CaptureMatDeviceSelectionPopup));
        builder.Services.AddTransient<CaptureMatPage>();
        builder.Services.AddTransient<CaptureMatViewModel>();
        Routing.RegisterRoute(nameof(CaptureMatPage), typeof(CaptureMatPage));

        builder.Services.AddTransient<CaptureAlertPopup>();
        builder.Services.AddTransient<CaptureRequestViewModel>();
        Routing.RegisterRoute(nameof(CaptureAlertPopup), typeof(CaptureAlertPopup));

        builder.Services.AddSingleton<IWalkthroughPreference, WalkthroughPrefernce>();
        builder.Services.AddSingleton<IAccessoryLookupService, AccessoryLookupService>();
	   
	    builder.Services.AddTransient<CartPage>();
	    builder.Services.AddTransient<CartPageViewModel>();
	    Routing.RegisterRoute(nameof(CartPage), typeof(CartPage));
	}
	

    /// <summary>
    /// Despite its name, this only attaches the Windows close-confirmation handler shown here. It
    /// must run before Build because lifecycle events are read when the app is built.
    /// </summary>
#if WINDOWS
    private static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
    {
        builder.ConfigureLifecycleEvents(events =>
	    {
	        events.AddWindows(windowsLifecycleBuilder =>
	        {
	            // This runs once for every native window created, so each window gets its own
	            // Closing handler.
	            windowsLifecycleBuilder.OnWindowCreated(window =>
	            {
	                // Converts the WinUI window to its native handle and then to an AppWindow,
	                // because the Closing event with a cancellable argument is only available on
	                // AppWindow.
	                var appWindow = AppWindow.GetFromWindowId(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(window)));
	                
	                appWindow.Closing += (AppWindow sender, AppWindowClosingEventArgs e) =>
	                {
	                    // Closing is always cancelled here, so the window never closes on its own.
	                    // The decision is made later on the UI thread, and the app either quits
	                    // through Application.Current.Quit or hands off to whoever listens for the
	                    // exit message.
	                    e.Cancel = true;
	                    MainThread.BeginInvokeOnMainThread(async () =>
	                    {
	                        // Waits one second before checking for unsaved changes. Moving this
	                        // delay or removing it changes when the check sees the project state
	                        // relative to other work queued on the main thread.
	                        await Task.Delay(1000);
	                        
	                        // The service is looked up from the running application's container on
	                        // each close attempt, because the container built here does not exist
	                        // yet when this handler is attached.
	                        var service = Application.Current?.Handler?.MauiContext?.Services.GetService<IQuitConfirmationService>();
	                        
	                        // If the service cannot be resolved, nothing else happens, and the
	                        // close request stays cancelled.
	                        if (service == null)
	                        {
	                            return;
	                        }
	                        
	                        // With no unsaved changes, the app quits directly without asking the
	                        // user.
	                        if (!service.HasUnsavedChanges)
	                        {
	                            Application.Current?.Quit();
	                        }
	                        else
	                        {
	                            // With unsaved changes, the app sends the plain string "exit"
	                            // through the default messenger. A receiver registered for string
	                            // messages must then ask the user and quit if needed. Changing
	                            // this payload breaks that receiver without any compile error.
	                            WeakReferenceMessenger.Default.Send("exit");
	                        }
	                    });
					};
	             });
	            
	        });
	    });
	    return builder;
	}
#endif
}
