using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace quaviZo.Tests.Server;

public class FabricStashServerTests : StandInTest
{
    [Fact]
    public async Task Fabrics_are_listed_added_updated_deleted_and_restored()
    {
        var host = new RecordingHost();
        // The stash is per user, so the host signs up first.
        await host.Get<IApi>().RegisterAsync("Fay", "Brick", "fay@test.local", "Secret#123", "Secret#123");
        var stash = host.Get<IFabricStashService>();
        // A new user has no custom fabrics, yet the fabric types still come from the server.
        Assert.Empty(await stash.GetCustomFabricsAsync());
        Assert.NotEmpty(await stash.GetFabricsTypesAsync());

        var added = await stash.SaveFabricAsync(new Fabric { Name = "Denim", Color = "#FF336699", IsCustom = true });
        Assert.True(added.IsValid);
        // The ID is given on the first save. Saving again with it updates the same fabric, so
        // Single finds one, renamed.
        var id = added.Data.ID;
        Assert.NotNull(id);
        added.Data.Name = "Dark denim";
        Assert.True((await stash.SaveFabricAsync(added.Data)).IsValid);
        // allowCache is true, yet the new name shows, so saving refreshes the cached list.
        Assert.Equal("Dark denim", Assert.Single(await stash.GetCustomFabricsAsync(allowCache: true)).Name);

        Assert.True(await stash.DeleteCustomFabricAsync(id));
        Assert.Empty(await stash.GetCustomFabricsAsync(allowCache: true));
        // A deleted fabric keeps its ID in the deleted list, and restoring it by that ID brings it
        // back.
        Assert.Equal(id, Assert.Single((await stash.GetDeletedFabricsAsync()).Data).ID);

        Assert.True(await stash.RestoreFabricAsync(id));
        Assert.Equal(id, Assert.Single(await stash.GetCustomFabricsAsync(allowCache: true)).ID);
    }
}
