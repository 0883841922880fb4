/*
 * Registers the sewing assistant's pages, content views and view models with .NET MAUI Shell
 * routing and the dependency-injection container, and binds its repository and service interfaces
 * to implementations. SetupPages gives each navigable type a Shell route and chooses a lifetime
 * for the view and for its view model. SetupServices adds the data-layer and service singletons.
 * Nothing is constructed here: instances are created only when the built container resolves a
 * type. Many types are also registered as Lazy<T> wrappers, so a consumer can hold a reference and
 * delay construction until it first reads Value.
 */
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Repository;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.ContentViews;
using quasaBex.SewingAssistant.Walkthrough;

namespace quasaBex.SewingAssistant
{
    /// <summary>
    /// Holds no state of its own. Both methods only add entries to the builder's service collection
    /// and to the global Shell route table, so they have to run before the MauiApp is built for
    /// these registrations to be used.
    /// </summary>
    public static class Plugin
    {
        /// <summary>
        /// Each block follows one pattern: a route named with nameof, so the route string equals
        /// the type name; a container registration for the view; and one for its view model. A
        /// transient view paired with a singleton view model means every new view that asks for the
        /// view model gets the same object and shares its state. A transient pair starts fresh each
        /// time.
        /// </summary>
        public static void SetupPages(MauiAppBuilder builder)
        {
            #region SewingAssistantOnboardingPage
            // The page and the view model are both transient, so each resolution creates new
            // objects and carries no state over from an earlier visit.
            Routing.RegisterRoute(nameof(Views.SewingAssistantOnboardingPage), typeof(Views.SewingAssistantOnboardingPage));
            // Registering the page in the container as well as in the route table lets the
            // container construct it and supply its constructor arguments.
            builder.Services.AddTransient<Views.SewingAssistantOnboardingPage>();
            builder.Services.AddTransient<ViewModels.SewingAssistantOnboardingViewModel>();
            #endregion

            #region MachineListPage
            // This is another fully transient pair, like onboarding: a machine list page never
            // reuses an earlier instance.
            Routing.RegisterRoute(nameof(Views.MachineListPage), typeof(Views.MachineListPage));
            builder.Services.AddTransient<Views.MachineListPage>();
            builder.Services.AddTransient<ViewModels.MachineListViewModel>();
            #endregion

            #region HomePage
            // The route is registered before the platform branch, so it exists on every platform.
            // Only the lifetime of the page and its view model depends on the branch.
            Routing.RegisterRoute(nameof(Views.HomePage), typeof(Views.HomePage));
            // On iOS (where a viewport size is always determined) the home page and its view
            // model are singletons, so one instance and its state last for the app's lifetime.
            // Everywhere else each resolution creates a fresh pair.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                builder.Services.AddSingleton<Views.HomePage>();
                builder.Services.AddSingleton<ViewModels.HomePageViewModel>();
            }
            else
            {
                builder.Services.AddTransient<Views.HomePage>();
                builder.Services.AddTransient<ViewModels.HomePageViewModel>();
            }
            #endregion

            #region MyMachineView
            Routing.RegisterRoute(nameof(MyMachineView), typeof(MyMachineView));
            // The Lazy wrapper is itself transient, so each consumer gets its own Lazy. Its lambda
            // runs only on the first read of Value. That read creates one MyMachineView, which the
            // same Lazy returns on every later read. A consumer that never reads Value never
            // builds the view.
            builder.Services.AddTransient(provider => new Lazy<MyMachineView>(() => provider.GetRequiredService<MyMachineView>()));
            builder.Services.AddTransient<MyMachineView>();

            // As a singleton, this Lazy is created once and captures the root provider in its
            // lambda. Every consumer shares it and, through it, the single MachineViewModel
            // registered next.
            builder.Services.AddSingleton(provider => new Lazy<MachineViewModel>(() => provider.GetRequiredService<MachineViewModel>()));
            builder.Services.AddSingleton<MachineViewModel>();
            #endregion

            #region SewingAssistantView
            Routing.RegisterRoute(nameof(SewingAssistantView), typeof(SewingAssistantView));
            // This uses the same split as the machine view: a new view for each Lazy or direct
            // request, and one SewingAssistantViewModel for the whole app.
            builder.Services.AddTransient(provider => new Lazy<SewingAssistantView>(() => provider.GetRequiredService<SewingAssistantView>()));
            builder.Services.AddTransient<SewingAssistantView>();

