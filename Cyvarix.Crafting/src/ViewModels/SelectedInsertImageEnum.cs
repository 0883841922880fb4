/*
 * Insert-image option choices, with None as the zero default.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum SelectedInsertImageEnum
{
    None,
    PrintAndCut,
    Print,
    BackgroudnGuide,
    CutToPaths,
    PenToPaths,
    RemoveBackground,
    PDFAndCut,
    CaptureMatGuide
}
