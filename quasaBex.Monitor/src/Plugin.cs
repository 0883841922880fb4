/*
 * Registers the three monitor pages for Shell navigation and adds each page and its view model to
 * the app's service container. Registration goes on the builder, so it has to run before the app
 * is built.
 */
using Microsoft.Extensions.Logging;
using quasaBex.Monitor.ViewModels;
using quasaBex.Monitor.Views;

namespace quasaBex.Monitor;

public static class Plugin
{
  public static void SetupPages(MauiAppBuilder builder)
  {
    //-----MONITOR-----
    Routing.RegisterRoute(nameof(MonitorPage), typeof(MonitorPage));
    // Transient registration creates a new page and view model each time one is resolved.
    builder.Services.AddTransient<MonitorPage>();
    builder.Services.AddTransient<MonitorPageViewModel>();

    Routing.RegisterRoute(nameof(MonitorMachineSelectionPopupPage), typeof(MonitorMachineSelectionPopupPage));
    builder.Services.AddTransient<MonitorMachineSelectionPopupPage>();
    builder.Services.AddTransient<MonitorMachineSelectionPopupPageViewModel>();

    Routing.RegisterRoute(nameof(MachineStatusPage), typeof(MachineStatusPage));
    builder.Services.AddTransient<MachineStatusPage>();
    builder.Services.AddTransient<MachineStatusPageViewModel>();

    
  }

  /// <summary>
  /// Empty body, so calling it adds no services.
  /// </summary>
  public static void SetupServices(MauiAppBuilder builder)
  {
    
  }

}
