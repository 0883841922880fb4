/*
 * Numbers the insert-image wizard's steps with explicit values from zero to four.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum InsertImageWizardPageStep
{
    InsertImageOptions = 0,
    InsertImagePrintAndCut = 1,
    InsertImagePenToPaths = 2,
    InsertImageRemoveBackground = 3,
    InsertImageCutToPaths = 4,
}
