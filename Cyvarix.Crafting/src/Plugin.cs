/*
 * Makes the crafting pages reachable by Shell navigation. Each page gets a route named after its
 * class and a transient service registration. Most pages also register a transient view model.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Cyvarix.Crafting;

public static class Plugin
{
    /// <summary>
    /// Call this before builder.Build(), because services cannot be added once the app is built.
    /// Transient means each resolution creates a new page or view model, so no state carries over
    /// between visits.
    /// </summary>
    public static void SetupPages(Microsoft.Maui.Hosting.MauiAppBuilder builder)
    {

        // CraftingRootPage, unlike the other pages here, is registered without a view model.
        builder.Services.AddTransient<CraftingRootPage>();
        Routing.RegisterRoute(nameof(CraftingRootPage), typeof(CraftingRootPage));

        // Routes use nameof, so renaming a page class also changes its route string.
        Routing.RegisterRoute(nameof(SewnetQuickLinks), typeof(SewnetQuickLinks));
        builder.Services.AddTransient<SewnetQuickLinks>();
        builder.Services.AddTransient<SewnetQuickLinkViewModel>();

        Routing.RegisterRoute(nameof(SewnetOnboardingPage), typeof(SewnetOnboardingPage));
        builder.Services.AddTransient<SewnetOnboardingPage>();
        builder.Services.AddTransient<SewnetOnboardingViewModel>();

        Routing.RegisterRoute(nameof(WalkthroughSetting), typeof(WalkthroughSetting));
        builder.Services.AddTransient<WalkthroughSetting>();
        builder.Services.AddTransient<WalkthroughSettingsViewModel>();

        Routing.RegisterRoute(nameof(LoginIntroPage), typeof(LoginIntroPage));
        builder.Services.AddTransient<LoginIntroPage>();
        builder.Services.AddTransient<LoginIntroPageViewModel>();
        
        Routing.RegisterRoute(nameof(WhatsNewPopupPage), typeof(WhatsNewPopupPage));
        builder.Services.AddTransient<WhatsNewPopupPage>();
        builder.Services.AddTransient<WhatsNewViewModel>();
    }

    public static void SetupServices(Microsoft.Maui.Hosting.MauiAppBuilder builder)
    {
    }
}
