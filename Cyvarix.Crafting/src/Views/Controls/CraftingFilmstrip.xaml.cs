/*
 * A horizontal filmstrip control that auto-scrolls its collection on request from the page view
 * model and draws each item by fitting a crafting element into that item's Skia surface. It also
 * raises a coach-mark event positioned at the frame's top-right corner. When the binding context
 * is set, the view model receives the Scroll and StopScroll delegates. Scroll keeps looping until
 * StopScroll, or on Mac Catalyst the scroll handler, clears the shared scrollEnabled flag.
 * Coach-mark positions are recomputed on every size change and again before each messenger-driven
 * index change.
 */
using CraftingDocumentNS;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Microsoft.Maui.Devices;
using Cyvarix.Crafting.Models;
using CommunityToolkit.Mvvm.Messaging;

namespace Cyvarix.Crafting.Views.Controls;
public partial class CraftingFilmstrip : Frame
{
    /// <summary>
    /// Each step moves scrollOffset pixels and then waits fpsFactor milliseconds, so 20 px every 40
    /// ms is roughly 500 px per second.
    /// </summary>
    private int scrollOffset = 20;
    private int fpsFactor = 40;

    private double filmstripCoachmarkPosX;
    private double filmstripCoachmarkPosY;

    /// <summary>
    /// scrollEnabled tells the loop in Scroll to keep going, while scrolling stops a second loop
    /// from starting.
    /// </summary>
    bool scrollEnabled = false;
    bool scrolling = false;

    public event EventHandler<CoachMarksIndexChangedEventArgs>? FilmstripCoachMarkIndexChanged;

