using Cyvarix.Crafting.Services;
using Cyvarix.FabricStash.Views;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quaviZo.Tests.Server;

namespace quaviZo.Tests.FabricStash;

public class FabricListPageTests(StandIn server) : IClassFixture<StandIn>
{
    /// <summary>The fabric list page, reached by its route, lists the stash's fabrics as cards when it appears.</summary>
    [Fact]
    public async Task The_fabric_list_page_lists_the_stash_fabrics()
    {
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Flo", "Rist", "flo@test.local", "Secret#123", "Secret#123");
        Assert.True((await host.Get<IFabricStashService>().SaveFabricAsync(new Fabric { Name = "Linen", Color = "#FF996633", IsCustom = true })).IsValid);

        var app = TestHost.App.Result;
        await app.InvokeAsync(() => app.Services.GetRequiredService<INavigationService>().NavigateAsync(nameof(FabricListPage)));
        // Navigates back to the onboarding page whatever the outcome, so the shared app host
        // starts the next test from there.
        try
        {
            var page = Assert.IsType<FabricListPage>(Shell.Current.CurrentPage);
            await TestHost.Until(() => page.ViewModel.Fabrics.Count == 1);
            var card = await app.InvokeAsync(() =>
            {
                // A card is built from the item template and bound to the first fabric; its first
                // label must show the fabric's name.
                var view = (View)page.GetVisualTreeDescendants().OfType<CollectionView>().Single().ItemTemplate.CreateContent();
                view.BindingContext = page.ViewModel.Fabrics[0];
                return view.GetVisualTreeDescendants().OfType<Label>().First().Text;
            });
            Assert.Equal("Linen", card);
        }
        finally { await app.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage")); }
    }
}
