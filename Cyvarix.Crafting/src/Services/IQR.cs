/*
 * Builds a QR stitch creation JSON string from a bit matrix and stitch options. It also extracts a
 * preview image from the result JSON.
 */
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Services;

public interface IQR
{
    string SetupQRStitchCreationStringJSON(IQRBitMatrix bitMatrix, int stitchEffects, int coloursOptions, int blockSizeInTenthOfMM, int stitchAngle);
    ImageSource ExtractDesignPreviewImage(string resultJSON);
}
