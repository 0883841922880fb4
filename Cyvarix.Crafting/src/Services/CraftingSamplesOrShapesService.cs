using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Maui.Storage;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// The sample designs (.ccm) and shapes (.svg, their path data) that ship inside this assembly as
/// resources "Cyvarix.Crafting.Resources.Samples.*" and "Cyvarix.Crafting.Resources.Shapes.*"; an
/// item's file path is its resource name. As they ship with the app there is nothing to download.
/// </summary>
public class CraftingSamplesOrShapesService : ICraftingSamplesOrShapesService
{
    const string SamplesPrefix = "Cyvarix.Crafting.Resources.Samples.";
    const string ShapesPrefix = "Cyvarix.Crafting.Resources.Shapes.";

    public string FolderPath => Path.Combine(FileSystem.AppDataDirectory, "samples-and-shapes");

    public async IAsyncEnumerable<CraftingDownloaderStage> DownloadAndUpdate()
    {
        await System.Threading.Tasks.Task.CompletedTask;
        yield return CraftingDownloaderStage.downloadNotNeeded;
    }

    public IEnumerable<CraftingSampleOrShapeItem> EnumerateItems()
    {
        var assembly = typeof(CraftingSamplesOrShapesService).Assembly;
        foreach (var name in assembly.GetManifestResourceNames().OrderBy(n => n))
        {
            if (name.StartsWith(SamplesPrefix) && name.EndsWith(".ccm"))
                yield return new CraftingSampleOrShapeItem(name, CraftingSampleOrShapeItem.EItemType.sample, null, ItemName(name, SamplesPrefix));
            else if (name.StartsWith(ShapesPrefix) && name.EndsWith(".svg"))
                yield return new CraftingSampleOrShapeItem(name, CraftingSampleOrShapeItem.EItemType.shape, PathData(assembly, name), ItemName(name, ShapesPrefix));
        }
    }

    static string ItemName(string resourceName, string prefix) => Path.GetFileNameWithoutExtension(resourceName.Substring(prefix.Length));

    static string[] PathData(Assembly assembly, string resourceName)
    {
        using var reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)!);
        return Regex.Matches(reader.ReadToEnd(), "<path[^>]*\\sd=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
    }
}
