// Stand-in for MPowerKit's ProgressRing: a ring drawn clockwise from the top, Progress being
// the filled fraction (drawn clamped to 0..1), Thickness the ring's width.
namespace MPowerKit.ProgressRing;

public class ProgressRing : GraphicsView, IDrawable
{
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressRing), 0d, propertyChanged: Redraw);
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ProgressRing), Colors.Black, propertyChanged: Redraw);
    public static readonly BindableProperty ThicknessProperty = BindableProperty.Create(nameof(Thickness), typeof(double), typeof(ProgressRing), 4d, propertyChanged: Redraw);

    public ProgressRing() => Drawable = this;

    public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }

    static void Redraw(BindableObject bindable, object oldValue, object newValue) => ((ProgressRing)bindable).Invalidate();

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        var fraction = (float)Math.Clamp(Progress, 0, 1);
        if (fraction <= 0)
            return;
        var stroke = (float)Thickness;
        var side = Math.Min(dirtyRect.Width, dirtyRect.Height) - stroke;
        if (side <= 0)
            return;
        var box = new RectF(dirtyRect.Center.X - side / 2, dirtyRect.Center.Y - side / 2, side, side);
        canvas.StrokeColor = Color;
        canvas.StrokeSize = stroke;
        canvas.StrokeLineCap = LineCap.Round;
        if (fraction >= 1)
            canvas.DrawEllipse(box);
        else
            canvas.DrawArc(box, 90, 90 - 360 * fraction, true, false);
    }
}
