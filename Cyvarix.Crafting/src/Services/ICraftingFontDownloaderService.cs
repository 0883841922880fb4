/*
 * Downloads crafting fonts into CraftingFontLocation and streams CraftingDownloaderStage values as
 * it works.
 */
using System.Collections.Generic;

namespace Cyvarix.Crafting.Services;

public interface ICraftingFontDownloaderService
{
    string CraftingFontLocation { get; }

    IAsyncEnumerable<CraftingDownloaderStage> DownloadAndUpdate();

}
