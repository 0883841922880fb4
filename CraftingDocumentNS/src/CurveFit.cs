using SkiaSharp;

namespace CraftingDocumentNS;

public enum CraftingGuideColor
{
    Red,
    Yellow,
    Green,
    Cyan,
    Blue,
    Magenta,
}

public enum CraftingPathType
{
    print,
    pen,
    cut,
    perforated_cut,
    score,
    engrave,
    deboss,
    guide,
    capturematguide, Image, Text, Curve, Border, Notch, Drag, CutOrScore, fill, Render
}

public enum CraftingElementType
{
    group,
    embeddedSvg,
    image,
    root,
    path,
    lettering,
    unknown,
    capturematguide, BackgroundColor, BackgroundImage
}

public enum CraftingUsage
{
    cutting,
    printing,
    /// <summary>
    /// A design that cannot be cut, but instead is a guide
    /// </summary>
    guide,

    /// <summary>
    /// A design that cannot be cut, but instead is a guide
    /// </summary>
    capturematguide,
    none, smart, Quilt, marking, etch, StichType, Reference, Measurement, fill, FromHToHPocket, Art, Path, Material, NonMaterial
}
