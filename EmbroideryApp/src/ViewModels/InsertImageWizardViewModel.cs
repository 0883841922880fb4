/*
 * Enumerations naming the insert-image wizard's page steps, the chosen insert mode and the kind of
 * file being inserted.
 */
using EmbroideryApp.Models;

namespace EmbroideryApp.ViewModels;

public enum InsertImageWizardPageStep
{
    InsertImageOptions,
    InsertImagePrintAndCut,
    InsertImagePenToPaths,
    InsertImageRemoveBackground,
    InsertImageCutToPaths
}

/// <summary>
/// None has the value 0, so it is what an unset field of this type holds.
/// </summary>
public enum SelectedInsertImageEnum
{
    None,
    PrintAndCut,
    Print,
    BackgroudnGuide,
    CutToPaths,
    PenToPaths,
    RemoveBackground,
    PDFAndCut
}

public enum InsertImageFileType
{
    None,
    SVG,
    PNG,
    JPG,
    PDF,
    RASTERIMAGE,
    EMBEDDEDSVG
}
