/*
 * Encodes text as a QR code module matrix with ZXing's QR writer, using UTF-8.
 */
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace quasaBex.QR.Models;

public class QRBitmapGenerator
{
    public static BitMatrix GenerateFromString(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            // Null or empty text yields a one-by-one matrix instead of an encoding attempt.
            return new BitMatrix(1);
        }
        var writer = new QRCodeWriter();
        var hints = new System.Collections.Generic.Dictionary<EncodeHintType, object>
        {
            { EncodeHintType.CHARACTER_SET, "UTF-8" }
        };

        return writer.encode(text, BarcodeFormat.QR_CODE, 100, 100, hints);


    }
}
