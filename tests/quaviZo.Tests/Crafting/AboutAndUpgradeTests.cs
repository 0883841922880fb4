using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using MauiHost;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Crafting;

public class AboutAndUpgradeTests
{
    /// <summary>About's two links, the register page's legal links and the upgrade popup (reached by its route, with its
    /// texts) open their web addresses in the browser.</summary>
    [Fact]
    public async Task About_and_legal_links_and_the_upgrade_button_open_their_addresses()
    {
        var app = await TestHost.App;
        var navigation = app.Services.GetRequiredService<INavigationService>();
        await app.InvokeAsync(async () =>
        {
            await Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"); // from where a new install lands, whatever an earlier test left shown
            await navigation.NavigateAsync("AboutPage");
        });
        await app.InvokeAsync(() =>
        {
            // The newest About page on the stack, the one just navigated to.
            var about = Shell.Current.Navigation.NavigationStack.OfType<AboutPage>().Last();
            // Only the link buttons carry a command parameter; each runs its command as a click
            // would.
            foreach (var link in about.GetVisualTreeDescendants().OfType<Button>().Where(b => b.CommandParameter != null))
                link.Command.Execute(link.CommandParameter);
            return 0;
        });
        // The register page's view model comes from a RecordingHost, not from the app's services.
        var register = new RecordingHost().Get<RegisterAccountPageViewModel>();
        await register.OnShowTerms("privacy_policy");
        await register.OnShowTerms("terms_and_conditions");
        await app.InvokeAsync(() => navigation.NavigateAsync("UpgradePopupPage"));
        var upgrade = await app.InvokeAsync(() => (UpgradePopupPageViewModel)Shell.Current.Navigation.ModalStack.OfType<UpgradePopupPage>().Last().BindingContext);
        // The popup fills its address after it is shown, so opening it earlier would find none.
        await TestHost.Until(() => upgrade.Url != null);
        Assert.Equal(("Upgrade your plan", "Upgrade"), (upgrade.Title, upgrade.ButtonText));
        await app.InvokeAsync(() => upgrade.OpenUrl.ExecuteAsync(null));

        // Earlier tests may have opened addresses too, so only the last five count: About's two,
        // the register page's two, then the upgrade.
        Assert.Equal(["https://privacy.example/", "https://terms.example/", "https://privacy.example/", "https://terms.example/", "https://www.craftportal.example/en-us/products-and-plans/embroidery"],
            HeadlessPlatform.Launcher.Opened.TakeLast(5));
        // Closing the popup keeps it off the modal stack for later tests.
        await app.InvokeAsync(() => upgrade.GoBackCommand.ExecuteAsync(null));
    }
}
