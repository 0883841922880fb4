/*
 * Holds mutable scrollbar position and size values with defaults, plus page sizes in millimetres.
 */
using Cyvarix.Crafting.ViewModels;
using SkiaSharp;

namespace Cyvarix.Crafting.Views;

class ScrollbarParams
{
    #region internal Properties

    internal float xpos { get; set; } = 1.0f;
    internal float xsize { get; set; } = 0.6f;
    internal float ypos { get; set; } = 1.0f;
    internal float ysize { get; set; } = 0.2f;

    /// <summary>
    /// Both page sizes are a fixed 10, whatever the other properties hold.
    /// </summary>
    internal float xpage_mm
    {
        get => 10f;
    }

    internal float ypage_mm
    {
        get => 10f;
    }
    #endregion
}