    public CraftingFilmstrip()
    {
        InitializeComponent();
        RegisterMessengers();

        filmstripFrame.SizeChanged += FilmstripFrame_SizeChanged;
        
        if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
        {
            // Only Mac Catalyst subscribes, so on other platforms reaching the end does not stop
            // the loop.
            collection.Scrolled += ScrollView_Scrolled;
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        if (BindingContext is ViewModels.CraftingMachineCanvasPageViewModel viewModel)
        {
            viewModel.StartScrolling = Scroll;
            viewModel.StopScrolling = StopScroll;
        }
    }

    private void ScrollView_Scrolled(object? sender, ScrolledEventArgs e)
    {
        // With content 1000 wide and a view 300 wide, scrolling stops once ScrollX reaches 700.
        if (e.ScrollX >= collection.ContentSize.Width - collection.Width)
        {
            scrollEnabled = false;
        }
    }

    public async Task Scroll(bool direction)
    {
        // A call made while a loop is running returns at once, keeping the running loop's
        // direction.
        if (scrolling)
            return;

        scrollEnabled = true;
        scrolling = true;

        var offset = direction ? scrollOffset : scrollOffset * -1;

        while (scrollEnabled)
        {
            // Math.Max clamps leftward scrolling at 0, but reaching 0 does not clear
            // scrollEnabled, so the loop keeps going until StopScroll.
            await collection.ScrollToAsync(Math.Max(0, collection.ScrollX + offset), 0, false);
            await Task.Delay(fpsFactor);
        }

        // Clearing the flag lets the next Scroll call start a new loop.
        scrolling = false;
    }

    public void StopScroll()
    {
        // The loop sees this on its next check, up to one step and one delay later.
        this.scrollEnabled = false;
    }

    /// <summary>
    /// Nothing is drawn unless the sender is an SKCanvasView bound to a FilmStripCraftingElement.
    /// </summary>
    private void SKCanvasViewPaintSurfaceForFilmstripItem(object? sender, SKPaintSurfaceEventArgs e)
    {
        var skCanvas = sender as SKCanvasView;
        if (skCanvas is not null
            && skCanvas.BindingContext is FilmStripCraftingElement fsce)
        {
            CanvasDrawParams drawParams = new() { IsAntialiased = true, MinimumStrokeWidthInDips = 0.5f };

            var ce = fsce.CraftingElement;

            if (ce is ICraftingElementDrawable drawable
                && ce is ICraftingElementLeaf leaf)
            {
                var tightBounds = leaf.TightTransformedBoundingRect();
                if (tightBounds.HasValue)
                {
                    var tb = tightBounds.Value;
                    var surfaceCanvas = e.Surface.Canvas;
                    var info = e.Info;

                    var width = info.Width;
                    var height = info.Height;

                    var epsilon = 0.0001f;
                    // Epsilon avoids division by zero for flat bounds. For a 200x100 surface and
                    // 50x100 bounds, scale = min(4, 1) = 1.
                    var scale = Math.Min(width / (epsilon + tb.Width), height / (epsilon + tb.Height));

                    using var autoCanvasRestore = new SKAutoCanvasRestore(surfaceCanvas);
                    // The bounds centre is moved to the origin, scaled uniformly, then moved to
                    // the surface centre, so the element is centred and fitted while keeping its
                    // aspect ratio.
                    var matrix = SKMatrix.CreateTranslation(-tb.MidX, -tb.MidY);
                    matrix = matrix.PostConcat(SKMatrix.CreateScale(scale, scale));
                    var matrix2 = matrix.PostConcat(SKMatrix.CreateTranslation(width * 0.5f, height * 0.5f));
                    surfaceCanvas.SetMatrix(matrix2);
                    PrepareDrawParams(ref drawParams, matrix2);
                    // The element's own total matrix is passed so that its transform is applied
                    // beneath the fit matrix.
                    drawable.Draw(surfaceCanvas, ce.GetTotalMatrix(), drawParams);
                }
            }
            else if (ce.IsGroupType())
            {
                var surfaceCanvas = e.Surface.Canvas;
                // For a group, the fitted bounds span all enumerated elements, and every drawable
                // among them is drawn with its own total matrix.
                var rect = ce.Enumerate().CalculateTotalTransformedBounds();
                if (rect.HasValue)
                {
                    var tb = rect.Value;
                    var info = e.Info;
                    var width = info.Width;
                    var height = info.Height;

                    var epsilon = 0.000001f;
                    var scale = Math.Min(width / (epsilon + tb.Width), height / (epsilon + tb.Height));

                    using var autoCanvasRestore = new SKAutoCanvasRestore(surfaceCanvas);
                    var matrix = SKMatrix.CreateTranslation(-tb.MidX, -tb.MidY);
                    matrix = matrix.PostConcat(SKMatrix.CreateScale(scale, scale));
                    var matrix2 = matrix.PostConcat(SKMatrix.CreateTranslation(width * 0.5f, height * 0.5f));
                    surfaceCanvas.SetMatrix(matrix2);
                    PrepareDrawParams(ref drawParams, matrix2);
                    var drawables = ce.Enumerate().Where(x => x is ICraftingElementDrawable).Select(x => (x, x as ICraftingElementDrawable));
                    foreach (var (x, drawable2) in drawables)
                    {
                        drawable2.Draw(surfaceCanvas, x.GetTotalMatrix(), drawParams);
                    }
                }
            }
        }
    }

    internal static void PrepareDrawParams(ref CanvasDrawParams drawParams, SKMatrix matrixInSKCanvas)
    {
        static SKPoint Identity(SKPoint x) => x;
        Func<SKPoint, SKPoint> pointInDocPoints = Identity;
        // The inverse maps canvas points back to document points. If the matrix cannot be
        // inverted, points pass through unchanged.
        if (matrixInSKCanvas.TryInvert(out var mInv))
        {
            pointInDocPoints = x => mInv.MapPoint(x);
        }
        drawParams.SetupUnitConversion(
            pointInDocPoints,
            (float)DeviceDisplay.MainDisplayInfo.Density);

    }

    private void RegisterMessengers()
    {
        try
        {
            // The check prevents a second registration for this instance, and any exception from
            // registering is ignored.
            if (!WeakReferenceMessenger.Default.IsRegistered<CoachMarksMessenger>(this))
            {
                WeakReferenceMessenger.Default.Register<CoachMarksMessenger>(this, (r, message) =>
                {
                    this.TriggerCoachMarkIndexChangedEvent(message.Index);
                });
            }
        }
        catch (Exception)
        {           
        }
    }

    private void TriggerCoachMarkIndexChangedEvent(int index)
    {
        this.CalculateCoachmarkPositions();

        // Every index refreshes the positions, but only index 3 raises the event.
        switch (index)
        {
            case 1:     
            case 2:
                break;
            case 3:
                FilmstripCoachMarkIndexChanged?.Invoke(this, new CoachMarksIndexChangedEventArgs(filmstripCoachmarkPosX, filmstripCoachmarkPosY, false));
                break;
        }
    }

    private void CalculateCoachmarkPositions()
    {
        // This is the frame's top-right corner, measured in its parent's coordinates.
        this.filmstripCoachmarkPosX = this.filmstripFrame.Bounds.Right;
        this.filmstripCoachmarkPosY = this.filmstripFrame.Bounds.Top;
    }

    private void FilmstripFrame_SizeChanged(object? sender, EventArgs e)
    {
        this.CalculateCoachmarkPositions();
    }
}
