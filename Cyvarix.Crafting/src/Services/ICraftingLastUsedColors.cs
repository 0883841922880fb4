/*
 * Records RGB colors as byte tuples and returns the n most recent of them.
 */
using System.Collections.Generic;

namespace Cyvarix.Crafting.Services;

public interface ICraftingLastUsedColors
{
    IEnumerable<(byte r, byte g, byte b)> GetMostRecentColors(int n);
    void AddColor((byte r, byte g, byte b) color);
}