            builder.Services.AddSingleton(provider => new Lazy<SewingAssistantViewModel>(() => provider.GetRequiredService<SewingAssistantViewModel>()));
            builder.Services.AddSingleton<SewingAssistantViewModel>();
            #endregion


            #region Learn
            // LearnTabView and the Learn sub-views below mostly follow the transient-view and
            // singleton-view-model split. Moving between them therefore keeps each view model's
            // data, while each newly resolved view is a new object.
            Routing.RegisterRoute(nameof(LearnTabView), typeof(LearnTabView));
            builder.Services.AddTransient(provider => new Lazy<LearnTabView>(() => provider.GetRequiredService<LearnTabView>()));
            builder.Services.AddTransient<LearnTabView>();

            builder.Services.AddSingleton(provider => new Lazy<LearnTabViewModel>(() => provider.GetRequiredService<LearnTabViewModel>()));
            builder.Services.AddSingleton<LearnTabViewModel>();

            Routing.RegisterRoute(nameof(ProjectCategoryView), typeof(ProjectCategoryView));
            builder.Services.AddTransient(provider => new Lazy<ProjectCategoryView>(() => provider.GetRequiredService<ProjectCategoryView>()));
            builder.Services.AddTransient<ProjectCategoryView>();
            // Only the view model itself is registered, with no Lazy wrapper, so a consumer can
            // only take it directly. The container creates the singleton the first time it is
            // requested.
            builder.Services.AddSingleton<ProjectCategoryViewModel>();

            Routing.RegisterRoute(nameof(ProjectGroupView), typeof(ProjectGroupView));
            builder.Services.AddTransient(provider => new Lazy<ProjectGroupView>(() => provider.GetRequiredService<ProjectGroupView>()));
            builder.Services.AddTransient<ProjectGroupView>();
            builder.Services.AddSingleton<ProjectGroupViewModel>();

            Routing.RegisterRoute(nameof(ProjectVaultView), typeof(ProjectVaultView));
            builder.Services.AddTransient(provider => new Lazy<ProjectVaultView>(() => provider.GetRequiredService<ProjectVaultView>()));
            builder.Services.AddTransient<ProjectVaultView>();
            builder.Services.AddSingleton<ProjectVaultViewModel>();

            Routing.RegisterRoute(nameof(StitchesView), typeof(StitchesView));
            builder.Services.AddTransient(provider => new Lazy<StitchesView>(() => provider.GetRequiredService<StitchesView>()));
            builder.Services.AddTransient<StitchesView>();

            builder.Services.AddSingleton(provider => new Lazy<StitchesViewModel>(() => provider.GetRequiredService<StitchesViewModel>()));
            builder.Services.AddSingleton<StitchesViewModel>();

            Routing.RegisterRoute(nameof(AccessoriesView), typeof(AccessoriesView));
            builder.Services.AddTransient(provider => new Lazy<AccessoriesView>(() => provider.GetRequiredService<AccessoriesView>()));
            builder.Services.AddTransient<AccessoriesView>();

            builder.Services.AddSingleton(provider => new Lazy<AccessoriesViewModel>(() => provider.GetRequiredService<AccessoriesViewModel>()));
            builder.Services.AddSingleton<AccessoriesViewModel>();

            Routing.RegisterRoute(nameof(PartsView), typeof(PartsView));
            builder.Services.AddTransient(provider => new Lazy<PartsView>(() => provider.GetRequiredService<PartsView>()));
            builder.Services.AddTransient<PartsView>();

            builder.Services.AddSingleton(provider => new Lazy<PartsViewModel>(() => provider.GetRequiredService<PartsViewModel>()));
            builder.Services.AddSingleton<PartsViewModel>();

            Routing.RegisterRoute(nameof(Views.LearnCarouselPage), typeof(Views.LearnCarouselPage));
            builder.Services.AddTransient<Views.LearnCarouselPage>();
            // Here the view model and its Lazy are both transient, so each Lazy yields its own new
            // LearnCarouselViewModel on the first read of Value. The page is registered without a
            // Lazy wrapper.
            builder.Services.AddTransient(provider => new Lazy<LearnCarouselViewModel>(() => provider.GetRequiredService<LearnCarouselViewModel>()));
            builder.Services.AddTransient<LearnCarouselViewModel>();

