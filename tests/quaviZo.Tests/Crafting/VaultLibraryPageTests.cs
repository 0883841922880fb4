using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views.Controls.Vault_Library;
using Cyvarix.Crafting.Views.Controls.VaultLibrary;
using quasaBex.App.Shared.Services;
using quaviZo.Tests.Server;

namespace quaviZo.Tests.Crafting;

/// <summary>The vault and library pages as the app opens them, against the server stand-in.</summary>
public class VaultLibraryPageTests(StandIn server) : IClassFixture<StandIn>
{
    static async Task<T> Open<T>(string route) where T : Page
    {
        var app = await TestHost.App;
        await app.InvokeAsync(() => app.Services.GetRequiredService<INavigationService>().NavigateAsync(route));
        return Assert.IsType<T>(Shell.Current.CurrentPage);
    }

    static Task Back() => TestHost.App.Result.InvokeAsync(() => Shell.Current.GoToAsync("//DummyRootPage/SewnetOnboardingPage"));

    [Fact]
    public async Task The_vault_page_lists_the_uploaded_files_as_cards()
    {
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Vera", "Ult", "vera@test.local", "Secret#123", "Secret#123");
        var recent = host.Get<IRecentFilesService>();
        var id = Guid.NewGuid().ToString("N");
        File.WriteAllText(recent.SaveAutoSaveFile("Fern", DateTime.Now, id), "<ccm version='1.0' width='300mm' height='300mm'><path d='M0,0 L10,0 L10,10 Z'/></ccm>");
        Assert.True(recent.MoveToRecentFilesFolder(id));
        Assert.True(await host.Get<IVaultSynchronizeService>().SynchronizeOnDemandAsync());

        var page = await Open<CraftingMachineVaultPage>(nameof(CraftingMachineVaultPage));
        try { await TestHost.Until(() => TestHost.App.Result.InvokeAsync(() => page.GetVisualTreeDescendants().OfType<VaultFilePreviewView>().Any(v => v.BindingContext is FileCardViewModel { Title: "Fern" }))); }
        finally { await Back(); }
    }

    [Fact]
    public async Task The_library_opens_with_its_first_designs_and_categories_and_a_category_filters_them()
    {
        var page = await Open<CraftingMachineLibraryPage>(nameof(CraftingMachineLibraryPage));
        try
        {
            var vm = (CraftingMachineLibraryPageViewModel)page.BindingContext;
            await TestHost.Until(() => vm.LibraryFiles?.Count == 3 && vm.CategoryNodeList?.Count > 1 && !vm.IsBusy);
            Assert.Contains(vm.CategoryNodeList, n => n.name == "Animals");

            await vm.LeftPanelNodeSelected(vm.CategoryNodeList.Single(n => n.name == "Animals"));
            await TestHost.Until(() => vm.LibraryFiles?.Count == 2);
        }
        finally { await Back(); }
    }
}
