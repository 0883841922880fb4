using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>Deleting the account from the user settings page, on the user the app keeps offline (the subscription page runs against the server stand-in: Server/ServerJobTests).</summary>
public class AccountPagesJobTests
{
    static Task SetUser(params string[] paidFeatures) => TestHost.Get<IOfflineService>().UpdateUserSubscriptionsAsync(new User
    {
        PurchasedSubscriptions = paidFeatures.Length == 0 ? [] : [new() { SubscribedDate = DateTime.Now.AddDays(-2), ExpirationDate = DateTime.Now.AddDays(30), Access = paidFeatures }],
    });

    [Fact]
    public async Task Deleting_the_account_of_a_paid_user_warns_of_the_subscription_then_asks_once_more()
    {
        var app = await TestHost.App;
        // The user the app keeps, put back after: a later home page reads it (a subscription without a name stops its taps).
        var kept = await TestHost.Get<IOfflineService>().GetUserSubscriptionsAsync();
        await SetUser("crafting");
        try
        {
            await app.InvokeAsync(async () =>
            {
                var modals = Shell.Current.Navigation.ModalStack;
                var open = modals.Count; // what earlier tests left open
                var settings = ActivatorUtilities.CreateInstance<UserSettingsPageViewModel>(app.Services);
                await settings.InitializeAsync();
                await settings.DeleteAccountCommand.ExecuteAsync(null);
                var confirmation = (DeleteAccountConfirmationViewModel)Assert.IsType<DeleteAccountConfirmationView>(modals.Last()).BindingContext;
                Assert.True(confirmation.HasPurchasedSubscriptions);

                await confirmation.DeleteAccountCommand.ExecuteAsync(null);
                Assert.Equal(open + 1, modals.Count);
                var final = Assert.IsType<FinalDeleteAccountConfirmationPopup>(modals.Last());
                await ((FinalDeleteAccountConfirmationPopupViewModel)final.BindingContext).CancelCommand.ExecuteAsync(null);
                Assert.Equal(open, modals.Count);
            });
        }
        finally
        {
            await TestHost.Get<IOfflineService>().UpdateUserSubscriptionsAsync(kept);
        }
    }
}