            Routing.RegisterRoute(nameof(FAQView), typeof(FAQView));
            builder.Services.AddTransient<FAQView>();
            builder.Services.AddTransient(provider => new Lazy<Views.ContentViews.FAQView>(() => provider.GetRequiredService<Views.ContentViews.FAQView>()));
            // The FAQ view model is one shared instance, so a new FAQView reuses whatever state
            // the view model already holds.
            builder.Services.AddSingleton(provider => new Lazy<FAQViewModel>(() => provider.GetRequiredService<FAQViewModel>()));
            builder.Services.AddSingleton<FAQViewModel>();

            Routing.RegisterRoute(nameof(Views.FAQDetailsPage), typeof(Views.FAQDetailsPage));
            builder.Services.AddTransient<Views.FAQDetailsPage>();
            // The details page and its view model are transient, so each visit starts with new
            // objects.
            builder.Services.AddTransient<ViewModels.FAQDetailsViewModel>();

            Routing.RegisterRoute(nameof(Views.QRScannerPage), typeof(Views.QRScannerPage));
            builder.Services.AddTransient<Views.QRScannerPage>();
            builder.Services.AddTransient<QRScannerViewModel>();
            // The modal page is transient but its view model is a singleton. Reopening the modal
            // gives a new page that receives the same GetStartedViewModel.
            Routing.RegisterRoute(nameof(Views.GetStartedModalPage), typeof(Views.GetStartedModalPage));
            builder.Services.AddTransient<Views.GetStartedModalPage>();
            builder.Services.AddSingleton(provider => new Lazy<GetStartedViewModel>(() => provider.GetRequiredService<GetStartedViewModel>()));
            builder.Services.AddSingleton<GetStartedViewModel>();

            Routing.RegisterRoute(nameof(Views.GettingStartedCarousal), typeof(Views.GettingStartedCarousal));
            builder.Services.AddTransient<Views.GettingStartedCarousal>();
            builder.Services.AddTransient<GettingStartedCarousalViewModel>();

            Routing.RegisterRoute(nameof(Views.QRMachineSelectionPage), typeof(Views.QRMachineSelectionPage));
            builder.Services.AddTransient<Views.QRMachineSelectionPage>();
            builder.Services.AddTransient<ViewModels.QRMachineSelectionViewModel>();


            Routing.RegisterRoute(nameof(Views.NewUserWizardModalPage), typeof(Views.NewUserWizardModalPage));
            builder.Services.AddTransient(provider => new Lazy<Views.NewUserWizardModalPage>(() => provider.GetRequiredService<Views.NewUserWizardModalPage>()));
            builder.Services.AddTransient<Views.NewUserWizardModalPage>();
            // Any state held by the wizard's singleton view model survives closing and reopening
            // the modal page, until the app's container is disposed.
            builder.Services.AddSingleton<ViewModels.NewUserWizardViewModel>();

            Routing.RegisterRoute(nameof(Views.PDFViewer), typeof(Views.PDFViewer));
            // Unlike the other pages, the PDF viewer page itself is a singleton. Every resolution,
            // whether direct or through its singleton Lazy, returns the same page object. It comes
            // with the single PDFViewerViewModel.
            builder.Services.AddSingleton<Views.PDFViewer>();
            builder.Services.AddSingleton(provider => new Lazy<Views.PDFViewer>(() => provider.GetRequiredService<Views.PDFViewer>()));
            builder.Services.AddSingleton(provider => new Lazy<PDFViewerViewModel>(() => provider.GetRequiredService<PDFViewerViewModel>()));
            builder.Services.AddSingleton<PDFViewerViewModel>();

            Routing.RegisterRoute(nameof(LearningCenterHome), typeof(LearningCenterHome));
            builder.Services.AddTransient<LearningCenterHome>();
            builder.Services.AddTransient(provider => new Lazy<LearningCenterHome>(() => provider.GetRequiredService<LearningCenterHome>()));
            // This Lazy is transient while the view model is a singleton. Each consumer gets a new
            // Lazy, but every one resolves to the same LearningCenterViewModel object.
            builder.Services.AddTransient(provider => new Lazy<LearningCenterViewModel>(() => provider.GetRequiredService<LearningCenterViewModel>()));
            builder.Services.AddSingleton<LearningCenterViewModel>();


