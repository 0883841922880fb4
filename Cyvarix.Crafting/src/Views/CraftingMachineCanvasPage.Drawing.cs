/*
 * Draws the crafting canvas page's overlays and builds its desktop scrollbars. When multiply mode
 * is on, DrawMultiplyDuplicates clones each selected element flagged for multiply into a grid of
 * offsets, optionally mirroring alternate rows and columns, and draws the clones through the
 * shared drawable interface. The ruler, tool rectangles, document elements, grid, repeat guide
 * lines and tile guides each read their visibility flags and sizes from ViewModel, and scale
 * stroke widths by _displayDensity and DrawMatrix. MakeScrollbar measures the page's controls and
 * the document extent to size the thumbs in _scrollbarParams. ScrollbarDeltaHander then turns drag
 * deltas into new positions and rewrites ViewModel.DrawMatrix through a CraftingScrollbarMapper.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using CommunityToolkit.Maui.Core.Extensions;

using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

using Cyvarix.Crafting.ViewModels;

using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Helpers;

using CraftingDocumentNS;
using CraftingDocument = CraftingDocumentNS.CraftingDocument;
using static Cyvarix.Crafting.ViewModels.CraftingMachineCanvasPageViewModel;

using System.Runtime.CompilerServices;
using SkiaSharp.Extended.UI.Controls;
using Cyvarix.Crafting.Views.Modals;
using Color = Microsoft.Maui.Graphics.Color;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Views.Controls;
using MultiplySelectionEnum = Cyvarix.Crafting.ViewModels.MultiplySelectionEnum;

namespace Cyvarix.Crafting.Views
{
    public partial class CraftingMachineCanvasPage : ContentPage
    {
        /// <summary>
        /// Draws the multiply preview: each selected element with ForMultiply set is cloned once
        /// per grid slot, and each clone is drawn at its own offset. The clones are not added to
        /// the document.
        /// </summary>
        void DrawMultiplyDuplicates(SKCanvas canvas)
        {
            // The selection is copied with ToList before filtering, so the enumeration works on a
            // snapshot of SelectedObjectsAndGroups.
            var selectedItems = ViewModel.CraftingDocument.SelectedObjectsAndGroups.ToList().Where(m => m.ForMultiply).ToList();

            // Duplicates come from ICloneable.Clone, so each clone can be moved and re-transformed
            // without touching the original element.
            ICraftingDocumentElement cloneFn(ICraftingDocumentElement src) => (ICraftingDocumentElement)((ICloneable)src).Clone();


            if (selectedItems.Count() == 0)
            {
                return;
            }


            // If fill-mat mode is no longer eligible, multiply mode is switched off in the view
            // model as well as skipped for this frame.
            if (ViewModel.MultiplySelectionState == MultiplySelectionEnum.FillMat)
            {
                if (!ViewModel.isEligibleForFillMat())
                {
                    ViewModel.DisableMultiplyMode();
                    return;
                }
            }

            // Cleared only for FillMat. While true, the slot at row 0, column 0 is skipped,
            // because its offset is (0,0) and a clone there would sit exactly on the original
            // element.
            var startFromZero = true;
            
            // Draws one row (lastI) of ItemsToItreat clones. Offsets step by the gap size plus the
            // selection size. Example: verticalSize 5 and SelectionHeightInMm 20 give row 2 a posY
            // of 2*5 + 2*20 = 50.
            void infateHorizontalItems(
                int lastI, SKMatrix ctmElement, 
                ICraftingDocumentElement parentElement, ICraftingDocumentElement element, 
                SKMatrix ctmParent, int ItemsToItreat, 
                float verticalSize, float horizontalSize)
            {
                // With vertical mirroring, odd rows use verticalSize*(lastI+1) - 2*TransY, which
                // makes room for the flip applied below. Example: verticalSize 30, TransY 10 and
                // row 1 give 60 - 20 = 40.
                var posY = ViewModel.VerticalMirrorOn && (lastI) % 2 != 0
                    ? verticalSize * (lastI + 1) - (2 * ctmElement.TransY)
                    : lastI * verticalSize + lastI * (float)ViewModel.SelectionHeightInMm;

                
                for (int v = 0; v < ItemsToItreat; v++)
                {
                    if (lastI == 0 && v == 0 && startFromZero)
                    {
                       continue;
                    }


                    var posX = ViewModel.HorizontalMirrorOn && (v) % 2 != 0
                        ? horizontalSize * (v + 1) - (2 * ctmElement.TransX)
                        : v * horizontalSize + v * (float)ViewModel.SelectionWidthInMm;

                    // The clone gets the original's parent, so GetTotalMatrix composes the same
                    // parent chain as the original and the two totals differ only by the
                    // translation.
                    var clonedElement = cloneFn(element);
                    clonedElement.Parent = parentElement;

                    clonedElement.TranslateElement(posX, posY);

                    // Mirroring is applied to the clone's total matrix after translation, so each
                    // mirrored copy flips about its own translated origin.
                    var ctm = clonedElement.GetTotalMatrix();
                    // Horizontal flip for duplicate
                    if (ViewModel.HorizontalMirrorOn && (v) % 2 != 0)
                    {
                        ctm = FlipHorizontal(ctm);
                    }

                    // Vertical flip for duplicate
                    if (ViewModel.VerticalMirrorOn && (lastI) % 2 != 0)
                    {
                        ctm = FlipVertical(ctm);
                    }
                    // Turns the flipped total matrix back into a transform local to the parent:
                    // ctm is followed by the inverse of the parent's total matrix. The stored
                    // Transform therefore reproduces ctm once it is combined with the parent.
                    var minv = ctm.PostConcat(ctmParent.Invert());
                    clonedElement.Transform = CraftingMatrix.FromSKMatrix(minv);

                    // The clone is drawn with the flipped total matrix directly, not with a matrix
                    // recomputed from its new Transform.
                    DrawElementsForMultiply(canvas, ctm, clonedElement);
                }
            }

            // Counts are extra repeats beyond the first, so each row holds repeatCountX + 1 slots
            // and there are repeatCountY + 1 rows. BalanceItemsLocal is a trailing partial row
            // that only FillMat fills.
            int repeatCountX = 1;
            int repeatCountY = 1;
            int BalanceItemsLocal = 0;
            float VerticalSize = ViewModel.VerticalSize;
            float HorizontalSize = ViewModel.HorizontalSize;

            switch (ViewModel.MultiplySelectionState)
            {
                // With both counts 0 there is a single slot at (0,0), and it is skipped, so None
                // draws nothing.
                case MultiplySelectionEnum.None:
                    repeatCountX = 0;
                    repeatCountY = 0;
                    break;
                case MultiplySelectionEnum.Horizontal:
                    repeatCountX = ViewModel.HorizontalRepeats;
                    repeatCountY = 0;
                    break;
                case MultiplySelectionEnum.Vertical:
                    repeatCountY = ViewModel.VerticalRepeats;
                    repeatCountX = 0;
                    break;
                // Example: HorizontalRepeats 2 and VerticalRepeats 1 give 2 rows of 3 slots.
                // Skipping (0,0) leaves 5 clones.
                case MultiplySelectionEnum.Tiles:
                    repeatCountX = ViewModel.HorizontalRepeats;
                    repeatCountY = ViewModel.VerticalRepeats;
                    break;
                // In FillMat, both gaps become FillMatOffset and the (0,0) slot is drawn too, so
                // the grid offsets do not depend on VerticalSize and HorizontalSize.
                case MultiplySelectionEnum.FillMat:
                    var atLeastOneElementNotInsideMat = ViewModel.isEligibleForFillMat();
                    if (!atLeastOneElementNotInsideMat)
                    {
                        return;
                    }

                    repeatCountX = ViewModel.FillMatHorizontalRepeats;
                    repeatCountY = ViewModel.FillMatVerticalRepeats;
                    BalanceItemsLocal = ViewModel.BalanceItems;
                    startFromZero = false;
                    VerticalSize = ViewModel.FillMatOffset;
                    HorizontalSize = ViewModel.FillMatOffset;
                    break;
            }


            // Matrices are read from the original element once and reused for every slot. The
            // clones' translation and flips never feed back into later slots.
            foreach (var el in selectedItems)
            {
                var elementMatrix = el.GetTotalMatrix();
                var parent = el.Parent;
                var parentMatrix = parent.GetTotalMatrix();
                var lastI = 0;
                // After the loop, lastI equals repeatCountY + 1, which is the row just below the
                // full grid.
                for (int i = 0; i < repeatCountY + 1; i++)
                {
                    infateHorizontalItems(i, elementMatrix, parent, el, parentMatrix, repeatCountX + 1, VerticalSize, HorizontalSize);
                    lastI = i + 1;
                }
                // The trailing row holds BalanceItemsLocal clones. It is empty (0 items) in every
                // mode except FillMat.
                infateHorizontalItems(lastI, elementMatrix, parent, el, parentMatrix, BalanceItemsLocal, VerticalSize, HorizontalSize);
            }
        }


        /// <summary>
        /// Negates the linear terms of the x output (ScaleX and SkewX) while keeping TransX. Mapped
        /// x values are therefore mirrored about the vertical line through the matrix's translated
        /// origin.
        /// </summary>
        public SKMatrix FlipHorizontal(SKMatrix matrix)
        {
            // Flip horizontally
            return new SKMatrix(
                -matrix.ScaleX, -matrix.SkewX, matrix.TransX,
                matrix.SkewY, matrix.ScaleY, matrix.TransY,
                matrix.Persp0, matrix.Persp1, matrix.Persp2
            );
        }

        /// <summary>
        /// Negates the linear terms of the y output (SkewY and ScaleY) while keeping TransY. This
        /// mirrors mapped y values about the horizontal line through the translated origin.
        /// </summary>
        public SKMatrix FlipVertical(SKMatrix matrix)
        {
            // Flip vertically
            return new SKMatrix(
                matrix.ScaleX, matrix.SkewX, matrix.TransX,
                -matrix.SkewY, -matrix.ScaleY, matrix.TransY,
                matrix.Persp0, matrix.Persp1, matrix.Persp2
            );
        }

        /// <summary>
        /// UseForMultiply tells the drawable it is rendering a preview copy. Elements that are not
        /// ICraftingElementDrawable are silently not drawn.
        /// </summary>
        private void DrawElementsForMultiply(SKCanvas canvas, SKMatrix tr, ICraftingDocumentElement element)
        {
            var drawParams = new CanvasDrawParams { IsAntialiased = true, UseForMultiply = true };

            if (element is ICraftingElementDrawable drawable)
            {
                drawable.Draw(canvas, tr, drawParams);
            }
        }

        private void DrawMultiplyLines(SKCanvas canvas, SKMatrix mtx)
        {
        }

        /// <summary>
        /// Builds a fresh ruler each call, with the current display density, document transform and
        /// measurement units. DrawRuler and MakeScrollbar each get their own ruler.
        /// </summary>
        private CraftingCanvasRuler MakeRuler(SKCanvas canvas, SKMatrix mtx)
        {
            return new CraftingCanvasRuler
            {
                Canvas = canvas,
                MainDisplayDensity = (float)DeviceDisplay.MainDisplayInfo.Density,
                DocumentTransform = mtx,
                Units = ViewModel.MeasurementUnits
            };
        }

        /// <summary>
        /// With no selection, r stays the default empty rectangle, so the ruler gets a zero-size
        /// selection marker.
        /// </summary>
        private void DrawRuler(SKCanvas canvas, SKMatrix mtx)
        {
            if (ViewModel.IsRulerVisible)
            {
                CraftingCanvasRuler ruler = MakeRuler(canvas, mtx);
                var r = default(SKRect);

                if (SelectionRectangle != null)
                {
                    r = SelectionRectangle.Bounds;
                    ruler.Draw(ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, r);
                }
                else
                {
                    ruler.Draw(ViewModel.SvgCanvasWidth, ViewModel.SvgCanvasHeight, r);
                }
            }
        }

        /// <summary>
        /// Both tool modes outline the same RectForZoomToRect rectangle in document space: red for
        /// zoom-to-rectangle, blue for box select.
        /// </summary>
        private void DrawToolContent(SKCanvas canvas, SKMatrix mtx)
        {
            if (ViewModel?.CraftingTouchMode == CraftingTouchMode.zoomToRectangle)
            {
                // The auto-restore saves the canvas state and restores it on dispose, so SetMatrix
                // does not leak into later drawing.
                using (var _ = new SKAutoCanvasRestore(canvas, true))
                {
                    canvas.SetMatrix(mtx);
                    var r = ViewModel?.RectForZoomToRect();
                    if(r != null)
                    {
                        // The stroke is half of RealWorldMmAsDocumentUnit(), which keeps the
                        // outline width tied to that unit rather than to the zoom.
                        canvas.DrawRect(r.Value, new SKPaint { 
                            Style = SKPaintStyle.Stroke, 
                            Color = SKColors.Red, 
                            StrokeWidth = RealWorldMmAsDocumentUnit() * 0.5f });
                    }
                }
            }

            if (ViewModel?.CraftingTouchMode == CraftingTouchMode.boxSelect)
            {
                using (var _ = new SKAutoCanvasRestore(canvas, true))
                {
                    canvas.SetMatrix(mtx);
                    var r = ViewModel?.RectForZoomToRect();
                    if (r != null)
                    {
                        canvas.DrawRect(r.Value, new SKPaint
                        {
                            Style = SKPaintStyle.Stroke,
                            Color = SKColors.Blue,
                            StrokeWidth = RealWorldMmAsDocumentUnit() * 0.5f
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Draws the whole document through mtx, restoring the canvas matrix afterwards.
        /// </summary>
        private void DrawElements(SKCanvas canvas, SKMatrix mtx)
        {
            using (new SKAutoCanvasRestore(canvas, true))
            {
                canvas.SetMatrix(mtx);

                var drawParams = new CanvasDrawParams { IsAntialiased = true };
                // The draw parameters get a converter from canvas-view draw coordinates to
                // document coordinates, plus the display density, so elements can size
                // screen-relative details.
                drawParams.SetupUnitConversion(x => this.ViewModel.CanvasViewDrawCoordToDocument(x), _displayDensity);
                
                ViewModel?.CraftingDocument?.Draw(canvas, drawParams);
            }
        }

        private void LogPathElementProblems()
        {
            // Collects one line of SVG path data for each path element, followed by a tab-indented
            // XML dump for path elements that can write XML.
            var sb = new StringBuilder();

            foreach (var element in ViewModel?.CraftingDocument?.Elements)
            {
                if (element is ICraftingDocumentPathElement path) 
                {
                    sb.AppendLine($"svgPathData = {path.SvgPathData}");
                    if (path is ICraftingElementXml pathXml)
                    {
                        sb.AppendLine($"\txml = {pathXml.WriteXmlToString()}");
                    }
                }
            }
            Exception ex = null;
            // Throwing and catching at once leaves ex holding an exception whose stack trace and
            // message carry the collected text.
            try
            {
                throw new Exception($"LogPathElementProblems(..)\n{sb}");
            } catch (Exception e)
            {
                ex = e;
            }
            Task.Run(async () => { 
                await Task.Delay(MmToDmm);
                var m = ex;
                return false;
            });
        }

        /// <summary>
        /// Draws square grid lines every GridSizeInMm across the SVG canvas. The invalid colour is
        /// used while IsGridElementOutside is true.
        /// </summary>
        private void DrawGrid(SKCanvas canvas)
        {
            if (!ViewModel.IsGridVisible)
                return;

            var color = ViewModel.IsGridElementOutside ? ViewModel.InvalidGridColor.ToSKColor() : ViewModel.GridColor.ToSKColor();

            // Dividing by DrawMatrix.ScaleX cancels the zoom when lines are drawn through that
            // matrix, so the on-screen width stays fixed as the view zooms.
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = color,
                StrokeWidth = 0.944882f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
                IsAntialias = true
            };

            var canvasHeight = ViewModel.SvgCanvasHeight;
            var canvasWidth = ViewModel.SvgCanvasWidth;
            var step = ViewModel.GridSizeInMm;

            // Stepping stops at the last multiple of step that fits. Example: width 305 and step
            // 10 put the last line at 300.
            for (float x = 0; x <= canvasWidth; x += step)
                canvas.DrawLine(x, 0, x, canvasHeight, paint);

            for (float y = 0; y <= canvasHeight; y += step)
                canvas.DrawLine(0, y, canvasWidth, y, paint);

            // The right and bottom edges are drawn explicitly because the stepped loops can stop
            // short of them, as in the 305 example.
            canvas.DrawLine(canvasWidth, 0, canvasWidth, canvasHeight, paint);
            canvas.DrawLine(0, canvasHeight, canvasWidth, canvasHeight, paint);
        }

        /// <summary>
        /// Despite the name, draws vertical guide lines: a thick pair at x = 0 and x =
        /// HorizontalSize, then thin lines at each multiple of the step.
        /// </summary>
        private void DrawHorizontalLines(SKCanvas canvas)
        {
            if (!ViewModel.HorizontalLinesVisible)
                return;

            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(0, 0, 255),
                StrokeWidth = 3.779528f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
                IsAntialias = true
            };

            var canvasHeight = ViewModel.SvgCanvasHeight;
            int horizontalRepeats = ViewModel.HorizontalRepeats;
            float horizontalStep = ViewModel.HorizontalSize;

            canvas.DrawLine(0, 0, 0, canvasHeight, paint);
            canvas.DrawLine(horizontalStep, 0, horizontalStep, canvasHeight, paint);

            var paintHelpers = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(0, 0, 255),
                StrokeWidth = 0.944882f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
                IsAntialias = true
            };

            // Example: step 50 and 3 repeats give thin lines at 50, 100 and 150. The line at 50
            // lies over the thick one drawn above.
            for (int i = 1; i <= horizontalRepeats; i++)
            {
                float xPos = i * horizontalStep;
                canvas.DrawLine(xPos, 0, xPos, canvasHeight, paintHelpers);
            }
        }

        /// <summary>
        /// Despite the name, draws horizontal guides: a thick pair at y = 0 and y = VerticalSize,
        /// then a thin line at each of VerticalRepeats multiples of the step.
        /// </summary>
        private void DrawVerticalLines(SKCanvas canvas)
        {
            if (!ViewModel.VerticalLinesVisible)
                return;

            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(0, 0, 255),
                StrokeWidth = 3.779528f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
                IsAntialias = true
            };

            var canvasWidth = ViewModel.SvgCanvasWidth;
            int verticalRepeats = ViewModel.VerticalRepeats;
            float verticalStep = ViewModel.VerticalSize;
            canvas.DrawLine(0, 0, canvasWidth, 0, paint);
            canvas.DrawLine(0, verticalStep, canvasWidth, verticalStep, paint);
           

            var paintHelpers = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(0, 0, 255),
                StrokeWidth = 0.944882f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
                IsAntialias = true
            };

            for (int i = 1; i <= verticalRepeats; i++)
            {
                float yPos = i * verticalStep;
                canvas.DrawLine(0, yPos, canvasWidth, yPos, paintHelpers);
            }
        }

        /// <summary>
        /// Outlines the first tile with thick lines, then draws thin tile boundaries across a block
        /// of repeats × step in each direction.
        /// </summary>
        private void DrawTiles(SKCanvas canvas)
        {
            if (!ViewModel.TilesVisible)
                return;

            // Fill style does not matter here: Skia's DrawLine always strokes, so the lines below
            // use this paint's stroke width.
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = new SKColor(0, 0, 255),
                StrokeWidth = 3.779528f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Round,
                IsAntialias = true
            };

            int tilesRepeatsHorizontal = ViewModel.HorizontalRepeats;
            var tilesHorizontalStepSize = ViewModel.HorizontalSize;
            int tilesRepeatsVertical = ViewModel.VerticalRepeats;
            var tilesVerticalStepSize = ViewModel.VerticalSize;
            float svgCanvasHeight = tilesRepeatsVertical * tilesVerticalStepSize;
            float svgCanvasWidth = tilesRepeatsHorizontal * tilesHorizontalStepSize;

            // border
            canvas.DrawLine(0, 0, 0, tilesVerticalStepSize, paint);
            canvas.DrawLine(0, 0, tilesHorizontalStepSize, 0, paint);
            canvas.DrawLine(0, tilesVerticalStepSize, tilesHorizontalStepSize, tilesVerticalStepSize, paint);
            canvas.DrawLine(tilesHorizontalStepSize, 0, tilesHorizontalStepSize, tilesVerticalStepSize, paint);

            var paintHelpers = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = new SKColor(0, 0, 255),
                StrokeWidth = 0.944882f * _displayDensity / ViewModel.DrawMatrix.ScaleX,
                StrokeCap = SKStrokeCap.Butt,
                StrokeJoin = SKStrokeJoin.Miter,
                IsAntialias = true
            };

            // vertical
            for (int i = 1; i <= tilesRepeatsHorizontal; i++)
            {
                float xPos = i * tilesHorizontalStepSize;
                canvas.DrawLine(xPos, 0, xPos, svgCanvasHeight, paintHelpers);
            }
            // horizontal
            for (int i = 1; i <= tilesRepeatsVertical; i++)
            {
                float yPos = i * tilesVerticalStepSize;
                canvas.DrawLine(0, yPos, svgCanvasWidth, yPos, paintHelpers);
            }
            // border
            canvas.DrawLine(0, 0, svgCanvasWidth, 0, paintHelpers);
            canvas.DrawLine(0, 0, 0, svgCanvasHeight, paintHelpers);
        }


        /// <summary>
        /// Argument order is (lo, hi, val). When lo exceeds hi, the first check wins and lo is
        /// returned.
        /// </summary>
        static float Clamp(float lo, float hi, float val)
        {
            if (val < lo)
                return lo;

            if (val > hi)
                return hi;

            return val;
        }

        /// <summary>
        /// Only requests a repaint of the canvas view, and does nothing before CanvasView exists.
        /// </summary>
        private void BumpScrollbar()
        {
            if (CanvasView == null)
                return;

            CanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Builds a scrollbar for the current frame. It measures the canvas, panel, toolbar and
        /// filmstrip positions relative to the canvas view, then writes the thumb sizes into
        /// _scrollbarParams.
        /// </summary>
        private CraftingScrollbar MakeScrollbar(
            SKCanvas canvas,
            SKMatrix mtx
        )
        {
            CraftingCanvasRuler ruler = null;
            
            // The ruler is handed to the scrollbar only while it is visible; otherwise the
            // scrollbar gets null.
            if (ViewModel?.IsRulerVisible ?? false)
            {
                ruler = MakeRuler(canvas, mtx);
            }

            CraftingScrollbar craftingScrollbarLocal = new CraftingScrollbar(ruler, _scrollbarParams);
            craftingScrollbarLocal.IsPanelOpen = rightPanelPlaceholder.IsVisible;
            craftingScrollbarLocal.IsFilmstripExpanded = ViewModel?.ShowFilmStrip ?? false;

            // GetAbsolutePosition returns a tuple used here as left, top, right and bottom.
            // Subtracting the canvas's own left or top makes every offset relative to the canvas.
            var offsetCanvasY = GetAbsolutePosition(CanvasView).Item2;
            
            craftingScrollbarLocal.FilmstripTopInDips = GetAbsolutePosition(FilmStripControl).Item2 - offsetCanvasY;

            craftingScrollbarLocal.BottomInDips = GetAbsolutePosition(CanvasView).Item4 - GetAbsolutePosition(CanvasView).Item2;
            craftingScrollbarLocal.RightInDips = GetAbsolutePosition(CanvasView).Item3 - GetAbsolutePosition(CanvasView).Item1;
            craftingScrollbarLocal.RightInsidePanelInDips = GetAbsolutePosition(rightPanelPlaceholder).Item1 - GetAbsolutePosition(CanvasView).Item1;
            
            craftingScrollbarLocal.ToolbarLeftInDips = GetAbsolutePosition(toolBar).Item3 - GetAbsolutePosition(CanvasView).Item1;
            craftingScrollbarLocal.ToolbarTopInDips = GetAbsolutePosition(topLeftBar).Item4 - offsetCanvasY;
            
            craftingScrollbarLocal.FilmstripRightEdgeInDips = GetAbsolutePosition(FilmStripControl).Item3 - GetAbsolutePosition(CanvasView).Item1;

            craftingScrollbarLocal.ScrollFillColor = SKColors.Transparent;
            
            craftingScrollbarLocal.ThumbFillColor = AppColors.PrimaryTextColor.ToSKColor().WithAlpha(76);

            craftingScrollbarLocal.ThumbStrokeColor = AppColors.GetColor("EmbroideryHighlightTextColor").ToSKColor().WithAlpha(76);

            var mapper = MakeScrollbarMapper(ViewModel, mtx, CanvasView, craftingScrollbarLocal);
            // The mapper's document rectangle, including its padding, is scaled to pixels and
            // compared with the view rectangle to decide whether each axis needs a scroller.
            var docExtentXPixels = (mapper.Doc.x2 - mapper.Doc.x1) * mtx.ScaleX;
            var docExtentYPixels = (mapper.Doc.y2 - mapper.Doc.y1) * mtx.ScaleY;

            var viewExtentXPixels = mapper.View.x2 - mapper.View.x1;
            var viewExtentYPixels = mapper.View.y2 - mapper.View.y1;

            craftingScrollbarLocal.HasHorizontalScroller = docExtentXPixels > viewExtentXPixels;
            craftingScrollbarLocal.HasVerticalScroller = docExtentYPixels > viewExtentYPixels;



            var maxThumbSizePercent = 0.98f;


            var pixelPerCm = (float)DeviceDisplay.MainDisplayInfo.Density;
            // The minimum thumb length is 32 × display density pixels. Dividing it by the track
            // length expresses it as a fraction of the track.
            var minPixelsForScrollControls = 32 * pixelPerCm;
            var (x0, y0) = craftingScrollbarLocal.ThumbTrackersSpace(CanvasView);
            var minThumbSizeForPixelsX = minPixelsForScrollControls / x0;
            var minThumbSizeForPixelsY = minPixelsForScrollControls / y0;

            // Thumb size is 0.98 times the visible share. Example: a 2000 px document in a 1000 px
            // view gives 0.49. A 20000 px document gives 0.049, which is raised to the minimum
            // fraction, for example 64/800 = 0.08. Axes without a scroller get 0.1.
            _scrollbarParams.xsize = craftingScrollbarLocal.HasHorizontalScroller
                ? Clamp(minThumbSizeForPixelsX, maxThumbSizePercent,
                maxThumbSizePercent / (docExtentXPixels / viewExtentXPixels))
                : 0.1f;

            _scrollbarParams.ysize = craftingScrollbarLocal.HasVerticalScroller
                ? Clamp(minThumbSizeForPixelsY, maxThumbSizePercent,
                maxThumbSizePercent / (docExtentYPixels / viewExtentYPixels))
                : 0.1f;

            // The second clamp caps cases where the minimum exceeds 0.98. Example: 64 px over a 50
            // px track gives 1.28, which the first Clamp returns as lo; this clamp reduces it to
            // 0.98.
            _scrollbarParams.xsize = Clamp(0.01f, maxThumbSizePercent, _scrollbarParams.xsize);
            _scrollbarParams.ysize = Clamp(0.01f, maxThumbSizePercent, _scrollbarParams.ysize);

            return craftingScrollbarLocal;
        }

        /// <summary>
        /// The document rectangle is the SVG canvas padded by 10 document units on every side.
        /// Example: a 300×200 canvas maps -10..310 by -10..210 onto the scrollbar's pixel
        /// rectangle.
        /// </summary>
        private static CraftingScrollbarMapper MakeScrollbarMapper(CraftingMachineCanvasPageViewModel ViewModel, SKMatrix mtx, SKCanvasView CanvasView, CraftingScrollbar lastScrollbar)
        {
            var docExtra = 10f;
            var craftingScrollbarLocal = lastScrollbar;
            var scrollRectLocal = craftingScrollbarLocal.Rect(CanvasView);

            // Make the mapper
            var m = new CraftingScrollbarMapper(
                mtx,
                new CraftingScrollbarMapper.Rect
                {
                    x1 = -docExtra,
                    y1 = -docExtra,
                    x2 = ViewModel.SvgCanvasWidth + docExtra,
                    y2 = ViewModel.SvgCanvasHeight + docExtra
                },
                new CraftingScrollbarMapper.Rect
                {
                    x1 = scrollRectLocal.leftPx,
                    y1 = scrollRectLocal.topPx,
                    x2 = scrollRectLocal.rightPx,
                    y2 = scrollRectLocal.bottomPx
                });
            return m;
        }

        /// <summary>
        /// Turns a drag delta in document units into a thumb position change. Only the scrollbar
        /// under the pointer moves, with horizontal checked first, and null is returned when the
        /// pointer is over neither.
        /// </summary>
        private ScrollbarParams ScrollbarDeltaHander(float x, float y, (bool isMouseOverVerticalScrollbar, bool isMouseOverHorizontalScrollbar) sb, ScrollbarParams _scrollbarParams, CraftingScrollbar craftingScrollbar, SKCanvasView CanvasView, CraftingMachineCanvasPageViewModel ViewModel)
        {
            // This local Clamp hides the static one and keeps the same argument order.
            float Clamp(float lo, float hi, float val)
            {
                return Math.Min(hi, Math.Max(lo, val));
            }

            // Example: x = 5 at ScaleX 4 is 20 px. At 0.001 of the track per pixel, xpos grows by
            // 0.02 and is then held within 0 to 1.
            float d_x_Px = x * ViewModel.DrawMatrix.ScaleX;
            float d_y_Px = y * ViewModel.DrawMatrix.ScaleY;

            float dxPx = d_x_Px;
            float dyPx = d_y_Px;

            var (newscrollPositionPerPixelX, newscrollPositionPerPixelY) = craftingScrollbar.PixelsToPercentageMappings(CanvasView);

            if (sb.isMouseOverHorizontalScrollbar)
            {
                var dxDelta = dxPx * newscrollPositionPerPixelX;
                {
                    _scrollbarParams.xpos = Clamp(0, 1, _scrollbarParams.xpos + dxDelta);
                    RecalculateMatrixAndRedraw(true, craftingScrollbar, ViewModel, CanvasView, _scrollbarParams);
                    return _scrollbarParams;
                }
            }
            else if (sb.isMouseOverVerticalScrollbar)
            {
                var dyDelta = dyPx * newscrollPositionPerPixelY;
                {
                    _scrollbarParams.ypos = Clamp(0, 1, _scrollbarParams.ypos + dyDelta);
                    RecalculateMatrixAndRedraw(false, craftingScrollbar, ViewModel, CanvasView, _scrollbarParams);
                    return _scrollbarParams;
                }
            }

            return null;
        }

        /// <summary>
        /// Recomputes DrawMatrix from the current thumb positions. Only the scrolled axis's
        /// translation is taken from the new matrix; the other axis keeps its previous translation.
        /// </summary>
        private static void RecalculateMatrixAndRedraw(bool xScrollNotY, CraftingScrollbar craftingScrollbar, CraftingMachineCanvasPageViewModel ViewModel, SKCanvasView CanvasView, ScrollbarParams _scrollbarParams)
        {
            var (tx, ty) = CalculateMatrixTranslationDifference(ViewModel, CanvasView);
            var ctm = ViewModel.DrawMatrix;
            // The translation difference is passed negated, as the offset the mapper applies when
            // building the new matrix from xpos and ypos.
            var (_, nm) = MakeScrollbarMapper(ViewModel, ctm, CanvasView, craftingScrollbar).CalculateNewMatrix(_scrollbarParams.xpos, _scrollbarParams.ypos, -tx, -ty);
            var prev = ViewModel.DrawMatrix;
            if (xScrollNotY)
            {
                nm.TransY = prev.TransY;
                ViewModel.DrawMatrix = nm;
            }
            else
            {
                nm.TransX = prev.TransX;
                ViewModel.DrawMatrix = nm;
            }
            CanvasView.InvalidateSurface();
        }

        /// <summary>
        /// Scrollbars exist only on Mac Catalyst and WinUI. On other platforms _lastScrollbar is
        /// cleared so no earlier scrollbar lingers.
        /// </summary>
        private bool MakeScrollbarIfDesktop(SKCanvas canvas, SKMatrix mtx, out CraftingScrollbar sbOut)
        {
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
            {
                _lastScrollbar = MakeScrollbar(canvas, mtx);
                sbOut = _lastScrollbar;
                return true;
            }
            _lastScrollbar = null;
            sbOut = null;
            return false;
        }
    }

}
