using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views.Controls;
using Cyvarix.Crafting.Views.Controls.Vault_Library;
using Cyvarix.Crafting.Views.Controls.VaultLibrary;
using Cyvarix.Crafting.Views.Modals;
using MauiHost;
using Microsoft.Maui.Controls.Internals;
using Mopups.Interfaces;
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
    public async Task The_vault_page_lists_the_uploaded_files_as_cards_and_a_tapped_card_is_renamed_and_deleted()
    {
        var host = new RecordingHost();
        await host.Get<IApi>().RegisterAsync("Vera", "Ult", "vera@test.local", "Secret#123", "Secret#123");
        var recent = host.Get<IRecentFilesService>();
        var id = Guid.NewGuid().ToString("N");
        File.WriteAllText(recent.SaveAutoSaveFile("Fern", DateTime.Now, id), "<ccm version='1.0' width='300mm' height='300mm'><path d='M0,0 L10,0 L10,10 Z'/></ccm>");
        Assert.True(recent.MoveToRecentFilesFolder(id));
        // The app's own synchronization, whose guard keeps out the runs the app starts itself (a connectivity change, the
        // recent files' timer): a second one of the host's would upload the file again beside them. A run already going
        // answers false, so the test's run comes once it is over.
        await TestHost.Until(() => UiThread.Current.InvokeAsync(() => TestHost.Get<IVaultSynchronizeService>().SynchronizeOnDemandAsync()));

        var page = await Open<CraftingMachineVaultPage>(nameof(CraftingMachineVaultPage));
        var app = TestHost.App.Result;
        var vm = (CraftingMachineVaultPageViewModel)page.BindingContext;
        var vault = host.Get<IVault2API>();
        await vault.InitializeAsync();
        // A card as the user sees it: the title its label shows.
        Task<FileCard> Card(string title) => app.InvokeAsync(() => page.GetVisualTreeDescendants().OfType<FileCard>().SingleOrDefault(c =>
            c.GetVisualTreeDescendants().OfType<Label>().Single(l => l.AutomationId == "automation_UnselectedCard_Title_Label_filecard").Text == title));
        try
        {
            await TestHost.Until(async () => await Card("Fern") != null);

            // A tap on the card selects it (its tap waits 250 ms for a second one) and shows the preview.
            var card = await Card("Fern");
            await app.InvokeAsync(() => { TestHost.Tap(card); return 0; });
            await TestHost.Until(() => vm.SelectedFile is { Title: "Fern", IsSelected: true } && vm.IsPreviewVisible);

            // Rename, answering its prompt: the card and the vault on the server have the new name.
            HeadlessPlatform.AnswerAlert = request => request.Arguments is PromptArguments ? "Fern leaf" : HeadlessPlatform.Dismissed(request);
            await app.InvokeAsync(() => { vm.RenameCommand.Execute(null); return 0; });
            await TestHost.Until(async () => await Card("Fern leaf") != null);
            Assert.Equal("Fern leaf", Assert.Single((await vault.PerformSearch()).results).name);

            // Delete, pressing Yes in its confirmation: the card is gone, here and on the server.
            await app.InvokeAsync(() => { vm.DeleteCommand.Execute(null); return 0; });
            var popups = TestHost.Get<IPopupNavigation>();
            await TestHost.Until(() => popups.PopupStack.LastOrDefault() is DeleteConfrimationModal);
            await app.InvokeAsync(() => { ((IButtonController)popups.PopupStack.Last().GetVisualTreeDescendants().OfType<Button>().Single(b => b.AutomationId == "automation_ok_btn_deleteconfirmation")).SendClicked(); return 0; });
            await TestHost.Until(async () => vm.VaultFiles.Count == 0 && !vm.IsPreviewVisible && await app.InvokeAsync(() => !page.GetVisualTreeDescendants().OfType<FileCard>().Any()));
            Assert.Empty((await vault.PerformSearch()).results);
        }
        finally
        {
            HeadlessPlatform.AnswerAlert = HeadlessPlatform.Dismissed;
            await Back();
        }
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

            // The category as the user taps it in the left panel's node view.
            await TestHost.App.Result.InvokeAsync(() =>
            {
                TestHost.Tap(page.GetVisualTreeDescendants().OfType<LibraryPanelNodeView>().Single()
                    .GetVisualTreeDescendants().OfType<Border>().Single(b => b.BindingContext is CategoryNodeModel { name: "Animals" }));
                return 0;
            });
            await TestHost.Until(() => vm.LibraryFiles?.Count == 2);
        }
        finally { await Back(); }
    }

    [Fact]
    public async Task A_search_in_a_category_keeps_to_it_and_clearing_the_search_brings_the_category_back()
    {
        var page = await Open<CraftingMachineLibraryPage>(nameof(CraftingMachineLibraryPage));
        try
        {
            var vm = (CraftingMachineLibraryPageViewModel)page.BindingContext;
            var app = TestHost.App.Result;
            string Skus() => string.Join(",", (vm.LibraryFiles ?? []).Select(f => f.Sku).OrderBy(s => s));
            await TestHost.Until(() => vm.LibraryFiles?.Count == 3 && vm.CategoryNodeList?.Count > 1 && !vm.IsBusy);
            await app.InvokeAsync(() => vm.LeftPanelNodeSelected(vm.CategoryNodeList.Single(n => n.name == "Animals")));
            await TestHost.Until(() => Skus() == "D1001,D1002");

            // What the search entry does on each change of its text: "o" in Animals is the Songbird, not the Rose Border of Flowers.
            await app.InvokeAsync(() => { vm.SearchText = "o"; vm.TextChangedCommand.Execute(null); return 0; });
            await TestHost.Until(() => !vm.IsBusy && Skus() == "D1002");
            await app.InvokeAsync(() => { vm.SearchText = ""; vm.TextChangedCommand.Execute(null); return 0; });
            await TestHost.Until(() => !vm.IsBusy && Skus() == "D1001,D1002");
        }
        finally { await Back(); }
    }
}
