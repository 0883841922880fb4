/*
 * Image file kinds for insertion, with None as the zero default.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum InsertImageFileType
{
    None = 0,
    SVG = 1,
    PNG = 2,
    JPG = 3,
    PDF = 4,
    RASTERIMAGE = 5,
    EMBEDDEDSVG = 6
}
