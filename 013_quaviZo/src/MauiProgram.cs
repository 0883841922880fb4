/*
 * Configures the app at startup: it picks a UI culture from a stored preference or from the
 * device, fills the dependency-injection service collection, and builds the Shell route table for
 * navigation. SetupLanguage reads one stored language code and applies a single CultureInfo to the
 * calling thread and to the defaults for other threads, so only work done after it runs sees the
 * chosen language. SetupServices adds long-lived services, nearly all singletons, some of them as
 * ready-made platform objects rather than types for the container to construct. SetupPages pairs
 * route names with page types and adds pages and view models, mostly as transients, so a
 * navigation gets new objects rather than reusing old ones. The helpers share no fields; their
 * effects live in Preferences, CultureInfo, the builder's services, Routing and DependencyService.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;
using quaviZo.Services;
using System.Globalization;
using quaviZo.Platforms.MacCatalyst;
using quaviZo.Views;
using quasaBex.Monitor.Interfaces;
using quasaBex.PhotoStitch.Interfaces;
using quasaBex.Quilting;
using quasaBex.Quilting.Services;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.Views;
using quasaBex.QR.Interfaces;
using quasaBex.ProjectReader;
using quasaBex.Crafting;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.App.Shared.Services;
using EmbroideryApp.Views;
using EmbroideryApp.ViewModels;

namespace quaviZo
{
    /// <summary>
    /// Static class with no fields of its own, so calling its helpers more than once adds the
    /// registrations again rather than replacing them, and the culture settings are simply
    /// overwritten.
    /// </summary>
    public static class MauiProgram
    {
        /// <summary>
        /// Works out the app language. A stored code is used as written, and the value "SL" means
        /// follow the device. For example, with "SL" stored on a device whose UI culture is fr-CA,
        /// TwoLetterISOLanguageName gives "fr", so the app runs with the neutral French culture and
        /// drops the region. A stored code that .NET cannot map makes the CultureInfo constructor
        /// throw CultureNotFoundException, and this method does not catch it.
        /// </summary>
        private static void SetupLanguage()
        {
            // On first launch the key is written as "SL". Later reads of languagePreference then
            // find a stored value, and the device language is followed until another value is
            // stored.
            if (!Preferences.ContainsKey("languagePreference"))
                Preferences.Set("languagePreference", "SL");

            // The fallback "SL" matches the value written just above, so the result is the same
            // whether or not the key existed before this call.
            var value = Preferences.Get("languagePreference", "SL");
            // Only the exact string "SL" triggers the device lookup. C# string equality is ordinal
            // and case-sensitive, so a stored "sl" would be handed to CultureInfo as a language
            // code.
            if (value == "SL")
                value = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            // One instance is used for every assignment below, so number formatting, date
            // formatting and resource lookup all agree on the same culture.
            var ci = new CultureInfo(value);
            // CultureInfo.CurrentCulture and Thread.CurrentThread.CurrentCulture both refer to the
            // calling thread. Setting the thread's UI culture as well makes resource lookups on
            // this thread use the chosen language, not only formatting.
            CultureInfo.CurrentCulture = ci;
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            // The default-thread values apply to threads whose culture has not been set
            // explicitly, including thread-pool work. Code that runs off the starting thread
            // therefore formats and localizes with the same culture. A thread that already set its
            // own culture keeps it.
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }

        /// <summary>
        /// Adds the non-page services. AddSingleton builds one instance on first request and keeps
        /// it for the provider's lifetime. Registrations that pass an existing object or a factory
        /// behave differently, as noted below. When one service type is registered more than once,
        /// a request for a single instance gets the last registration.
        /// </summary>
        private static void SetupServices(MauiAppBuilder builder)
        {
            // The concrete NavigationService is registered first so that the two interface
            // registrations below can forward to it.
            builder.Services.AddSingleton<NavigationService>();
            // Forwarding through GetRequiredService makes INavigationService and
            // INavigationInterceptor resolve to the same NavigationService object. Mapping the
            // class directly under each interface would instead produce two separate singletons,
            // each with its own state.
            builder.Services.AddSingleton<INavigationService>(c => c.GetRequiredService<NavigationService>());
            builder.Services.AddSingleton<INavigationInterceptor>(c => c.GetRequiredService<NavigationService>());

            // Preferences and secure storage
            builder.Services.AddSingleton<IPreferences>(Preferences.Default);
            // Passing an instance gives the container an object it did not create. The container
            // returns that object unchanged and does not dispose it when the provider is disposed.
            builder.Services.AddSingleton<ISecureStorage>(SecureStorage.Default);

            // Encryption Service
            builder.Services.AddSingleton<EmbroideryApp.Services.IEncryptionService, AesEncryptionService>();

            // Storage service (encrypted/plain-text preferences and secure storage)
            builder.Services.AddSingleton<DataStorageService>();

            // Api
            builder.Services.AddSingleton<EmbroideryApp.Services.IApi, EmbroideryApp.Services.API>();
            // IOfflineService is its own singleton next to IApi. Any state either one holds is
            // shared by everything that receives it from the container.
            builder.Services.AddSingleton<EmbroideryApp.Services.IOfflineService, EmbroideryApp.Services.OfflineService>();

            // Api config
            builder.Services.AddSingleton<EmbroideryApp.Services.ApiConfig>();

            // Langage translator
            builder.Services.AddSingleton<EmbroideryApp.Services.II18n, EmbroideryApp.Services.I18n>();

            // Auth
            builder.Services.AddSingleton<EmbroideryApp.Services.IAuth, EmbroideryApp.Services.Auth>();

            // Subscription
            builder.Services.AddSingleton<EmbroideryApp.Services.ISubscriptionService, EmbroideryApp.Services.SubscriptionService>();

            // Recent Files
            builder.Services.AddSingleton<EmbroideryApp.Services.IRecentFilesService, EmbroideryApp.Services.RecentFilesService>();

            // Remote Config
            builder.Services.AddSingleton<EmbroideryApp.Services.IRemoteConfig, EmbroideryApp.Services.RemoteConfigStatic>();

            //Library API
            builder.Services.AddSingleton<EmbroideryApp.Services.ILibraryAPI, EmbroideryApp.Services.LibraryAPI>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ILibraryFontsService, EmbroideryApp.Services.LibraryFontsService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ILibraryFileService, EmbroideryApp.Services.LibraryFileService>();

            //Files Service
            builder.Services.AddSingleton<EmbroideryApp.Services.IFilesCommonActionsService, EmbroideryApp.Services.FilesCommonActionsService>();

            // Vault 2 Api
            builder.Services.AddSingleton<EmbroideryApp.Services.IVaultFileService, EmbroideryApp.Services.VaultFileService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IVaultSynchronizeService, EmbroideryApp.Services.VaultSynchronizeService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IAppConnectivityService, EmbroideryApp.Services.AppConnectivityService>();

            //Crafting Services
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingMachinesService, EmbroideryApp.Services.CraftingMachinesService>();

            //App Level Services
            builder.Services.AddSingleton<quasaBex.App.Shared.Services.IAnalytics,quasaBex.App.Shared.Services.Analytics>();
            // These shared app-level services are requested by interface, so a consumer's
            // constructor asks for IJsonService, IAppInfoService or IPageDialogService rather than
            // the concrete class.
            builder.Services.AddSingleton<IJsonService,JsonService>();
            builder.Services.AddSingleton<IAppInfoService,AppInfoService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IAppFileService,EmbroideryApp.Services.AppFileService>();
            builder.Services.AddSingleton<IPageDialogService,PageDialogService>();

            //Crafting Services
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingFontProvider,EmbroideryApp.Services.CraftingFontProvider>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingFontDownloaderService,EmbroideryApp.Services.CraftingFontDownloaderService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingMaterialsService,EmbroideryApp.Services.CraftingMaterialsService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingSamplesOrShapesService,EmbroideryApp.Services.CraftingSamplesOrShapesService>();

            //CrypKeys
            builder.Services.AddSingleton<EmbroideryApp.Services.ILibSodium,EmbroideryApp.Services.LibSodiumService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IMsnCryptKeys, EmbroideryApp.Services.QuasaBexCryptKeyService>();

            // The setup classes are registered as their own concrete types, so they can be
            // requested by class name rather than through an interface.
            builder.Services.AddSingleton<EmbroideryApp.Services.LibraryApiSetup>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ILibraryAPI, EmbroideryApp.Services.LibraryAPI>();

            builder.Services.AddSingleton<EmbroideryApp.Services.VaultApiSetup>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IVault2API, EmbroideryApp.Services.Vault2API>();

            // The factory runs once, on the first request, and the singleton lifetime caches what
            // it returns. Later requests get that same Browser.Default object.
            builder.Services.AddSingleton<IBrowser>(x => Browser.Default);

            builder.Services.AddSingleton<EmbroideryApp.Services.IDeviceIdentifier, EmbroideryApp.Services.DeviceIdentifier>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IReviewService, EmbroideryApp.Services.ReviewService>();
            // AppRating.Default is handed in as a ready-made instance, like the platform defaults
            // above, so the container never constructs an AppRating itself.
            builder.Services.AddSingleton<Plugin.Maui.AppRating.IAppRating>(Plugin.Maui.AppRating.AppRating.Default);
            builder.Services.AddSingleton<EmbroideryApp.Services.IXamarinFormsDevice, EmbroideryApp.Services.XamarinFormsDevice>();
            // Registering PopupHandler under its own type lets consumers inject it by its class
            // name.
            builder.Services.AddSingleton<EmbroideryApp.Services.PopupHandler, EmbroideryApp.Services.PopupHandler>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingLastUsedColors, EmbroideryApp.Services.CraftingLastUsedColors>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IZeroconf, EmbroideryApp.Services.ZeroCon>();
            builder.Services.AddSingleton<NetworkConnection.IWifiConnector, EmbroideryApp.Services.WifiConnector>();
            builder.Services.AddSingleton<quasaBex.SewingAssistant.Services.ISettingsService, quasaBex.SewingAssistant.Services.SettingsService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IAppColorsWrapperService,EmbroideryApp.Services.AppColorsWrapperService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ICraftingWalkThroughService,EmbroideryApp.Services.CraftingWalkThroughService>();
            builder.Services.AddSingleton<quasaBex.SewingAssistant.Interfaces.IDatabaseSetup,quasaBex.SewingAssistant.Repository.DatabaseSetup>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IMomentoUsbFactory,EmbroideryApp.Services.MomentoUsbFactory>();
            // This line does not touch builder.Services. It registers the type with MAUI's
            // DependencyService, a separate registry. Code gets IAppRestartService through
            // DependencyService, and constructor injection from this container cannot supply it.
            DependencyService.Register<EmbroideryApp.Services.IAppRestartService, AppRestartService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.ICanvasTransformService,EmbroideryApp.Services.CanvasTransformService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IPrintService,EmbroideryApp.Services.PrintService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IProductUpsellJSONService,EmbroideryApp.Services.ProductUpsellJSONService>();
            // Transient lifetime means each resolution creates a new DatabaseConnection. A
            // singleton that receives one through its constructor keeps that single connection
            // object for its whole lifetime.
            builder.Services.AddTransient<quasaBex.SewingAssistant.Interfaces.IDatabaseConnection,quasaBex.SewingAssistant.Repository.DatabaseConnection>();

            // Database setup for managed machines
            builder.Services.AddSingleton<quasaBex.SewingAssistant.Interfaces.IMachineRepository, quasaBex.SewingAssistant.Repository.MachineRepository>();
            // The factory builds the receiver by hand when it is first requested, and the result
            // is then cached as a singleton. It constructs a new ApiConfig from IPreferences
            // instead of taking the ApiConfig singleton registered above. The receiver therefore
            // holds its own ApiConfig object, and the only thing it shares with the registered one
            // is the preferences store.
            builder.Services.AddSingleton<EmbroideryApp.Services.IQuasaBexMessageReceiver>(sp =>
            new EmbroideryApp.Services.QuasaBexMessageReceiver(
                sp.GetRequiredService<ISecureStorage>(),
                sp.GetRequiredService<EmbroideryApp.Services.IApi>(),
                new EmbroideryApp.Services.ApiConfig(sp.GetRequiredService<IPreferences>()),
                sp.GetRequiredService<DataStorageService>())
            );

            // Quilting services
            builder.Services.AddSingleton<IFileService, FileService>();
            // From here the quilting services are registered. Each is a singleton mapped to its
            // interface, so quilting view models that inject the same interface receive the same
            // object.
            builder.Services.AddSingleton<IQpfParserService,QpfParserService>();
            builder.Services.AddSingleton<IMenuLayoutService, MenuLayoutService>();
            builder.Services.AddSingleton<IPlatformInfoService,PlatformInfoService>();
            builder.Services.AddSingleton<IStorageService, StorageService>();
            builder.Services.AddSingleton<IQuiltLayoutService, QuiltLayoutService>();
            // FileSaver.Default, FilePicker.Default and FileSystem.Current are existing static
            // instances passed in directly. Code that uses them through injection and code that
            // uses the statics reach the same objects.
            builder.Services.AddSingleton<CommunityToolkit.Maui.Storage.IFileSaver>(CommunityToolkit.Maui.Storage.FileSaver.Default);
            builder.Services.AddSingleton<IFilePicker>(FilePicker.Default);
            builder.Services.AddSingleton<IFileSystem>(FileSystem.Current);
            // MopupService.Instance is the popup library's shared instance. Code that injects
            // IPopupNavigation and code that calls MopupService.Instance directly work on the same
            // object.
            builder.Services.AddSingleton<Mopups.Interfaces.IPopupNavigation>(Mopups.Services.MopupService.Instance);
            builder.Services.AddSingleton<IRecentsService, RecentsService>();
            builder.Services.AddSingleton<IFabricStashService, FabricStashService>();
            builder.Services.AddSingleton<IQuiltBlockDesignService, QuiltBlockDesignService>();
            builder.Services.AddSingleton<IImageService, ImageService>();
            builder.Services.AddSingleton<IStitchingInstructionsService, StitchingInstructionsService>();
            builder.Services.AddSingleton<IHelpPopupService,HelpPopupService>();
            builder.Services.AddSingleton<IScreenCaptureService, ScreenCaptureService>();
            // VaultApiConfig is registered by concrete type, separately from the VaultApiSetup
            // class registered earlier.
            builder.Services.AddSingleton<quasaBex.App.Shared.Services.VaultApiConfig>();
            builder.Services.AddSingleton<IVaultAPIService, VaultAPIService>();
            builder.Services.AddSingleton<IVaultDataService, VaultDataService>();
            // Connectivity.Current is passed as an instance, so every consumer of IConnectivity
            // receives the platform's own connectivity object.
            builder.Services.AddSingleton<IConnectivity>(Connectivity.Current);
            builder.Services.AddSingleton<IQpfDataSyncService, QpfDataSyncService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IWindowsToolbarTitleService, EmbroideryApp.Services.TitleService>();
            // AesEncryptionService is registered here a second time, under the other
            // IEncryptionService interface. Each AddSingleton registration keeps its own instance,
            // so the two interfaces resolve to two different AesEncryptionService objects, unlike
            // the forwarding used for NavigationService.
            builder.Services.AddSingleton<quasaBex.App.Shared.Services.IEncryptionService, AesEncryptionService>();
            // In the same way, IDataStorageService gets a DataStorageService object separate from
            // the concrete DataStorageService singleton that the message-receiver factory requests
            // by class.
            builder.Services.AddSingleton<quasaBex.App.Shared.Services.IDataStorageService, DataStorageService>();
            builder.Services.AddSingleton<quasaBex.App.Shared.Services.IPrintService, PrintService>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IWhatsNewService, EmbroideryApp.Services.WhatsNewService>();
        }

        /// <summary>
        /// Registers the screens. Each routed entry maps nameof(X), which is only the simple class
        /// name with no namespace, to the type. For example, Shell navigation to "LoginPage"
        /// produces a LoginPage. Most pages and view models are transient, so each navigation that
        /// resolves them gets new objects that do not carry state over. Because nameof drops the
        /// namespace, two page classes with the same short name in different namespaces would map
        /// to the same route string.
        /// </summary>
        private static void SetupPages(MauiAppBuilder builder)
        {
            // This page is a singleton, unlike the other pages, so one instance is reused each
            // time it is resolved. No route is registered for it here.
            builder.Services.AddSingleton<quaviZo.Views.DummyRootPage>();
            #region Awareness
            //Startup
            Routing.RegisterRoute(nameof(LoadingPage), typeof(LoadingPage));
            // Routing needs only the type. The container registrations let the page and its view
            // model be resolved with their constructor dependencies filled from the services
            // above.
            builder.Services.AddTransient<EmbroideryApp.Views.LoadingPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.LoadingPageViewModel>();

            //Welcome
            Routing.RegisterRoute(nameof(WelcomePage), typeof(WelcomePage));
            // Most screens below follow the same three-line pattern: a route, a transient page and
            // a transient view model. Leaving out the route means Shell cannot navigate to the
            // page by name.
            builder.Services.AddTransient<EmbroideryApp.Views.WelcomePage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.WelcomePageViewModel>();

            //Home
            Routing.RegisterRoute(nameof(SewnetHomePage), typeof(SewnetHomePage));
            builder.Services.AddTransient<EmbroideryApp.Views.SewnetHomePage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.SewnetHomePageViewModel>();

            //Settings
            Routing.RegisterRoute(nameof(SettingsPage), typeof(SettingsPage));
            builder.Services.AddTransient<EmbroideryApp.Views.SettingsPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.SettingsPageViewModel>();

            //User Settings
            Routing.RegisterRoute(nameof(UserSettingsPage), typeof(UserSettingsPage));
            builder.Services.AddTransient<EmbroideryApp.Views.UserSettingsPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.UserSettingsPageViewModel>();

            //App Settings
            Routing.RegisterRoute(nameof(AppSettingsPage), typeof(AppSettingsPage));
            builder.Services.AddTransient<EmbroideryApp.Views.AppSettingsPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.AppSettingsPageViewModel>();

            //Language
            Routing.RegisterRoute(nameof(LanguagePreferencePage), typeof(LanguagePreferencePage));
            builder.Services.AddTransient<EmbroideryApp.Views.LanguagePreferencePage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.LanguagePreferenceViewModel>();

            //App Intro Preferences
            Routing.RegisterRoute(nameof(AppIntroPage), typeof(AppIntroPage));
            builder.Services.AddTransient<EmbroideryApp.Views.AppIntroPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.AppIntroPageViewModel>();

            //AboutSewnet
            Routing.RegisterRoute(nameof(AboutPage), typeof(AboutPage));
            builder.Services.AddTransient<EmbroideryApp.Views.AboutPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.AboutPageViewModel>();

            //AboutSewnetLicense
            Routing.RegisterRoute(nameof(LicensePage), typeof(LicensePage));
            builder.Services.AddTransient<EmbroideryApp.Views.LicensePage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.LicensePageViewModel>();
            #endregion Awareness

            #region Auth
            //Login
            Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
            builder.Services.AddTransient<EmbroideryApp.Views.LoginPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.LoginPageViewModel>();

            //Registration
            Routing.RegisterRoute(nameof(RegisterAccountPage), typeof(RegisterAccountPage));
            builder.Services.AddTransient<EmbroideryApp.Views.RegisterAccountPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.RegisterAccountPageViewModel>();
            #endregion Auth

            #region Crafting
            //Crafting Machine Home
            Routing.RegisterRoute(nameof(CraftingMachineHomePage), typeof(CraftingMachineHomePage));
            builder.Services.AddTransient<EmbroideryApp.Views.CraftingMachineHomePage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingMachineHomePageViewModel>();

            //Crafting Machine Canvas
            Routing.RegisterRoute(nameof(CraftingMachineCanvasPage), typeof(CraftingMachineCanvasPage));
            builder.Services.AddTransient<EmbroideryApp.Views.CraftingMachineCanvasPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingMachineCanvasPageViewModel>();

            //Crafting Machine Library
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineLibraryPage), typeof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineLibraryPage));
            // nameof on the namespace-qualified name still yields only
            // "CraftingMachineLibraryPage", so the route string carries no namespace.
            builder.Services.AddTransient<EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineLibraryPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.Vault_Library.CraftingMachineLibraryPageViewModel>();


            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineLibraryLeftPanel), typeof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineLibraryLeftPanel));
            // The left panel gets a route and a transient page registration, but no view model of
            // its own is registered next to it.
            builder.Services.AddTransient<EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineLibraryLeftPanel>();

            //InsertImagePage
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.InsertImageWizard.InsertImageWizardPage), typeof(EmbroideryApp.Views.InsertImageWizard.InsertImageWizardPage));
            builder.Services.AddTransient<EmbroideryApp.Views.InsertImageWizard.InsertImageWizardPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.InsertImagePageViewModel>();

            //InserPDFPage
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.InsertImageWizard.InsertPDFWizard), typeof(EmbroideryApp.Views.InsertImageWizard.InsertPDFWizard));
            builder.Services.AddTransient<EmbroideryApp.Views.InsertImageWizard.InsertPDFWizard>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.InsertImagePageViewModel>();

            //Recent Files View
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Controls.VaultLibrary.RecentFilesView), typeof(EmbroideryApp.Views.Controls.VaultLibrary.RecentFilesView));
            builder.Services.AddTransient<EmbroideryApp.Views.Controls.VaultLibrary.RecentFilesView>();
            // The view is transient but its view model is a singleton. Any RecentFilesView that
            // receives the view model by injection shares one instance, so its state survives
            // across views.
            builder.Services.AddSingleton<EmbroideryApp.ViewModels.VaultLibrary.RecentFilesViewModel>();

            // Common POpups
            //Crafting Canvas Control
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Controls.Crafting.CraftingEmptyCanvas), typeof(EmbroideryApp.Views.Controls.Crafting.CraftingEmptyCanvas));
            builder.Services.AddTransient<EmbroideryApp.Views.Controls.Crafting.CraftingEmptyCanvas>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingEmptyCanvasViewModel>();

            //Sent Design
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.SendDesignPopupPage), typeof(EmbroideryApp.Views.SendDesignPopupPage));
            builder.Services.AddTransient<EmbroideryApp.Views.SendDesignPopupPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.SendDesignPopupPageViewModel>();

            //Save Design
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.SaveDesignPopupPage), typeof(EmbroideryApp.Views.SaveDesignPopupPage));
            builder.Services.AddTransient<EmbroideryApp.Views.SaveDesignPopupPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.SaveDesignPopupPageViewModel>();

            //Warning popups - CommonPopUp
            builder.Services.AddTransientPopup<EmbroideryApp.Views.SharedPrompts.CommonDialogView, EmbroideryApp.ViewModels.SharedPrompts.CommonDialogViewModel>();

            //Load Design Popup
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.DesignsAndShapesPopUp), typeof(EmbroideryApp.Views.DesignsAndShapesPopUp));
            builder.Services.AddTransient<EmbroideryApp.Views.DesignsAndShapesPopUp>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.DesignsAndShapesPopUpViewModel>();

            // Help Button Dialog
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Modals.HelpButtonDialog), typeof(EmbroideryApp.Views.Modals.HelpButtonDialog));
            builder.Services.AddTransient<EmbroideryApp.Views.Modals.HelpButtonDialog>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.Modals.HelpButtonDialogViewModel>();

            //Crafting AddBorder ViewModel
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingAddBorderViewModel>();
            // These view models have no route or page registration here. They are resolved
            // straight from the container, and each request creates a new instance.
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CustomSettingsViewModel>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingFirmwareUpdatePopupViewModel>();

            // Crafting Vault / Library
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineVaultPage), typeof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineVaultPage));
            builder.Services.AddTransient<EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineVaultPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.Vault_Library.CraftingMachineVaultPageViewModel>();

            Routing.RegisterRoute(nameof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineVaultLeftPanel), typeof(EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineVaultLeftPanel));
            builder.Services.AddTransient<EmbroideryApp.Views.Controls.Vault_Library.CraftingMachineVaultLeftPanel>();


            // The route key comes from the unqualified UpgradePopupPage, which the using
            // directives map to the same EmbroideryApp.Views type that the container registers on
            // the next line.
            Routing.RegisterRoute(nameof(UpgradePopupPage), typeof(UpgradePopupPage));
            builder.Services.AddTransient<EmbroideryApp.Views.UpgradePopupPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.UpgradePopupPageViewModel>();
            #endregion Crafting

            //Cant find Machine Popup
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.CantFindMachinePopupPage), typeof(EmbroideryApp.Views.CantFindMachinePopupPage));
            builder.Services.AddTransient<EmbroideryApp.Views.CantFindMachinePopupPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CantFindMachinePopupPageViewModel>();

            // Fonts Crafting Popup
            builder.Services.AddTransientPopup<EmbroideryApp.Views.Modals.CraftingFontDialog, EmbroideryApp.ViewModels.Modals.CraftingFontDialogViewModel>();

            // Add new Machine
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.NewConnection.NewConnection), typeof(EmbroideryApp.Views.NewConnection.NewConnection));
            // The class is named NewConnection, the same as the last segment of its namespace.
            // nameof still produces the route string "NewConnection".
            builder.Services.AddTransient<EmbroideryApp.Views.NewConnection.NewConnection>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.NewConnectionViewModel>();

            //mnage machine
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.NewConnection.ManageMachines), typeof(EmbroideryApp.Views.NewConnection.ManageMachines));
            builder.Services.AddTransient<EmbroideryApp.Views.NewConnection.ManageMachines>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.ManageMachinesViewModel>();

            // RenameMachineView uses the same view-model type as the ManageMachines screen.
            // Because that registration is transient, each resolution still creates a separate
            // ManageMachinesViewModel, so the two screens do not share view-model state through
            // the container.
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.NewConnection.RenameMachineView), typeof(EmbroideryApp.Views.NewConnection.RenameMachineView));
            builder.Services.AddTransient<EmbroideryApp.Views.NewConnection.RenameMachineView>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.ManageMachinesViewModel>();

            // The delete-confirmation view gets a route and a page registration, with no view
            // model registered alongside it.
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.NewConnection.DeleteMachineConfirmationView), typeof(EmbroideryApp.Views.NewConnection.DeleteMachineConfirmationView));
            builder.Services.AddTransient<EmbroideryApp.Views.NewConnection.DeleteMachineConfirmationView>();


            //Prepare Project
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.PrepareProject.PrepareProjectPopup), typeof(EmbroideryApp.Views.PrepareProject.PrepareProjectPopup));
            builder.Services.AddTransient<EmbroideryApp.Views.PrepareProject.PrepareProjectPopup>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.PrepareProjectViewModel>();

            //Crafting Sample/Shapes
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.CraftingProject), typeof(EmbroideryApp.Views.CraftingProject));
            builder.Services.AddTransient<EmbroideryApp.Views.CraftingProject>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingProjectViewModel>();

            //Quilt Project 
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.CraftingProjectForQuilt), typeof(EmbroideryApp.Views.CraftingProjectForQuilt));
            builder.Services.AddTransient<EmbroideryApp.Views.CraftingProjectForQuilt>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CraftingProjectForQuiltViewModel>();

            //New Prepare Project Addition
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.PrepareProject.PrepareProjectMatPopUp), typeof(EmbroideryApp.Views.PrepareProject.PrepareProjectMatPopUp));
            // PrepareProjectViewModel is also registered for the first prepare-project popup. As a
            // transient, each popup that resolves it gets its own instance.
            builder.Services.AddTransient<EmbroideryApp.Views.PrepareProject.PrepareProjectMatPopUp>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.PrepareProjectViewModel>();

            //MAT OPTION
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.PrepareProject.PrepareProjectMaterialOption), typeof(EmbroideryApp.Views.PrepareProject.PrepareProjectMaterialOption));
            // The material option, material size and test-cut views that follow register only a
            // route and a transient page.
            builder.Services.AddTransient<EmbroideryApp.Views.PrepareProject.PrepareProjectMaterialOption>();

            //MAT SIZE
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.PrepareProject.PrepareProjectMaterialSizePopUp), typeof(EmbroideryApp.Views.PrepareProject.PrepareProjectMaterialSizePopUp));
            builder.Services.AddTransient<EmbroideryApp.Views.PrepareProject.PrepareProjectMaterialSizePopUp>();


            // Send to Cutter test cut
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.SendToCutter.TestCutPopUp), typeof(EmbroideryApp.Views.SendToCutter.TestCutPopUp));
            builder.Services.AddTransient<EmbroideryApp.Views.SendToCutter.TestCutPopUp>();


            //Send to Cutter Popup
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.SendToCutter.SendToCutterPopupPage), typeof(EmbroideryApp.Views.SendToCutter.SendToCutterPopupPage));
            builder.Services.AddTransient<EmbroideryApp.Views.SendToCutter.SendToCutterPopupPage>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.SendToCutterPopupPageViewModel>();

            //Crafting Common Shapes
            Routing.RegisterRoute(nameof(EmbroideryApp.Views.CommonShapes), typeof(EmbroideryApp.Views.CommonShapes));
            builder.Services.AddTransient<EmbroideryApp.Views.CommonShapes>();
            builder.Services.AddTransient<EmbroideryApp.ViewModels.CommonShapesViewModel>();

            // This is a service, not a page, and it is a singleton. Where it appears in the setup
            // does not change its lifetime, as long as it is registered before the builder is
            // built.
            builder.Services.AddSingleton<EmbroideryApp.Services.IQuitConfirmationService, EmbroideryApp.Services.QuitConfirmationService>();

            #region Quilting
            // Quilting Home Page
            Routing.RegisterRoute(nameof(QuiltingHomePage),typeof(QuiltingHomePage));
            // The quilting screens come from the quilting library's views and view models and
            // follow the same route-plus-transient pattern.
            builder.Services.AddTransient<QuiltingHomePage>();
            builder.Services.AddTransient<QuiltingHomePageViewModel>();

            // Quilting Canvas Page
            Routing.RegisterRoute(nameof(QuiltingCanvasPage), typeof(QuiltingCanvasPage));
            builder.Services.AddTransient<QuiltingCanvasPage>();
            // The canvas page is paired with CanvasPageViewModel. The popup and panel view models
            // after it have no routes and are created only when requested from the container.
            builder.Services.AddTransient<CanvasPageViewModel>();
            builder.Services.AddTransient<quasaBex.Quilting.ViewModels.QuiltTemplatesPopupViewModel>();
            builder.Services.AddTransient<FabricStashViewModel>();
            builder.Services.AddTransient<QuiltblockDesignViewModel>();
            builder.Services.AddTransient<CanvasSaveChangesPopupViewModel>();

            //Quilting Overview Page
            Routing.RegisterRoute(nameof(QuiltingProjectOverview), typeof(QuiltingProjectOverview));
            builder.Services.AddTransient<QuiltingProjectOverview>();
            builder.Services.AddTransient<QuiltingProjectOverviewViewModel>();
            // PrintInstructionsViewModel has no route. Like the other unrouted view models, it
            // gets a new instance on each request.
            builder.Services.AddTransient<PrintInstructionsViewModel>();

            //Send To Crafting Page
            Routing.RegisterRoute(nameof(SendToCraftingOverview), typeof(SendToCraftingOverview));
            builder.Services.AddTransient<SendToCraftingOverview>();
            builder.Services.AddTransient<SendToCraftingOverviewViewModel>();
            // The send-to-crafting flow has three routed screens, each with its own transient page
            // and view-model registrations.
            Routing.RegisterRoute(nameof(SendToCraftingAnimationPage), typeof(SendToCraftingAnimationPage));
            builder.Services.AddTransient<SendToCraftingAnimationPage>();
            builder.Services.AddTransient<SendToCraftingAnimationPageViewModel>();
            Routing.RegisterRoute(nameof(SendToCraftingPreview), typeof(SendToCraftingPreview));
            builder.Services.AddTransient<SendToCraftingPreview>();
            builder.Services.AddTransient<SendToCraftingPreviewViewModel>();

            //Vault Screen Page
            Routing.RegisterRoute(nameof(VaultScreenPage), typeof(VaultScreenPage));
            // The vault screen uses the unqualified VaultScreenPage type from the using directives
            // for both its route and its registration.
            builder.Services.AddTransient<VaultScreenPage>();
            builder.Services.AddTransient<VaultScreenPageViewModel>();

            //Measurement Popup
            builder.Services.AddTransient<MeasurementPopupViewmodel>();
            #endregion

            // These accessory and walkthrough services are singletons even though they sit among
            // the page registrations, so one object of each serves the whole app.
            builder.Services.AddSingleton<EmbroideryApp.Services.IAccessoryDataService, EmbroideryApp.Services.AccessoryDataService>();
            builder.Services.AddSingleton<quasaBex.App.Shared.Services.IWalkthroughPreference, quasaBex.App.Shared.Services.WalkthroughPrefernce>();
            builder.Services.AddSingleton<EmbroideryApp.Services.IAccessoryLookupService, EmbroideryApp.Services.AccessoryLookupService>();


            //Cart
            Routing.RegisterRoute(nameof(CartPage), typeof(CartPage));
            // The cart screen is the last route added, using the same transient page and
            // view-model pattern.
            builder.Services.AddTransient<CartPage>();
            builder.Services.AddTransient<CartPageViewModel>();
        }

        /// <summary>
        /// Private extension method on MauiAppBuilder. It adds a lifecycle-events configuration
        /// whose callback registers no handlers, then returns the same builder so the call can sit
        /// in a fluent chain. Being private, it can be called only from inside MauiProgram.
        /// </summary>
        private static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
        {
            builder.ConfigureLifecycleEvents(events => { });
            return builder;
        }
    }
}
