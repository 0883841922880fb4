using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Crafting;

/// <summary>The jobs of the account pages' view models (subscription, deleting the account), on the user the app keeps offline.</summary>
public class AccountPagesJobTests
{
    static Task SetUser(params string[] paidFeatures) => TestHost.Get<IOfflineService>().UpdateUserSubscriptionsAsync(new User
    {
        PurchasedSubscriptions = paidFeatures.Length == 0 ? [] : [new() { SubscribedDate = DateTime.Now.AddDays(-2), ExpirationDate = DateTime.Now.AddDays(30), Access = paidFeatures }],
    });

    [Fact]
    public async Task Job1_subscription_page_shows_the_unpaid_user_on_Basic_and_a_purchase_through_the_store_stand_in_fails()
    {
        await SetUser();
        var store = new InAppPurchaseServiceUnpaid();
        string failed = null;
        store.OnPurchaseFailed += (product, _) => failed = product;
        var vm = ActivatorUtilities.CreateInstance<SubscriptionPageViewModel>(new RecordingHost().Services, store);
        await TestHost.Until(() => vm.ActivePlan == "Basic");
        Assert.False(vm.IsSubscribed);
        Assert.Equal("Buy", vm.PurchaseText);

        vm.SelectPlanCommand.Execute("Elite");
        await TestHost.Until(() => vm.IsEliteSelected && !vm.IsEssentialSelected);
        vm.PurchaseCommand.Execute(null);
        await TestHost.Until(() => failed == "620151296");
        await TestHost.Until(() => !vm.IsBusy);
        Assert.False(vm.IsSubscribed);
    }

    [Fact]
    public async Task Job2_deleting_the_account_of_a_paid_user_warns_of_the_subscription_then_asks_once_more()
    {
        await SetUser("crafting");
        var app = await TestHost.App;
        await app.InvokeAsync(async () =>
        {
            var modals = Shell.Current.Navigation.ModalStack;
            var settings = ActivatorUtilities.CreateInstance<UserSettingsPageViewModel>(app.Services);
            await settings.InitializeAsync();
            await settings.DeleteAccountCommand.ExecuteAsync(null);
            var confirmation = (DeleteAccountConfirmationViewModel)Assert.IsType<DeleteAccountConfirmationView>(modals.Last()).BindingContext;
            Assert.True(confirmation.HasPurchasedSubscriptions);

            await confirmation.DeleteAccountCommand.ExecuteAsync(null);
            var final = Assert.IsType<FinalDeleteAccountConfirmationPopup>(Assert.Single(modals));
            await ((FinalDeleteAccountConfirmationPopupViewModel)final.BindingContext).CancelCommand.ExecuteAsync(null);
            Assert.Empty(modals);
        });
    }
}
