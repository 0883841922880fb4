using Cyvarix.Crafting;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Views.Controls;

namespace quaviZo.Tests.Server;

public class HomeTests : StandInTest
{
    /// <summary>A new user signs up (English chosen): the home offers the app tour; skipped, it lets What's new show once
    /// after the next update, over the home, which shows its machine list, the four spaces, the basic subscription and
    /// quick links that open, and reaches Settings, whose Quick Start offers the tour again: its Start shows the tour's steps.</summary>
    [Fact]
    public async Task Sign_up_skips_the_tour_then_after_an_update_Whats_new_shows_once_then_the_home_and_its_links_and_Quick_Start_runs_the_tour()
    {
        var app = await TestHost.App;
        // Pages shown before this test are skipped, so What's new is counted only from here on.
        var seen = app.Pages.Count;
        // The language preference is kept and restored in finally, because the test forces
        // English.
        var language = Preferences.Get("languagePreference", "SL");
        Preferences.Set("languagePreference", "en");
        Preferences.Set(SewnetHomePageViewModel.LoggedIn, true);
        // Top reads the navigation stack on the app's thread and blocks for the result.
        Page Top() => app.InvokeAsync(() => Shell.Current.Navigation.NavigationStack.LastOrDefault()).Result;
        // The welcome coach mark of the home now on top, pressed on its button of that text.
        async Task PressOnWelcome(string text)
        {
            var welcome = Assert.IsType<SewnetHomePage>(Top()).FindByName<Border>("welcomeCoachmark");
            // The coach mark must be visible and fully faded in before its button takes a click.
            await TestHost.Until(() => welcome is { IsVisible: true, Opacity: 1 });
            await app.InvokeAsync(() => { ((IButtonController)welcome.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text)).SendClicked(); return 0; });
            await TestHost.Until(() => !welcome.IsVisible);
        }
        try
        {
            var register = app.Services.GetRequiredService<RegisterAccountPageViewModel>();
            (register.FirstName, register.LastName, register.Email) = ("Ho", "Me", "home@test.local");
            register.Password = register.ConfirmPassword = "Secret#123";
            register.ToggleTermsAndConditions.Execute(null);
            await app.InvokeAsync(() => register.SignUpCommand.ExecuteAsync(null));
            await PressOnWelcome("Skip");
            // Skipping the tour turns off its preference, which later decides whether What's new
            // may show.
            Assert.False(Preferences.Get("AppTourCoachMarkEnabled", true));
            // Sign-up alone does not bring up What's new.
            Assert.DoesNotContain(app.Pages.Skip(seen), p => p.Page is WhatsNewPopupPage);
            // An older last-seen version makes the next login count as after an update.
            Preferences.Set("last_whats_new_version", "0.9");

            var login = app.Services.GetRequiredService<LoginPageViewModel>();
            (login.Email, login.Password, login.IsSigninDisabled) = ("home@test.local", "Secret#123", false);
            await app.InvokeAsync(() => login.Login.ExecuteAsync(null));
            // What's new shows over the home after this login.
            await TestHost.Until(() => Top() is WhatsNewPopupPage);
            var whatsNew = (WhatsNewViewModel)Top().BindingContext;
            await app.InvokeAsync(() => whatsNew.CloseWhatsNewPopupCommand.ExecuteAsync(null));
            var home = Assert.IsType<SewnetHomePage>(Top());
            var vm = (SewnetHomePageViewModel)home.BindingContext;
            // Shown again when What's new closed, the home lists its machines anew.
            await TestHost.Until(() => app.InvokeAsync(() => vm.Subscription != null && vm.MyMachines.Count > 0));
            await app.InvokeAsync(() =>
            {
                Assert.NotNull(home.FindByName<CollectionView>("machineCollection").ItemTemplate);
                // The list always ends with the "AddNew" item.
                Assert.Equal("AddNew", vm.MyMachines.Last().ID);
                Assert.Equal(4, home.FindByName<HorizontalStackLayout>("sewnetSpaces").Children.Count);
                var image = home.FindByName<Image>("subscriptionImage");
                // The image is hidden for the basic subscription, and the label next to it shows
                // the basic tile text.
                Assert.False(image.IsVisible);
                Assert.Equal(app.Services.GetRequiredService<II18n>().GetString2(LanguageKeys.cyvarix_subscription_basic_tile), ((Label)((Layout)image.Parent).Children[1]).Text);
                // The first child of the first quick-link row is the vault link.
                var vault = (View)((Layout)((Grid)home.FindByName("QuickLinksGrid")).Children[0]).Children[1];
                var tap = vault.GestureRecognizers.OfType<TapGestureRecognizer>().Single();
                Assert.IsType<QuickLinkModel>(tap.CommandParameter);
                tap.Command.Execute(tap.CommandParameter);
                return 0;
            });
            await TestHost.Until(() => Top() is SewnetQuickLinks);

            await app.InvokeAsync(() => app.Services.GetRequiredService<INavigationService>().NavigateAsync("/SewnetHomePage"));
            var toolbar = Assert.IsType<SewnetHomePage>(Top()).ToolbarItems;
            Assert.Equal(["Settings", "Sign out"], toolbar.Select(t => t.Text));
            var settings = toolbar[0];
            await app.InvokeAsync(() => { ((IMenuItemController)settings).Activate(); return 0; });
            await TestHost.Until(() => Top() is SettingsPage);
            Assert.Single(app.Pages.Skip(seen), p => p.Page is WhatsNewPopupPage);

            var quickStart = ((SettingsPageViewModel)Top().BindingContext).AppWalkthroughCommand;
            await app.InvokeAsync(() => quickStart.ExecuteAsync(null));
            await TestHost.Until(() => Top() is WalkthroughSetting);
            var walkthrough = ((WalkthroughSettingsViewModel)Top().BindingContext).WalkThroughPageCommand;
            await app.InvokeAsync(() => walkthrough.ExecuteAsync(null));
            // The walkthrough returns to the home, whose welcome coach mark now offers "Get
            // Started".
            await PressOnWelcome("Get Started");
            var tour = ((SewnetHomePage)Top()).FindByName<CoachMark>("coachmarkSewnetHome");
            await TestHost.Until(() => tour is { IsVisible: true, CoachMarkIndex: 0 });
            Assert.Equal("My Machines", await app.InvokeAsync(() => tour.FindByName<Label>("title").Text));
            // Running the tour from Quick Start leaves the tour preference off.
            Assert.False(Preferences.Get("AppTourCoachMarkEnabled", true));
        }
        finally { Preferences.Set("languagePreference", language); }
    }
}
