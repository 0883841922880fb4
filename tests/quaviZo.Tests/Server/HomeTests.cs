using Cyvarix.Crafting;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Server;

public class HomeTests(StandIn server) : IClassFixture<StandIn>
{
    /// <summary>A user who has seen the tour logs in after an update (English chosen): What's new shows once over the
    /// home, which shows its machine list, the four spaces, the basic subscription and quick links that open, and reaches Settings.</summary>
    [Fact]
    public async Task Log_in_after_an_update_shows_Whats_new_once_then_the_home_and_its_links()
    {
        var app = await TestHost.App;
        var seen = app.Pages.Count;
        await server.Client.PostAsync("/api/Account/Register", new FormUrlEncodedContent(new Dictionary<string, string>
            { ["Email"] = "home@test.local", ["Password"] = "Secret#123", ["ConfirmPassword"] = "Secret#123" }));
        var language = Preferences.Get("languagePreference", "SL");
        Preferences.Set("languagePreference", "en");
        Preferences.Set(SewnetHomePageViewModel.LoggedIn, true);
        Preferences.Set("AppTourCoachMarkEnabled", false);
        Preferences.Set("last_whats_new_version", "0.9");
        Page Top() => app.InvokeAsync(() => Shell.Current.Navigation.NavigationStack.LastOrDefault()).Result;
        try
        {
            var login = app.Services.GetRequiredService<LoginPageViewModel>();
            (login.Email, login.Password, login.IsSigninDisabled) = ("home@test.local", "Secret#123", false);
            await app.InvokeAsync(() => login.Login.ExecuteAsync(null));
            await TestHost.Until(() => Top() is WhatsNewPopupPage);
            var whatsNew = (WhatsNewViewModel)Top().BindingContext;
            await app.InvokeAsync(() => whatsNew.CloseWhatsNewPopupCommand.ExecuteAsync(null));
            var home = Assert.IsType<SewnetHomePage>(Top());
            var vm = (SewnetHomePageViewModel)home.BindingContext;
            await TestHost.Until(() => vm.Subscription != null);
            await app.InvokeAsync(() =>
            {
                Assert.NotNull(home.FindByName<CollectionView>("machineCollection").ItemTemplate);
                Assert.Equal("AddNew", vm.MyMachines.Last().ID);
                Assert.Equal(4, home.FindByName<HorizontalStackLayout>("sewnetSpaces").Children.Count);
                var image = home.FindByName<Image>("subscriptionImage");
                Assert.False(image.IsVisible);
                Assert.Equal(app.Services.GetRequiredService<II18n>().GetString2(LanguageKeys.cyvarix_subscription_basic_tile), ((Label)((Layout)image.Parent).Children[1]).Text);
                var vault = (View)((Layout)((Grid)home.FindByName("QuickLinksGrid")).Children[0]).Children[1];
                var tap = vault.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
                Assert.IsType<QuickLinkModel>(tap.CommandParameter);
                tap.Command.Execute(tap.CommandParameter);
                return 0;
            });
            await TestHost.Until(() => Top() is SewnetQuickLinks);

            await app.InvokeAsync(() => app.Services.GetRequiredService<INavigationService>().NavigateAsync("/SewnetHomePage"));
            var settings = Assert.IsType<SewnetHomePage>(Top()).ToolbarItems[0];
            await app.InvokeAsync(() => { ((IMenuItemController)settings).Activate(); return 0; });
            await TestHost.Until(() => Top() is SettingsPage);
            Assert.Single(app.Pages.Skip(seen), p => p.Page is WhatsNewPopupPage);
        }
        finally { Preferences.Set("languagePreference", language); }
    }
}
