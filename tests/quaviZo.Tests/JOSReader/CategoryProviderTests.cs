using System.Reflection;
using System.Text;
using JOSReader;
using quasaBex.ProjectReader.Interfaces;

namespace quaviZo.Tests.JOSReader;

public class CategoryProviderTests
{
    // Serves the factory's embedded resources from strings, as the plug-in's assembly would.
    class ResourceAssembly(Dictionary<string, string> resources) : Assembly
    {
        public override Stream GetManifestResourceStream(string name)
            => resources.TryGetValue(name, out var s) ? new MemoryStream(Encoding.UTF8.GetBytes(s)) : null;
    }

    /// <summary>
    /// Category 2 has a name only in Swedish and no body.
    /// </summary>
    const string NamesBodies = """
        { "name": [ { "categoryId": "1", "iso639_1_value": [ ["de", "Nähen"], ["en", "Sewing"] ] },
                    { "categoryId": "2", "iso639_1_value": [ ["sv", "Kuddar"] ] } ],
          "body": [ { "categoryId": "1", "iso639_1_value": [ ["en", "All about sewing"] ] } ] }
        """;
    /// <summary>
    /// The root uses "category" and the child uses "categoryID"; p3 has no fabric list.
    /// </summary>
    const string Tree = """
        [ { "category": "1", "allowed_fabrics": ["cotton", "denim"], "kids": [
            { "categoryID": "2", "lastLevel": true, "kids": [
              { "projectID": "p1", "allowed_fabrics": ["cotton"] },
              { "projectID": "p2", "allowed_fabrics": ["denim", "silk"] },
              { "projectID": "p3" } ] } ] } ]
        """;
    /// <summary>
    /// A line break inside the name must read back as a single space: "Tote bag".
    /// </summary>
    const string ProjectsXml = """
        <projects><project identifier="p1"><name xml:lang="en">Tote
        bag</name><name xml:lang="de">Tasche</name></project></projects>
        """;

    static ICategoryProvider MakeProvider(string machine, bool fabricChoiceShouldBeEmpty = false)
    {
        var asm = new ResourceAssembly(new() { ["nb.json"] = NamesBodies, ["tree.json"] = Tree, ["projects.xml"] = ProjectsXml });
        var factory = CategoryProviderFactory.CreateOnEmbeddedResources(asm, [(machine, "nb.json")], [(machine, "tree.json")], "projects.xml");
        return factory.CreateProvider(machine, fabricChoiceShouldBeEmpty);
    }

    [Fact]
    public void BuildsCategoryTreeFromJson()
    {
        var provider = MakeProvider("m1");
        // The empty string asks for the top-level categories.
        var root = Assert.Single(provider.SubcategoriesForCategory(""));
        Assert.Equal("1", root.CategoryID);
        var sub = Assert.Single(provider.SubcategoriesForCategory("1"));
        Assert.True(sub.ContainsProjects);
        Assert.Equal(3, provider.LookupCategory("2").TotalProjectCount);
        Assert.Equal(["p1", "p2", "p3"], provider.GetAllProjects());
        // Category- and project-level lists merge, so each fabric appears once.
        Assert.Equal(["cotton", "denim", "silk"], provider.GetAllAllowedFabrics());
        var p1 = provider.LookupCategory("1").GetFilteredProjects(null).First();
        // No French name exists, so English is used.
        Assert.Equal("Tote bag", p1.GetName("fr"));
        Assert.Equal("Tasche", p1.GetName("de"));
        Assert.Null(provider.LookupCategory("9"));
    }

    /// <summary>
    /// Lookup order is the exact language, then English, then the first entry. An unknown category
    /// gives "", not null.
    /// </summary>
    [Theory]
    [InlineData("1", "de", "Nähen")]
    [InlineData("1", "fr", "Sewing")]
    [InlineData("2", "en", "Kuddar")]
    [InlineData("9", "en", "")]
    public void NameFallsBackToEnglishThenFirst(string category, string lang, string expected)
        => Assert.Equal(expected, MakeProvider("m2").NameOfCategory(category, lang));

    /// <summary>
    /// A null or empty fabric means no filter. Projects without a fabric list are always kept.
    /// </summary>
    [Theory]
    [InlineData(null, "p1 p2 p3")]
    [InlineData("", "p1 p2 p3")]
    [InlineData("cotton", "p1 p3")]
    [InlineData("silk", "p2 p3")]
    public void FabricFilterKeepsProjectsWithoutFabricList(string fabric, string expected)
        => Assert.Equal(expected, string.Join(" ", MakeProvider("m3").LookupCategory("2").GetFilteredProjects(fabric).Select(p => p.ProjectID)));

    [Fact]
    public void MachineWithoutFabricChoiceHasNoFabrics()
    {
        // With fabric choice turned off, both the provider's list and each project's list are
        // empty.
        var provider = MakeProvider("m4", fabricChoiceShouldBeEmpty: true);
        Assert.Empty(provider.GetAllAllowedFabrics());
        Assert.Empty(provider.LookupCategory("2").GetFilteredProjects(null).First().AllowedFabrics);
    }
}
