using SkiaSharp;
using ZXing.Common;

namespace quasaBex.QR.Models;

/// <summary>
/// PNG image sources for the QR preview and the stitch preview.
/// </summary>
public static class QRImageSource
{
    /// <summary>Pixels are ABGR, one per uint (red in the low byte), row by row.</summary>
    public static ImageSource FromAbgr(IReadOnlyList<uint> pixels, int width, int height)
    {
        using var bmp = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                var p = pixels[y * width + x];
                bmp.SetPixel(x, y, new SKColor((byte)p, (byte)(p >> 8), (byte)(p >> 16), (byte)(p >> 24)));
            }
        var png = bmp.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        return ImageSource.FromStream(() => new MemoryStream(png));
    }

    public static ImageSource FromBitMatrix(BitMatrix matrix)
    {
        var pixels = new uint[matrix.Width * matrix.Height];
        for (int y = 0; y < matrix.Height; y++)
            for (int x = 0; x < matrix.Width; x++)
                pixels[y * matrix.Width + x] = matrix[x, y] ? 0xFF000000 : 0xFFFFFFFF;
        return FromAbgr(pixels, matrix.Width, matrix.Height);
    }

    /// <summary>
    /// One cell per QR module, row by row, '0' dark and '1' light, plus the trailing null the stitch
    /// generator expects. The module size is read off the top-left finder pattern (7 modules wide).
    /// </summary>
    public static (uint nCol, uint nRow, char[] cells) ToModules(BitMatrix matrix)
    {
        var r = matrix.getEnclosingRectangle();
        int left = r[0], top = r[1], run = 0;
        while (left + run < matrix.Width && matrix[left + run, top]) run++;
        int m = Math.Max(1, run / 7), nCol = r[2] / m, nRow = r[3] / m;
        var cells = new char[nCol * nRow + 1];
        for (int y = 0; y < nRow; y++)
            for (int x = 0; x < nCol; x++)
                cells[y * nCol + x] = matrix[left + x * m + m / 2, top + y * m + m / 2] ? '0' : '1';
        return ((uint)nCol, (uint)nRow, cells);
    }
}
