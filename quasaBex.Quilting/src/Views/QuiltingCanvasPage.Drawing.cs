using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using SkiaSharp;

namespace quasaBex.Quilting.Views;

/// <summary>
/// The drawing of the quilt: its parts, the fabric texture, the selection and the zoom/pan helpers.
/// </summary>
public partial class QuiltingCanvasPage
{
    /// <summary>
    /// Fallback fills for a part with no fabric colour or with a colour that does not parse.
    /// </summary>
    private static readonly SKColor DefaultBlockColor = SKColors.WhiteSmoke, DefaultSashingColor = SKColors.LightGray, DefaultBorderColor = SKColors.DarkGray;

    /// <summary>Draws every part of the quilt in quilt units (the canvas is already translated and scaled).</summary>
    private void DrawQuiltArea(SKCanvas canvas, float scale, float paddingX, float paddingY, SKPaint strokePaint, SKSurface surface)
    {
        using var fill = new SKPaint { Style = SKPaintStyle.Fill, IsAntialias = true };
        foreach (var area in ViewModel.QuiltProjectData.QuiltAreas)
        {
            var rect = area.Rect;
            // Only a block without a fabric and with patches is drawn patch by patch. A fabric on
            // the block covers it with one flat fill.
            if (area.Type == QuiltAreaItemType.Block && area.Fabric is null && area.Block?.QuiltBlock?.Patches.Count > 0)
            {
                // Save and Restore keep this block's rotation and flips from reaching the next
                // part.
                canvas.Save();
                // Patches are in block units; rotation and flips turn them about the block's centre.
                canvas.Translate(rect.MidX, rect.MidY);
                canvas.RotateDegrees(area.Placement?.Rotation ?? 0);
                canvas.Scale(area.Placement?.FlipHorizontal == true ? -1 : 1, area.Placement?.FlipVertical == true ? -1 : 1);
                // Shifts back by half the size so patch point (0,0) lands on the block's top-left
                // corner. For example, point (0.5, 0.5) lands on the centre, which is where the
                // rotation turns.
                canvas.Translate(-rect.Width / 2, -rect.Height / 2);
                foreach (var patch in area.Block.QuiltBlock.Patches)
                {
                    using var path = new SKPath();
                    // Patch points are fractions of the block, scaled here to its width and
                    // height.
                    path.AddPoly(patch.Points.Select(p => new SKPoint(p.X * rect.Width, p.Y * rect.Height)).ToArray());
                    fill.Color = ParseColor(patch.Color, DefaultBlockColor);
                    canvas.DrawPath(path, fill);
                    canvas.DrawPath(path, strokePaint);
                }
                canvas.Restore();
                continue;
            }
            fill.Color = ParseColor(area.Fabric?.Color, area.Type switch
            {
                QuiltAreaItemType.Sashing => DefaultSashingColor,
                QuiltAreaItemType.Border => DefaultBorderColor,
                _ => DefaultBlockColor,
            });
            // Fill first, then the outline, so the stroke stays on top.
            canvas.DrawRect(rect, fill);
            canvas.DrawRect(rect, strokePaint);
        }
    }

    /// <summary>
    /// A null or unparsable colour string gives the fallback.
    /// </summary>
    private static SKColor ParseColor(string color, SKColor fallback) => color is not null && SKColor.TryParse(color, out var parsed) ? parsed : fallback;

    /// <summary>A small woven pattern laid lightly over the fabrics.</summary>
    private void CreateShaderWithTexture()
    {
        // A 4 x 4 checkerboard: where x + y is even the cell is black at alpha 16 of 255 (about
        // 6%), and the other cells stay clear.
        using var bitmap = new SKBitmap(4, 4);
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 4; y++)
                bitmap.SetPixel(x, y, (x + y) % 2 == 0 ? new SKColor(0, 0, 0, 16) : SKColors.Transparent);
        // Repeat tiling both ways fills a rectangle of any size with the pattern.
        _textureShader = SKShader.CreateBitmap(bitmap, SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
    }

    /// <summary>Lays the texture over the quilt; the texture size follows the resolution of the zoom level.</summary>
    private void DrawTextureOnCanvas(SKCanvas canvas, float textureWidth, float textureHeight, float paddingX, float paddingY, float quiltWidth, float quiltHeight, float scale)
    {
        // Nothing is drawn without a shader or with a zero or negative texture size.
        if (_textureShader is null || textureWidth <= 0 || textureHeight <= 0)
            return;
        // The rect is in quilt units on the scaled canvas. Scaling the shader by 1/scale keeps
        // each texture pixel one screen pixel wide at every zoom. At scale 4 it would otherwise
        // cover 4.
        using var paint = new SKPaint { Shader = _textureShader.WithLocalMatrix(SKMatrix.CreateScale(1 / scale, 1 / scale)) };
        canvas.DrawRect(new SKRect(0, 0, quiltWidth, quiltHeight), paint);
    }

