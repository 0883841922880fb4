/*
 * Registers the project reader's routes, pages and services into a MAUI app builder, and loads its
 * translations. SetupPages maps route names to page types and adds pages and view models as
 * transient, so each resolution gets a new instance. SetupServices adds singletons, several built
 * by factory delegates that pull IProjectReaderMachines from the container. OnCreate needs a
 * running app with a handler, because the translation setup reads services through
 * Application.Current.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using quasaBex.App.Shared;
using JOSReader;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.Services;
using quasaBex.ProjectReader.ViewModels;
using quasaBex.ProjectReader.Views;

namespace quasaBex.ProjectReader;

public class Plugin
{
    const string AsmName = "quasaBex.ProjectReader";
    /// <summary>
    /// Manifest name of the embedded projects XML handed to the category provider factory.
    /// </summary>
    const string ProjectsXml = "quasaBex.ProjectReader.Resources.Raw.category_info.projects.xml";

    public static void SetupPages(MauiAppBuilder builder)
    {
        Routing.RegisterRoute(nameof(ProjectReaderPage), typeof(ProjectReaderPage));
        builder.Services.AddTransient<ProjectReaderPage>();
        builder.Services.AddTransient<ProjectReaderViewModel>();

        Routing.RegisterRoute(nameof(ImagePopupPage), typeof(ImagePopupPage));
        builder.Services.AddTransient<ImagePopupPage>();
        builder.Services.AddTransient<ImagePopupViewModel>();
    }

    public static void SetupServices(MauiAppBuilder builder)
    {
        // The delegate runs on first resolution, so the embedded resources and machine code pairs
        // are read then, and only once.
        builder.Services.AddSingleton<ICategoryProviderFactory>((sp) =>
        {
            return CategoryProviderFactory.CreateOnEmbeddedResources(typeof(Plugin).Assembly,
                ProjectReaderResources.GetMachineCodeCNBPairs(),
                ProjectReaderResources.GetMachineCodeCTPairs(),
                ProjectsXml);
        });

        // These two instances are created here at registration time rather than by the container.
        builder.Services.AddSingleton<IProjectInformationProvider>(new ProjectInformationProvider());
        builder.Services.AddSingleton<IHtmlConverter>(new HtmlConverter());
        builder.Services.AddSingleton<IProjectReaderMachines, ProjectReaderMachines>();
        builder.Services.AddSingleton<IVaultProjectFilesService, VaultProjectFilesService>();
        // The provider receives the shared machines service and the cache limit
        // Constants.MaxCachedFiles (10).
        builder.Services.AddSingleton<IProjectJOSProvider>((svc) =>
            new ProjectProvider(svc.GetRequiredService<IProjectReaderMachines>(), Constants.MaxCachedFiles));
        builder.Services.AddSingleton<IProjectIconsInS3>((svc) =>
            new ProjectIconsInS3(svc.GetRequiredService<IProjectReaderMachines>()));
        builder.Services.AddSingleton<IFabricSorter>((svc) => new FabricSorter());
        // The reader's view model talks to the machine through these; the session token comes from
        // the app's IGetQuasaBexToken.
        builder.Services.AddSingleton<IMachineCommunicationAPI, MachineCommunicationsAPIs>();
        builder.Services.AddSingleton<IPressTouchEvents, PressTouchEvents>();
    }

    public static void OnCreate()
    {
        TranslationSetup.AddProjectReaderTranslations();
    }

    /// <summary>
    /// A page with no content of its own that only binds the given view model.
    /// </summary>
    internal class EmptyProjectReaderPage : ContentPage
    {
        public EmptyProjectReaderPage(ProjectReaderViewModel prvm)
        {
            BindingContext = prvm;
        }
    }
}
public class PlatformClass1
{
    public PlatformClass1()
    {

    }
}
