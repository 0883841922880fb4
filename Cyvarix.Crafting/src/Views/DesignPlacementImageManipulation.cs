/*
 * Renders a user-placed image into a flat JPEG sized to the selected hoop. ComputeMatrix builds a
 * perspective matrix that takes the four corner points on the canvas view onto a rectangle of the
 * export size. ProcessImage sizes the output from the hoop, draws the bitmap letterboxed into the
 * canvas view size through that matrix, writes the JPEG, and hands its path to the Preview
 * command.
 */
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Storage;
using SkiaSharp;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views;

public sealed class DesignPlacementImageManipulation
{
    public required SKPoint[] _points { get; init; }
    public required (float width, float height) canvasViewSize { get; init; }

    /// <summary>
    /// Only the view's current CanvasSize is copied into canvasViewSize; the view itself is not
    /// kept.
    /// </summary>
    public required SKCanvasView canvasView
    {
        init
        {
            canvasViewSize = (
                (float)value.CanvasSize.Width,
                (float)value.CanvasSize.Height
            );
        }
    }
    public required SKBitmap _image { get; init; }
    public required int _imagew { get; init; }
    public required int _imageh { get; init; }

    private static SKMatrix ComputeMatrix(
        SKSize size,
        SKPoint ptUL,
        SKPoint ptUR,
        SKPoint ptLL,
        SKPoint ptLR
    )
    {
        SKMatrix sizematrix = SKMatrix.CreateScale(
            1 / size.Width,
            1 / size.Height
        );
        // Affine map from the unit square onto the parallelogram spanned by UL, UR and LL; it
        // ignores LR.
        SKMatrix unsquared = new()
        {
            ScaleX = ptUR.X - ptUL.X,
            SkewY = ptUR.Y - ptUL.Y,
            SkewX = ptLL.X - ptUL.X,
            ScaleY = ptLL.Y - ptUL.Y,
            TransX = ptUL.X,
            TransY = ptUL.Y,
            Persp2 = 1,
        };

        // LR is pulled back into unit-square coordinates (x, y); for a true parallelogram these
        // are (1, 1).
        unsquared.TryInvert(out SKMatrix invert);
        SKPoint p4 = invert.MapPoint(ptLR);
        float det = p4.X;
        float div = p4.Y;
        float square1 = det / (det + div - 1);
        float square2 = div / (det + div - 1);
        // Projective map of the unit square that keeps (0,0), (1,0) and (0,1) and sends (1,1) to
        // (x, y). With x = y = 1 both factors are 1 and the perspective terms are 0, so it is the
        // identity.
        SKMatrix squarematrix = new()
        {
            ScaleX = square1,
            ScaleY = square2,
            Persp0 = square1 - 1,
            Persp1 = square2 - 1,
            Persp2 = 1,
        };

        SKMatrix toplaced = SKMatrix.Identity;

        // Output pixels go to the unit square, then through the perspective fix, then onto the
        // canvas quad; the inverse therefore maps canvas points to output pixels, as SetMatrix
        // needs.
        toplaced = toplaced.PostConcat(sizematrix);
        toplaced = toplaced.PostConcat(squarematrix);
        toplaced = toplaced.PostConcat(unsquared);

        return toplaced.Invert();
    }

    public enum ProcessImageResult
    {
        Success_MethodExecuted,
        Error_NoHoopSelected,
    }

    public ProcessImageResult ProcessImage(
        Hoop? SelectedHoop,
        IAsyncRelayCommand<string?> Preview,
        string? tempJpegFilePath = null
    )
    {
        float multiplier;

        // Returns before any drawing or file write.
        if (SelectedHoop == null)
        {
            return ProcessImageResult.Error_NoHoopSelected;
        }

        // About 6 pixels per millimetre, lowered so the longer side stays within 2000 pixels. A
        // 400×200 mm hoop gives 2400 > 2000, so the multiplier becomes 6 × 2000 / 2400 = 5 and the
        // output is 2000×1000.
        var maTempImageSize = 2000f;
        multiplier = 6f;

        float[] mms = new[]
        {
            SelectedHoop.WidthInMillimeter,
            SelectedHoop.HeightInMillimeter,
        }
            .OrderBy(x => x)
            .ToArray();
        float minmm = mms[0],
            maxmm = mms[1];
        if (maxmm * multiplier > maTempImageSize)
        {
            multiplier *= maTempImageSize / (maxmm * multiplier);
        }

        // Compute the size needed to export
        SKSize size = new(
            SelectedHoop.WidthInMillimeter * multiplier,
            SelectedHoop.HeightInMillimeter * multiplier
        );

        // The points are read clockwise: 0 upper-left, 1 upper-right, 2 lower-right, 3 lower-left.
        SKMatrix matrix = ComputeMatrix(size, _points[0], _points[1], _points[3], _points[2]);

        using SKSurface surface = SKSurface.Create(
            new SKImageInfo
            {
                Width = (int)size.Width,
                Height = (int)size.Height,
                ColorType = SKImageInfo.PlatformColorType,
                AlphaType = SKAlphaType.Premul,
            }
        );
        // Create the canvas
        SKCanvas canvas = surface.Canvas;
        // Apply the transformation matrix
        canvas.SetMatrix(matrix);
        // Draw the bitmap onto the surface
        float cvw = canvasViewSize.width,
            cvh = canvasViewSize.height;
        // Aspect fit centred in the view. A 2000×1000 image in a 1000×800 view gives scale 0.5, a
        // 1000×500 rectangle and offsets 0 and 150.
        float scale = Math.Min(cvw / _imagew, cvh / _imageh);
        float newwidth = _imagew * scale,
            newheight = _imageh * scale;
        float leftoffset = (cvw - newwidth) / 2;
        float topoffset = (cvh - newheight) / 2;
        canvas.DrawBitmap(
            _image,
            new SKRect(leftoffset, topoffset, newwidth + leftoffset, newheight + topoffset),
            new() { IsAntialias = true, FilterQuality = SKFilterQuality.High }
        );
        // Create an image to copy the canvas image
        // Save to bytes
        SKData outputdata = surface
            .Snapshot(new SKRectI(0, 0, (int)size.Width, (int)size.Height))
            .Encode(SKEncodedImageFormat.Jpeg, 75);
        // Create a temporary path if one is not already given
        tempJpegFilePath ??= Path.Combine(FileSystem.CacheDirectory, Path.GetRandomFileName());
        // The file is fully written and closed before Preview runs, so the command reads complete
        // data.
        using var filestream = File.OpenWrite(tempJpegFilePath);
        using var stream = outputdata.AsStream();
        stream.CopyTo(filestream);
        stream.Close();
        filestream.Flush();
        filestream.Close();

        Preview.Execute(tempJpegFilePath);

        return ProcessImageResult.Success_MethodExecuted;
    }
}