            Routing.RegisterRoute(nameof(LearningCenterTabView), typeof(LearningCenterTabView));
            builder.Services.AddTransient(provider => new Lazy<LearningCenterTabView>(() => provider.GetRequiredService<LearningCenterTabView>()));
            builder.Services.AddTransient<LearningCenterTabView>();

            Routing.RegisterRoute(nameof(ProductPageView), typeof(ProductPageView));
            builder.Services.AddTransient<ProductPageView>();
            builder.Services.AddTransient(provider => new Lazy<Views.ContentViews.ProductPageView>(() => provider.GetRequiredService<Views.ContentViews.ProductPageView>()));
            // The product page view model and its Lazy are both transient. Two consumers therefore
            // never share a ProductPageViewModel, even though the view may be resolved through a
            // Lazy as well.
            builder.Services.AddTransient(provider => new Lazy<ProductPageViewModel>(() => provider.GetRequiredService<ProductPageViewModel>()));
            builder.Services.AddTransient<ProductPageViewModel>();

            Routing.RegisterRoute(nameof(Views.WalkthroughPage), typeof(Views.WalkthroughPage));
            builder.Services.AddTransient<Views.WalkthroughPage>();
            builder.Services.AddTransient<WalkthroughViewModel>();

            Routing.RegisterRoute(nameof(Views.SubscriptionPopup), typeof(Views.SubscriptionPopup));
            builder.Services.AddTransient<Views.SubscriptionPopup>();
            builder.Services.AddTransient<SubscriptionPopupViewModel>();

            Routing.RegisterRoute(nameof(SewingTechniqueView), typeof(SewingTechniqueView));
            builder.Services.AddTransient(provider => new Lazy<SewingTechniqueView>(() => provider.GetRequiredService<SewingTechniqueView>()));
            builder.Services.AddTransient<SewingTechniqueView>();
            // The singleton is registered before its Lazy wrapper, the reverse of the other
            // blocks. This makes no difference, because the factory lambda resolves the view model
            // only when Value is first read, after the container is built.
            builder.Services.AddSingleton<SewingTechniqueViewModel>();
            builder.Services.AddSingleton(provider => new Lazy<SewingTechniqueViewModel>(() => provider.GetRequiredService<SewingTechniqueViewModel>()));

            Routing.RegisterRoute(nameof(Views.MachineFeedbackModelPage), typeof(Views.MachineFeedbackModelPage));
            builder.Services.AddTransient<Views.MachineFeedbackModelPage>();
            builder.Services.AddTransient<ViewModels.MachineFeedbackViewModel>();

            Routing.RegisterRoute(nameof(Views.NewUserGetStartedView), typeof(Views.NewUserGetStartedView));
            builder.Services.AddTransient(provider => new Lazy<Views.NewUserGetStartedView>(() => provider.GetRequiredService<Views.NewUserGetStartedView>()));
            builder.Services.AddTransient<Views.NewUserGetStartedView>();
            #endregion 

            #region Projects Categories

            // The project category and group views use the same pattern as the Learn views:
            // transient views with a Lazy wrapper, and singleton view models that are also offered
            // through a singleton Lazy.
            Routing.RegisterRoute(nameof(Views.ContentViews.CMProjectCategoryView), typeof(Views.ContentViews.CMProjectCategoryView));
            builder.Services.AddTransient(provider => new Lazy<Views.ContentViews.CMProjectCategoryView>(() => provider.GetRequiredService<Views.ContentViews.CMProjectCategoryView>()));
            builder.Services.AddTransient<Views.ContentViews.CMProjectCategoryView>();
            builder.Services.AddSingleton<ViewModels.CMProjectCategoryViewModel>();
            builder.Services.AddSingleton(provider => new Lazy<ViewModels.CMProjectCategoryViewModel>(() => provider.GetRequiredService<ViewModels.CMProjectCategoryViewModel>()));

            Routing.RegisterRoute(nameof(Views.ContentViews.CMProjectGroupView), typeof(Views.ContentViews.CMProjectGroupView));
            builder.Services.AddTransient(provider => new Lazy<Views.ContentViews.CMProjectGroupView>(() => provider.GetRequiredService<Views.ContentViews.CMProjectGroupView>()));
            builder.Services.AddTransient<Views.ContentViews.CMProjectGroupView>();
            builder.Services.AddSingleton<ViewModels.CMProjectGroupViewModel>();
            builder.Services.AddSingleton(provider => new Lazy<ViewModels.CMProjectGroupViewModel>(() => provider.GetRequiredService<ViewModels.CMProjectGroupViewModel>()));

