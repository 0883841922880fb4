/*
 * Lists the available crafting fonts and can rescan them. It also refreshes the fonts feature and
 * the fonts subscription asynchronously.
 */
using SkiaSharp;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface ICraftingFontProvider
{
    ICollection<CraftingFont> GetFonts();

    void ReenumerateFonts();

    Task UpdateCraftingFontsFeature();

    Task UpdateFontsSubscription();
}
