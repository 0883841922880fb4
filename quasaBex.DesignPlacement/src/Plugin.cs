/*
 * Wires the design placement feature into a MAUI app; both methods take the builder and run during
 * start-up before the app is built. SetupPages registers six Shell routes, each named after its
 * page type. It also adds each page and its view model as transient services, so every navigation
 * resolves fresh instances. SetupServices enables the camera view and registers the hoop service
 * and the hoop finder.
 */
using System.Runtime.CompilerServices;
using Camera.MAUI;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using quasaBex.DesignPlacement.Services;
using quasaBex.EmbSupport.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Hosting;

namespace quasaBex.DesignPlacement;

public static class Plugin
{
	public static void SetupPages(MauiAppBuilder builder)
	{
		Routing.RegisterRoute(nameof(DesignPlacementMachineListPage), typeof(DesignPlacementMachineListPage));
		// Transient lifetime gives each page visit its own view model, so state such as the
		// machine list's refresh timer is not shared between visits.
		builder.Services.AddTransient<DesignPlacementMachineListPage>();
		builder.Services.AddTransient<DesignPlacementMachineListPageViewModel>();
		
		Routing.RegisterRoute(nameof(DesignPlacementHelpPage), typeof(DesignPlacementHelpPage));
		builder.Services.AddTransient<DesignPlacementHelpPage>();
		builder.Services.AddTransient<DesignPlacementHelpPageViewModel>();

		Routing.RegisterRoute(nameof(DesignPlacementCameraPage), typeof(DesignPlacementCameraPage));
		builder.Services.AddTransient<DesignPlacementCameraPage>();
		builder.Services.AddTransient<DesignPlacementCameraPageViewModel>();

		Routing.RegisterRoute(nameof(DesignPlacementPage), typeof(DesignPlacementPage));
		builder.Services.AddTransient<DesignPlacementPage>();
		builder.Services.AddTransient<DesignPlacementPageViewModel>();
		
		Routing.RegisterRoute(nameof(DesignPlacementFinalPreviewPage), typeof(DesignPlacementFinalPreviewPage));
		builder.Services.AddTransient<DesignPlacementFinalPreviewPage>();
		builder.Services.AddTransient<DesignPlacementFinalPreviewPageViewModel>();
		
		// Routes come from nameof, so they match the string routes used in navigation, such as
		// "SelectHoopPopupPage"; renaming a page type changes its route.
		Routing.RegisterRoute(nameof(SelectHoopPopupPage), typeof(SelectHoopPopupPage));
		builder.Services.AddTransient<SelectHoopPopupPage>();
		builder.Services.AddTransient<SelectHoopPopupPageViewModel>();
	}
	/// <summary>
	/// Adds the camera view handlers and a single shared hoop service and hoop finder for the app's lifetime.
	/// </summary>
	public static void SetupServices(MauiAppBuilder builder)
	{
		builder.UseMauiCameraView();
		// HoopService's constructor needs an IRemoteConfig, which this method does not register.
		builder.Services.AddSingleton<IHoopService, HoopService>();
		builder.Services.AddSingleton<IHoopFinder, HoopFinder>();
	}
}