            // The details page and its view model are both transient. Each
            // Lazy<CategoryProjectDetailsViewModel> creates its own view model on the first read
            // of Value.
            Routing.RegisterRoute(nameof(Views.CategoryProjectDetailsPage), typeof(Views.CategoryProjectDetailsPage));
            builder.Services.AddTransient<Views.CategoryProjectDetailsPage>();
            builder.Services.AddTransient(provider => new Lazy<ViewModels.CategoryProjectDetailsViewModel>(() => provider.GetRequiredService<ViewModels.CategoryProjectDetailsViewModel>()));
            builder.Services.AddTransient<ViewModels.CategoryProjectDetailsViewModel>();

            // SewingCategoryView gets no route in this method, so it is only registered for
            // injection, either directly or through Lazy.
            builder.Services.AddTransient(provider => new Lazy<Views.ContentViews.SewingCategoryView>(() => provider.GetRequiredService<Views.ContentViews.SewingCategoryView>()));
            builder.Services.AddTransient<Views.ContentViews.SewingCategoryView>();

            Routing.RegisterRoute(nameof(Views.ContentViews.AdvancedFeatureCategoryView), typeof(Views.ContentViews.AdvancedFeatureCategoryView));
            builder.Services.AddTransient(provider => new Lazy<Views.ContentViews.AdvancedFeatureCategoryView>(() => provider.GetRequiredService<Views.ContentViews.AdvancedFeatureCategoryView>()));
            builder.Services.AddTransient<Views.ContentViews.AdvancedFeatureCategoryView>();
            // The advanced-feature view model is shared by every AdvancedFeatureCategoryView
            // instance, either directly or through its singleton Lazy.
            builder.Services.AddSingleton<ViewModels.AdvancedFeatureViewModel>();
            builder.Services.AddSingleton(provider => new Lazy<ViewModels.AdvancedFeatureViewModel>(() => provider.GetRequiredService<ViewModels.AdvancedFeatureViewModel>()));

            #endregion
        }
        /// <summary>
        /// Every binding here is a singleton that maps an interface to one implementation. All
        /// consumers of an interface share one instance, which the container creates on first
        /// request and keeps for the app's lifetime, so any state held by a repository or service
        /// is app-wide.
        /// </summary>
        public static void SetupServices(MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IDatabaseSetup, DatabaseSetup>();
            builder.Services.AddSingleton<IAccessoryRepository, AccessoryRepository>();
            builder.Services.AddSingleton<IFabricRepository, FabricRepository>();
            builder.Services.AddSingleton<IFAQRepository, FAQRepository>();
            builder.Services.AddSingleton<ILearningRepository, LearningRepository>();
            builder.Services.AddSingleton<IPartListRepository, PartListRepository>();
            builder.Services.AddSingleton<IStitchRepository, StitchRepository>();
            builder.Services.AddSingleton<ITechniqueRepository, TechniqueRepository>();
            builder.Services.AddSingleton<ITableVersionsRepository, TableVersionsRepository>();
            builder.Services.AddSingleton<IAdvancedTechniqueRepository, AdvancedTechniqueRepository>();
            builder.Services.AddSingleton<IAdvancedFeatureRepository, AdvancedFeatureRepository>();
            builder.Services.AddSingleton<IDataServices, DataServices>();
            builder.Services.AddSingleton<IFAQService, FAQService>();
            builder.Services.AddSingleton<SAII18n, SAI18n>();
            builder.Services.AddSingleton<IRemoteConfig, RemoteConfigStatic>();
            builder.Services.AddSingleton<IZalvavikApiServices, ZalvavikApiServices>();
            builder.Services.AddSingleton<ISewingWalkthrough, SewingWalkthrough>();
            // The Lazy wrapper is a singleton over the interface. Consumers taking
            // Lazy<ISewingWalkthrough> get the same SewingWalkthrough instance as those injecting
            // the interface directly, but only once they read Value.
            builder.Services.AddSingleton(provider => new Lazy<ISewingWalkthrough>(() => provider.GetRequiredService<ISewingWalkthrough>()));
        }
    }
}
