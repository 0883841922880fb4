using SkiaSharp;
using Microsoft.Maui.Graphics;

namespace CraftingDocumentNS;

public struct CanvasDrawParams
{
    public bool IsAntialiased;
    public CraftingDocumentRGB? MaterialColorToDraw;
    public (Func<float, float> dipsMultiplier, Func<float, float> unitsMultiplier)? UnitConversion;
    public float? MinimumStrokeWidthInDips;
    public CraftingUsage? UsageToDraw;
    public float MaterialSizeWidthInMm;
    public bool UseForMultiply;
    public bool RemoveFillForCutPaths;
    public bool DrawSingleOutline;
    public bool UsedForBorder;
    public CraftingDocumentRGB? OutlineStrokeColor;
}

public enum EVectorFormat
{
    ccm,
    svg,
    eccm,
    /// <summary>
    /// no format, no export. For instance for 'user' color space.
    /// </summary>
    none,
}

public enum EPltMode
{
    /// <summary>
    /// CyreRa internal unit [0.5mm] e.g. 40mm => 80
    /// </summary>
    cyreRa = 0,
    /// <summary>
    /// HPGL unit [0.025mm] e.g. 40mm => 40/0.025mm = 1600
    /// </summary>
    hpgl,
    /// <summary>
    /// re-use HPGL unit [0.025mm] e.g. 40mm => 40mm
    /// </summary>
    hpglMm,
}

public enum ExtractPathsStatus
{
    ok,
    failed_no_valid_paths_found,
}

public enum FillRule
{
    nonzero,
    evenodd,
}

public enum ECCMError
{
    ok,
    wrongEccmVersion,
    fileIsCorrupted,
    keyNotAvailable,
}
