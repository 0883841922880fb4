/*
 * Downloads sample or shape items into FolderPath, reports each stage, and enumerates the items
 * present.
 */
using System.Collections.Generic;

namespace Cyvarix.Crafting.Services;

public interface ICraftingSamplesOrShapesService
{
    string FolderPath { get; }

    IAsyncEnumerable<CraftingDownloaderStage> DownloadAndUpdate();
    IEnumerable<CraftingSampleOrShapeItem> EnumerateItems();
}
