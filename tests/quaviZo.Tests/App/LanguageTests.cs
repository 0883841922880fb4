using System.Globalization;
using System.Reflection;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using MauiHost;
using Newtonsoft.Json;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Services;

namespace quaviZo.Tests.App;

/// <summary>The texts of the screens (the language tables the remote config serves) and the language the settings choose.</summary>
public class LanguageTests
{
    /// <summary>
    /// Counts restart requests instead of restarting; the test waits for Count to reach 1 after the
    /// language is confirmed.
    /// </summary>
    sealed class Restart : IAppRestartService
    {
        public int Count;
        public void RestartApp() => Count++;
    }

    /// <summary>The texts of every registered route's page (titles, labels, buttons, toolbar items, placeholders) that are a key of the language tables.</summary>
    static async Task<List<string>> KeysShownAsync(HeadlessApp host)
    {
        // The default table maps each key to its text; a key that is missing from it, or whose
        // text differs from the key, counts as untranslated when found on a page.
        var table = JsonConvert.DeserializeObject<Dictionary<string, string>>(host.Services.GetRequiredService<IRemoteConfig>().GetString("language_default"));
        // Keys whose text equals the key itself are left out, since showing them cannot be told
        // apart from showing the translated text.
        var keys = new[] { typeof(Cyvarix.Crafting.LanguageKeys), typeof(quasaBex.SewingAssistant.LanguageKeys), typeof(quasaBex.ProjectReader.Interfaces.LanguageKeys) }
            .SelectMany(Enum.GetNames).Where(k => !table.TryGetValue(k, out var text) || text != k).ToHashSet();
        // Routing keeps its registered routes in the non-public static field s_routes, read here
        // by reflection.
        var routes = ((System.Collections.IDictionary)typeof(Routing).GetField("s_routes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Keys.Cast<string>();
        var shown = new List<string>();
        void Walk(string route, object element)
        {
            // Only non-indexed string properties are read; values are trimmed so a key padded with
            // spaces is still caught.
            foreach (var property in element.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0))
                if (keys.Contains((property.GetValue(element) as string)?.Trim() ?? ""))
                    shown.Add($"{route}: {element.GetType().Name}.{property.Name} = {property.GetValue(element)}");
            // Spans of formatted text and toolbar items are not visual children, so they are added
            // to the walk explicitly.
            var children = element is IVisualTreeElement tree ? tree.GetVisualChildren().Cast<object>() : [];
            if (element is Label { FormattedText: not null } label) children = children.Concat(label.FormattedText.Spans);
            if (element is Page page) children = children.Concat(page.ToolbarItems);
            foreach (var child in children) Walk(route, child);
        }
        foreach (var route in routes.Except(["PDFViewer", "ProductPageView"]))
            await host.InvokeAsync(() => { Walk(route, Page(host, route)); return 0; });
        // Pages built here start their own work (the monitor's first machine fetch fails and shows its status page): waited
        // out, then back where a new install lands.
        await host.WaitUntilSettledAsync(TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(30));
        await host.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"));
        return shown;
    }

    /// <summary>
    /// Builds a route's page through Routing's non-public GetOrCreateContent, passing the host's
    /// services so the page gets its dependencies.
    /// </summary>
    static Element Page(HeadlessApp host, string route) =>
        (Element)typeof(Routing).GetMethod("GetOrCreateContent", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, [route, host.Services]);

    [Fact]
    public async Task Screens_ShowTexts_AndChoosingDeutsch_RestartsIntoGerman()
    {
        var host = await TestHost.App;
        var preferences = host.Services.GetRequiredService<IPreferences>();
        // The stored language, "SL" when none is stored, is put back in the finally block.
        var stored = preferences.Get("languagePreference", "SL");
        var restart = new Restart();
        // The host's own restart starts the process again and ends this one.
        DependencyService.RegisterSingleton<IAppRestartService>(restart);
        Assert.Empty(await KeysShownAsync(host));
        Assert.Equal("Settings", await host.InvokeAsync(() => ((Page)Page(host, "SettingsPage")).Title));
        // Read on the UI thread, because the language change sets that thread's cultures; the
        // finally block restores all four.
        var cultures = await host.InvokeAsync(() => new[] { CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture, CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture });
        try
        {
            await host.InvokeAsync(async () =>
            {
                var languages = host.Services.GetRequiredService<LanguagePreferenceViewModel>();
                await languages.SelectLanguageCommand.ExecuteAsync(languages.LanguageList.Single(l => l.Name == "German"));
                // Continue on the confirmation.
                var popup = Assert.IsType<CustomPopup>(Shell.Current.Navigation.ModalStack.Last());
                // Calls the popup's private tap handler, as a tap on the positive button would.
                typeof(CustomPopup).GetMethod("PostiveBtn_Tapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(popup, [popup, null]);
            });
            // The restart request can arrive after the handler returns, so it is polled for.
            await TestHost.Until(() => restart.Count == 1);
            Assert.Equal("de", preferences.Get("languagePreference", ""));

            // What the restarted app's start does with the stored language (MauiProgram.SetupLanguage), on the UI thread.
            await host.InvokeAsync(() => typeof(MauiProgram).GetMethod("SetupLanguage", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            Assert.Empty(await KeysShownAsync(host));
            Assert.Equal("Einstellungen", await host.InvokeAsync(() => ((Page)Page(host, "SettingsPage")).Title));
            // Language names are shown in the chosen language, so German becomes Deutsch.
            Assert.Equal("Deutsch", await host.InvokeAsync(() => host.Services.GetRequiredService<LanguagePreferenceViewModel>().SelectedLanguage.Name));
        }
        finally
        {
            preferences.Set("languagePreference", stored);
            await host.InvokeAsync(() =>
            {
                (CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture) = (cultures[0], cultures[1]);
                (CultureInfo.DefaultThreadCurrentCulture, CultureInfo.DefaultThreadCurrentUICulture) = (cultures[2], cultures[3]);
                return 0;
            });
        }
    }
}
