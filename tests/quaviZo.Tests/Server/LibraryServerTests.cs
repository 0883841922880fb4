using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.Services;

namespace quaviZo.Tests.Server;

public class LibraryServerTests(StandIn server) : IClassFixture<StandIn>
{
    [Fact]
    public async Task Categories_and_search_are_served_and_a_protected_design_is_refused()
    {
        var library = new RecordingHost().Get<ILibraryAPI>();
        await library.InitializeAsync();
        var animals = (await library.GetAllCategories()).categories.Single(c => c.name == "Animals");
        Assert.Equal(["Birds", "Cats"], animals.categories.Select(c => c.name));

        var birds = await library.SearchDesigns(new LibrarySearchRequest { Categories = [2] });
        Assert.Equal("Songbird", Assert.Single(birds.designs).name);
        Assert.Equal("D1001", Assert.Single((await library.SearchDesigns(new LibrarySearchRequest { SearchQuery = "bear" })).designs).sku);
        Assert.Equal(["Block Serif", "Script Sans"], (await library.SearchFonts(new FontsSearchRequest())).fonts.Select(f => f.name));

        var (result, file) = await library.GetLibraryDRMFile("D1001", false);
        Assert.Equal(GetLibraryDRMResult.forbidden, result);
        Assert.Null(file.FileBytes);
    }
}
