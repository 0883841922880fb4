using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using CommunityToolkit.Mvvm.Input;
using MauiHost;

namespace quaviZo.Tests.Server;

public class LibraryServerTests : StandInTest
{
    [Fact]
    public async Task Categories_and_search_are_served_and_the_page_tells_a_protected_design_is_refused()
    {
        var library = new RecordingHost().Get<ILibraryAPI>();
        await library.InitializeAsync();
        // Categories come as a tree: Animals holds Birds and Cats.
        var animals = (await library.GetAllCategories()).categories.Single(c => c.name == "Animals");
        Assert.Equal(["Birds", "Cats"], animals.categories.Select(c => c.name));

        // Searching by category ID 2 returns only Songbird.
        var birds = await library.SearchDesigns(new LibrarySearchRequest { Categories = [2] });
        Assert.Equal("Songbird", Assert.Single(birds.designs).name);
        // A text search for "bear" matches D1001 alone.
        Assert.Equal("D1001", Assert.Single((await library.SearchDesigns(new LibrarySearchRequest { SearchQuery = "bear" })).designs).sku);
        // Pages of two, newest first: the second page starts after the first two designs.
        Assert.Equal("D1003", Assert.Single((await library.SearchDesigns(new LibrarySearchRequest { PageSize = 2, PageNumber = 2 })).designs).sku);
        Assert.Equal(["Block Serif", "Script Sans"], (await library.SearchFonts(new FontsSearchRequest())).fonts.Select(f => f.name));

        // On the library page, opening a design not paid for is refused and the user is told why.
        var page = new RecordingHost().Get<CraftingMachineLibraryPageViewModel>();
        // The first load brings all three designs, and the wait includes IsBusy clearing.
        page.LoadMoreFiles();
        await TestHost.Until(() => page.LibraryFiles.Count == 3 && !page.IsBusy);
        page.SelectItemCommand.Execute(page.LibraryFiles.Single(f => f.Sku == "D1001"));
        // Opening runs on the app's thread, where the refusal alert is recorded.
        await TestHost.App.Result.InvokeAsync(() => ((IAsyncRelayCommand)page.OpenInCanvasCommand).ExecuteAsync(null));
        Assert.Contains(HeadlessPlatform.Alerts, a => a.Message == "Your current subscription level does not allow you to open this design");
    }
}
