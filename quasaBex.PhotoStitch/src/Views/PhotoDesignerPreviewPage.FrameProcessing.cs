/*
 * Turns a camera preview snapshot into an embroidery design and places its preview over the photo.
 * The snapshot is scaled onto a bitmap of at most 1000 pixels, and each pixel becomes a bit by
 * testing its red channel; this runs off the UI thread. The view model turns that bit matrix into
 * VP3 and VP4 file bytes, a preview image and design bounds in tenths of a millimetre. Those
 * bounds, padded and scaled to the container width, position stitchView in its AbsoluteLayout. The
 * _isGenerating flag drops any frame that arrives while another is still being processed.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;
using quasaBex.PhotoStitch.Models;
using quasaBex.PhotoStitch.ViewModels;
using SkiaSharp;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace quasaBex.PhotoStitch.Views;

public partial class PhotoDesignerPreviewPage : ContentPage, ICameraPreviewProcessor
{
    private static readonly SKColorFilter Grayscale = SKColorFilter.CreateColorMatrix(new[]
    {
        0.21f, 0.72f, 0.07f, 0, 0,
        0.21f, 0.72f, 0.07f, 0, 0,
        0.21f, 0.72f, 0.07f, 0, 0,
        0,      0,     0,    1, 0
    });

    /// <summary>
    /// Posts the view-model update to the main thread, so background frame code can call this.
    /// </summary>
    private void SetTakePhotoAvailable(bool state) => MainThread.BeginInvokeOnMainThread(() =>
    {
        ViewModel.IsTakePhotoAvailable = state;
    });

    /// <summary>
    /// Returns a new side-by-side bitmap holding the centre of bmp; the caller owns it and must
    /// dispose it.
    /// </summary>
    internal static SKBitmap MakeSquare(SKBitmap bmp)
    {
        // make it square
        var side = Math.Min(bmp.Width, bmp.Height);
        var square = new SKBitmap(side, side, bmp.ColorType, bmp.AlphaType);
        using var canvas = new SKCanvas(square);
        // Negative offsets centre the longer dimension; e.g. 1200×800 gives side 800, l = -200 and
        // t = 0, trimming 200 pixels from each side.
        float l = (side - bmp.Width) / 2f;
        float t = (side - bmp.Height) / 2f;
        canvas.DrawBitmap(bmp, l, t);
        return square;
    }

        async Task ProcessPreviewFrameInternal(SKImage snapshot)
        {
            // A frame that arrives while one is being processed is dropped, not queued.
            if (_isGenerating) return;
            _isGenerating = true;
            try
            {

            using var bmp = new SKBitmap(new SKImageInfo
            {
                AlphaType = snapshot.AlphaType,
                ColorSpace = snapshot.ColorSpace,
                ColorType = snapshot.ColorType,
                Height = Math.Min(snapshot.Width, 1000),
                Width = Math.Min(snapshot.Width, 1000),
            });
            using var canvas = new SKCanvas(bmp);
            // The destination rect scales the whole snapshot into bmp; e.g. a 4000-wide frame is
            // drawn 1000 pixels wide.
            canvas.DrawImage(snapshot, new SKRect(0, 0, bmp.Width, bmp.Height));

            // generate one from the snapshot
            IQRBitMatrix matrix = await Task.Run(() =>
            {
                IQRBitMatrix bitMatrix = new QRBitMatrix(bmp.Width, bmp.Height);
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        SKColor color = bmp.GetPixel(x, y);
                        // A pixel with red below 128 becomes true, so dark pixels form the design.
                        bitMatrix[x, y] = (color.Red < 128);
                    }
                }
                return bitMatrix;
            });
            var vp3vp4 = await ViewModel.GenerateStitchAndPreviewAsync(matrix);
            // With no result, the view is left as it is and the flag is cleared so the next frame
            // can run.
            if (Equals(vp3vp4, null))
            {
                _isGenerating = false;
                return;
            }

            // update view
            ViewModel.Vp4BytesInBase64 = vp3vp4.embroideryVP4FileBytesAsBase64String;
            ViewModel.Vp3BytesInBase64 = vp3vp4.embroideryVP3FileBytesAsBase64String;

            var sizeInMM = ViewModel.SelectedFilter.Algorithm.Parameters.LongestSideInMm;
            // The design bounds use tenths of a millimetre, so 100 mm becomes 1000.
            uint sizeInTenthMM = sizeInMM * 10u;

            // prepare the rect
            AbsoluteLayout.SetLayoutFlags(stitchView, AbsoluteLayoutFlags.None);
            // Pads the design by half a millimetre on each side.
            var rectLeftInTenthMM = vp3vp4.designLeftInTenthMM - 5d;
            var rectRightInTenthMM = vp3vp4.designRightInTenthMM + 5d;
            var rectTopInTenthMM = vp3vp4.designTopInTenthMM - 5d;
            var rectBottomInTenthMM = vp3vp4.designBottomInTenthMM + 5d;
            // Each value is a fraction of the longest side times the container width; e.g. a left
            // of 200 out of 1000 in a 400-wide container gives 80 before the offset.
            var rect = new Microsoft.Maui.Graphics.Rect(
                rectLeftInTenthMM / sizeInTenthMM * imageContainer.Width,
                rectTopInTenthMM / sizeInTenthMM * imageContainer.Width,
                (rectRightInTenthMM - rectLeftInTenthMM) / sizeInTenthMM * imageContainer.Width,
                (rectBottomInTenthMM - rectTopInTenthMM) / sizeInTenthMM * imageContainer.Width
                );
            rect = rect.Offset(imageContainer.Width * 0.5, imageContainer.Width * 0.5); // Offset by left+top border
            AbsoluteLayout.SetLayoutBounds(stitchView, rect);

            stitchView.Source = vp3vp4.stitchPreview;
            stitchView.Opacity = 1.0; 

            // retract view
            if (ViewModel.PhotoEditingMode == PhotoEditingModeEnum.Stitch)
            {
                // In Stitch mode the photo canvas fades out over 150 ms, leaving the stitch
                // preview visible.
                await canvasView.FadeTo(0.0, 150, Easing.CubicInOut);
            }
            }
            finally
            {
                // Clears the flag even when generation throws, so later frames are not blocked.
                _isGenerating = false;
            }
        }
}

internal static class SKImageExtensions
{
    /// <summary>
    /// Builds the new image from a temporary bitmap made from image, and disposes that bitmap on
    /// return.
    /// </summary>
    public static SKImage Clone(this SKImage image)
    {
        using var bmp = SKBitmap.FromImage(image);
        return SKImage.FromBitmap(bmp);
    }
}
