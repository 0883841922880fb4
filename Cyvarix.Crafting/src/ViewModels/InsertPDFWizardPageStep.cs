/*
 * PDF-insert wizard steps whose member names and values match those of InsertImageWizardPageStep.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum InsertPDFWizardPageStep
{
    InsertImageOptions = 0,
    InsertImagePrintAndCut = 1,
    InsertImagePenToPaths = 2,
    InsertImageRemoveBackground = 3,
    InsertImageCutToPaths = 4
}
