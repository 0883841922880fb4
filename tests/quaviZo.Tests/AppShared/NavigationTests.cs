using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Services;
using NavigationType = quasaBex.App.Shared.Services.NavigationType;

namespace quaviZo.Tests.AppShared;

public class NavigationTests
{
    /// <summary>
    /// Records every parameter set and hook call in order, so the test can check both what arrived
    /// and when.
    /// </summary>
    class Vm : INavigationParameterReceiver, INavigatedTo, INavigatedFrom
    {
        public List<Dictionary<string, object>> Received { get; } = new();
        public List<(string Hook, NavigationType Type)> Hooks { get; } = new();
        public Task OnNavigatedTo(Dictionary<string, object> parameters) { Received.Add(parameters); return Task.CompletedTask; }
        public Task OnNavigatedTo(NavigationType type) { Hooks.Add(("to", type)); return Task.CompletedTask; }
        public Task OnNavigatedFrom(NavigationType type) { Hooks.Add(("from", type)); return Task.CompletedTask; }
    }

    class NavTestPage : ContentPage
    {
        public Vm Vm { get; } = new();
        public NavTestPage() => BindingContext = Vm;
    }

    [Fact]
    public async Task Pushes_passes_parameters_shows_modal_and_goes_back_with_hooks()
    {
        var app = await TestHost.App;
        Routing.RegisterRoute(nameof(NavTestPage), typeof(NavTestPage));
        var nav = app.Services.GetRequiredService<INavigationService>();
        NavTestPage first = null, second = null;

        await app.InvokeAsync(async () =>
        {
            // Starts from the root so the pages below are only the ones this test pushes.
            await Shell.Current.Navigation.PopToRootAsync(); // from the pages other tests left shown
            await nav.NavigateAsync("/" + nameof(NavTestPage), new() { ["id"] = 7 });
            first = (NavTestPage)Shell.Current.CurrentPage;
            await nav.NavigateAsync(nameof(NavTestPage), new() { ["id"] = 8 });
            second = (NavTestPage)Shell.Current.CurrentPage;
            await nav.PushModalAsync(new ContentPage(), new() { ["modal"] = true });
            Assert.Single(nav.GetModalStack());
            // Parameters given when the modal is popped reach the page under it, the second one.
            await nav.PopModalAsync(new() { ["closed"] = "modal" });
            await nav.GoBackAsync();
        });

        // After going back, the first page is shown again under the root route.
        Assert.Equal("//DummyRootPage/NavTestPage", Shell.Current.CurrentState.Location.OriginalString);
        Assert.Same(first, Shell.Current.CurrentPage);
        Assert.Equal(7, first.Vm.Received[0]["id"]);
        Assert.Equal(8, second.Vm.Received[0]["id"]);
        Assert.Equal("modal", second.Vm.Received[1]["closed"]);
        Assert.Contains(("from", NavigationType.Pop), second.Vm.Hooks);
        // The first page gets "to" when pushed, "from" when the second is pushed over it, and "to"
        // again when that one is popped.
        Assert.Equal([("to", NavigationType.Push), ("from", NavigationType.Push), ("to", NavigationType.Pop)], first.Vm.Hooks);
    }
}