    private void DrawSelectedArea(SKCanvas canvas)
    {
        // The width is in quilt units, so dividing by _scale keeps it at 3 * _strokeThickness + 2
        // screen pixels. For example, thickness 1 at scale 2 gives 2.5 units, which is 5 pixels.
        using var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.DodgerBlue, StrokeWidth = 3 * _strokeThickness / _scale + 2 / _scale, IsAntialias = true };
        foreach (var item in ViewModel.SelectedQuiltAreas)
            canvas.DrawRect(item.QuiltArea.Rect, paint);
    }

    /// <summary>The rubber band of the box selection, in view pixels.</summary>
    private void DrawBoxSelect(SKCanvas canvas)
    {
        if (!_isBoxSelectionStarted)
            return;
        canvas.Save();
        // ResetMatrix drops zoom and pan so the band is drawn in view pixels. Restore brings them
        // back for later drawing.
        canvas.ResetMatrix();
        using var paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.DodgerBlue, StrokeWidth = 1, PathEffect = SKPathEffect.CreateDash([6, 4], 0) };
        // Min and Abs give a positive rect whichever way the drag went.
        canvas.DrawRect(SKRect.Create(Math.Min(_boxSelectStartPointX, _boxSelectEndPointX), Math.Min(_boxSelectStartPointY, _boxSelectEndPonitY),
            Math.Abs(_boxSelectEndPointX - _boxSelectStartPointX), Math.Abs(_boxSelectEndPonitY - _boxSelectStartPointY)), paint);
        canvas.Restore();
    }

    /// <summary>A view point in quilt units.</summary>
    private SKPoint GetQuiltCoordinates(float x, float y) => new((x - _paddingX) / _scale, (y - _paddingY) / _scale);

    private void EnablePanning(float x, float y)
    {
        _isPanning = true;
        ViewModel.IsPanEnabled = true;
        // Pan deltas build up here. UpdatePaddingOnPan moves the quilt by what has built up since
        // its last call.
        _panCenterX += x;
        _panCenterY += y;
        CanvasView.InvalidateSurface();
    }

    /// <summary>Moves the quilt by the pan made since the last paint.</summary>
    private void UpdatePaddingOnPan()
    {
        // Only the change since the backups is applied, so no delta is applied twice. For example,
        // a centre of 30 with a backup of 10 moves the padding by 20.
        _paddingX += _panCenterX - _panCenterXBackUp;
        _paddingY += _panCenterY - _panCenterYBackUp;
        _panCenterXBackUp = _panCenterX;
        _panCenterYBackUp = _panCenterY;
    }

    private void ShowZoomPercentage() => ViewModel.ZoomPercentageDisplay = $"{ViewModel.ZoomDisplayPercentage}%";

    /// <summary>Zooms so that the selected parts (or those in the zoom rectangle) fill the canvas.</summary>
    private void ZoomtoSelectionOnBlocks(int canvasHeight, int canvasWidth)
    {
        // Parts from the zoom rectangle are used only while it is Selected and caught any.
        // Otherwise the current selection decides.
        var areas = ViewModel.ZoomToRectangleStatus == ZoomSelectionStatus.Selected && _zoomedRectQuiltAreas?.Count > 0
            ? _zoomedRectQuiltAreas.Select(a => a.QuiltArea.Rect) : ViewModel.SelectedQuiltAreas.Select(a => a.QuiltArea.Rect);
        // With nothing to zoom to, the zoom and both status flags stay as they are.
        if (!areas.Any())
            return;
        // The union is the smallest box around every chosen part.
        var bounds = areas.Aggregate(SKRect.Union);
        _centerXSelection = bounds.MidX;
        _centerYSelection = bounds.MidY;
        // fit shows the whole quilt (100%) and selectionFit shows just the bounds, so their ratio
        // is the zoom percent. If width decides both, a 200-unit quilt and a 50-unit selection
        // give 400%. A single-point selection gives infinity, which MaxZoomLevel caps.
        float fit = Math.Min((canvasWidth - 2 * _paddingDefault) / _quiltWidth, (canvasHeight - 2 * _paddingDefault) / _quiltHeight);
        float selectionFit = Math.Min((canvasWidth - 2 * _paddingDefault) / bounds.Width, (canvasHeight - 2 * _paddingDefault) / bounds.Height);
        ViewModel.ZoomPercentage = Math.Min(ViewModel.MaxZoomLevel, 100 * selectionFit / fit);
        ViewModel.IsZoomEnabled = true;
        // Both zoom modes end once the zoom is set.
        ViewModel.ZoomToSelectionStatus = ViewModel.ZoomToRectangleStatus = ZoomSelectionStatus.Inactive;
    }

    /// <summary>Keeps the snapshot as the quilt's thumbnail (base64).</summary>
    private void QuiltCanvasSnapshot(SKSurface surface)
    {
        using var image = surface.Snapshot();
        // Formats Skia cannot encode (the default one) fall back to PNG.
        using var data = image.Encode(_snapshotFormat, 100) ?? image.Encode(SKEncodedImageFormat.Png, 100);
        // If neither encoding works, the thumbnail and preview image keep their previous values.
        if (data is null)
            return;
        // The bytes are copied out once, so the stream factory can hand out a fresh stream each
        // time the image loads.
        var bytes = data.ToArray();
        Constants.ImageSourceFinal = ImageSource.FromStream(() => new MemoryStream(bytes));
        // Without a project file the snapshot is only shown, not stored.
        if (ViewModel.ProjectFile is not null)
            ViewModel.ProjectFile.Header.Thumbnail = Convert.ToBase64String(bytes);
    }

    private object CreateTopMenuItemEntry() => CreateSideMenuButton();

    private DataTemplate CreateLeftMenuButtonTemplate() => new(CreateSideMenuButton);

    private void MenuItemSizeChanged(object sender, EventArgs e)
    {
        // Zero heights during layout are skipped so they do not overwrite the bound height.
        if (sender is View { Height: > 0 } view)
            ViewModel.MenuButtonHeight = view.Height;
    }
}
