/*
 * A toolbar button whose graphics view is drawn by a drawable that shades the lower part of its
 * area when an overlay preference is on. Changing PaintWidth invalidates the view, so the drawing
 * is redone with the current preference values.
 */
using GraphicsView = Microsoft.Maui.Controls.GraphicsView;
using Paint = Microsoft.Maui.Graphics.Paint;
using Rect = Microsoft.Maui.Graphics.Rect;
using Size = Microsoft.Maui.Graphics.Size;
using ValType = quasaBex.LocalizedDefaultValues.ValType;

namespace quasaBex.App.Shared.Views.Controls;

public partial class ToolbarButtonWithOverlay
{
    DrawingService ds;

    public double PaintWidth
    {
        get => (double)GetValue(PaintWidthProperty);
        set => SetValue(PaintWidthProperty, value);
    }

    // Using a BindableProperty as the backing store for PaintWidth.   This enables animation, styling, binding, etc...
    public static readonly BindableProperty PaintWidthProperty =
        BindableProperty.Create(nameof(PaintWidth), typeof(double), typeof(ToolbarButtonWithOverlay),
            propertyChanged: OnPaintChanged);

    /// <summary>
    /// Any change of PaintWidth forces a redraw; the drawing itself does not read the value.
    /// </summary>
    static void OnPaintChanged(BindableObject bindable, object oldValue, object newValue)
    {
        (bindable as ToolbarButtonWithOverlay).uc_svLayoutGraphics.Invalidate();
    }

    public ToolbarButtonWithOverlay()
    {
        InitializeComponent();

        ds = new DrawingService();
        uc_svLayoutGraphics.Drawable = ds;
    }
}

public class DrawingService : IDrawable
{
    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        // Preferences are read on every draw, so changes take effect at the next invalidation.
        if (Preferences.Current.Get(ValType.IsOverLayActive, false))
        {
            // The fill starts at 45% of the height; for a 40-unit area it covers y 18 to 40.
            double topOfSlash = (float)dirtyRect.Height * 0.45;
            // The default opacity is 0, so with no stored value the fill is invisible.
            canvas.Alpha = (float)Preferences.Current.Get(ValType.OpacityValueOfActiveIcon, 0.0);
            canvas.FillColor = Microsoft.Maui.Graphics.Colors.Black;
            canvas.FillRectangle((float)dirtyRect.X, (float)topOfSlash, (float)dirtyRect.Width, (float)dirtyRect.Height - (float)topOfSlash);
        }
    }
}
