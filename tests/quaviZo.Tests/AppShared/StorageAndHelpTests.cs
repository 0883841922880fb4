using System.Globalization;
using MauiHost;
using Mopups.Interfaces;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.HelpView.ViewModels;
using quasaBex.App.Shared.HelpView.Views.Modals;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.AppShared;

public class StorageAndHelpTests
{
    [Fact]
    public async Task DataStorageService_keeps_values_encrypted_and_reads_them_back()
    {
        await TestHost.App;
        var storage = new DataStorageService(new AesEncryptionService());

        storage.SetData("appshared.token", "s3cret-Ü");

        // Preferences hold the encrypted text, not the plain value; the Ü checks that non-ASCII
        // text survives the round trip.
        Assert.NotEqual("s3cret-Ü", Preferences.Get("appshared.token", ""));
        Assert.Equal("s3cret-Ü", storage.GetData("appshared.token"));
    }

    [Theory]
    [InlineData(null, "")]          // nothing stored
    [InlineData("not base64!", "Err")]
    [InlineData("QUJDRA==", "Err")] // base64, but not AES output
    public async Task DataStorageService_gives_its_default_for_a_missing_or_unreadable_value(string stored, string expected)
    {
        await TestHost.App;
        // A distinct key per case, e.g. "appshared.raw.Err11" for "not base64!" and
        // "appshared.raw.Err8" for "QUJDRA==", so cases never read each other's value.
        var key = "appshared.raw." + expected + stored?.Length;
        // Removed first so a value left from an earlier run does not count as stored.
        Preferences.Remove(key);
        if (stored != null)
            Preferences.Set(key, stored);

        Assert.Equal(expected, new DataStorageService(new AesEncryptionService()).GetData(key));
    }

    [Theory]
    [InlineData("en")]
    [InlineData("de")] // no German help: the English file is used
    public async Task QuickHelp_builds_the_page_for_a_help_id_from_the_module_help(string language)
    {
        await TestHost.App;
        var culture = CultureInfo.CurrentUICulture;
        // The current UI culture picks the help language, so it is set here and restored in
        // finally.
        CultureInfo.CurrentUICulture = new CultureInfo(language);
        try
        {
            var html = await new QuickHelpContentService().GetHelpIdContent(nameof(HelpIds.helpid_qul_canvas_undo_button), "fallback", ModuleTypes.Quilting);

            Assert.StartsWith("<html><head><meta charset='UTF-8'><style>", html);
            Assert.Contains("h2 {", html);
            Assert.Contains("<h2>Canvas undo button</h2>", html);
            Assert.Contains("<a href='https://softwarehelp.example/App'>softwarehelp.example/App</a>", html);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }

    [Fact]
    public async Task QuickHelp_shows_the_callers_content_for_an_unknown_id()
    {
        await TestHost.App;
        var html = await new QuickHelpContentService().GetHelpIdContent("helpid_unknown", "<p>offline</p>", ModuleTypes.Crafting);

        // For an unknown id the heading stays empty and the caller's content becomes the body.
        Assert.EndsWith("<body><h2></h2><p>offline</p></body></html>", html);
    }

    /// <summary>A link in the help popup to a page off the help site is opened in the browser, not inside the popup.</summary>
    [Fact]
    public async Task HelpPopup_opens_a_link_off_the_help_site_in_the_browser()
    {
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            var shown = TestHost.Get<IHelpPopupService>().ShowHelpPopupAsync(Preferences.Default, new() { [HelpButtonPopupViewModel.IdUrlKey] = "helpid_qul_canvas_undo_button" });
            var popups = TestHost.Get<IPopupNavigation>();
            await TestHost.Until(() => popups.PopupStack.LastOrDefault() is HelpButtonPopup);
            var popup = (HelpButtonPopup)popups.PopupStack.Last();
            var link = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, null, "https://www.vendor.example/shop");
            ((IWebViewController)popup.FindByName<WebView>("webLinkSource")).SendNavigating(link);

            Assert.True(link.Cancel);
            Assert.Equal("https://www.vendor.example/shop", HeadlessPlatform.Launcher.Opened[^1]);
            popup.ViewModel.CloseHelpButtonDialog.Execute(null);
            // Closing the popup completes ShowHelpPopupAsync; awaiting it keeps the popup from
            // staying on the stack for other tests.
            await shown;
        });
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(22, false)]
    [InlineData(23, true)] // a week before the 30-day limit
    [InlineData(31, true)]
    public async Task OfflineService_counts_offline_days_and_warns_before_the_limit(int daysOffline, bool warns)
    {
        await TestHost.App;
        var preferences = Preferences.Default;
        // The extra minute keeps the elapsed time just above whole days, so a count of full days
        // comes out as daysOffline.
        preferences.Set("LastOnlineTime", DateTime.UtcNow.AddDays(-daysOffline).AddMinutes(-1).Ticks);
        var service = new OfflineService(preferences, new DataStorageService(new AesEncryptionService()));

        // Reset first so whether a warning shows depends only on this case's offline time.
        service.ResetOfflineWarningFlag();
        await service.UpdateLastOnlineTime(connected: false);

        Assert.Equal(daysOffline, await service.GetOfflineDaysCount());
        Assert.Equal(warns, service.OfflineWarningNeedsDisplaying(out var message));
        // The message is null when there is no warning; == true turns that null into false.
        Assert.Equal(warns, message?.Contains($"{daysOffline} days") == true);
    }
}
