/*
 * Draws a circular progress indicator on a SkiaSharp canvas. Five bindable properties (three
 * colors, a stroke width and the progress) each invalidate the surface when they change, and
 * Progress is also copied into a private field that the paint pass reads. Each paint clears the
 * canvas, fills a disc in the base color and strokes a full circle in the ring progress color. It
 * then strokes an arc in the progress color that starts at 12 o'clock and sweeps 360 degrees times
 * Progress, so the arc lands on top of both circles.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace Cyvarix.Crafting.Views.Controls
{
    public class CircularProgressBarView : SKCanvasView
    {
        /// <summary>
        /// Each property here is registered TwoWay with a change callback, and the color and stroke
        /// callbacks only invalidate the surface, so new values appear on the next paint.
        /// </summary>
        public static readonly BindableProperty RingProgressColorProperty =
            BindableProperty.Create(nameof(RingProgressColor), typeof(Color), typeof(CircularProgressBarView), Colors.Blue, BindingMode.TwoWay,
                propertyChanged: OnRingProgressColorPropertyChanged);

        public Color RingProgressColor
        {
            get => (Color)GetValue(RingProgressColorProperty);
            set => SetValue(RingProgressColorProperty, value);
        }

        public static readonly BindableProperty RingBaseColorProperty =
            BindableProperty.Create(nameof(RingBaseColor), typeof(Color), typeof(CircularProgressBarView), Colors.Gray, BindingMode.TwoWay,
                propertyChanged: OnRingBaseColorPropertyChanged);

        public Color RingBaseColor
        {
            get => (Color)GetValue(RingBaseColorProperty);
            set => SetValue(RingBaseColorProperty, value);
        }

        public static readonly BindableProperty ProgressColorProperty =
            BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(CircularProgressBarView), Colors.Blue, BindingMode.TwoWay,
                propertyChanged: OnProgressColorPropertyChanged);

        public Color ProgressColor
        {
            get => (Color)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }

        /// <summary>
        /// Serves as the stroke thickness, the inset of the arc bounds, and the gap between the
        /// outer radius and the filled disc; defaults to 10.
        /// </summary>
        public static readonly BindableProperty StrokeWidthProperty =
            BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(CircularProgressBarView), 10f, BindingMode.TwoWay,
                propertyChanged: OnStrokeWidthPropertyChanged);

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        // Property for setting progress
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(CircularProgressBarView), 0.0, BindingMode.TwoWay,
                propertyChanged: OnProgressPropertyChanged);

        /// <summary>
        /// Backing copy of ProgressProperty: the Progress getter and the paint pass read this field
        /// rather than GetValue, so both the setter and the change callback must keep it in step.
        /// </summary>
        private double progress;

        /// <summary>
        /// Progress is kept in a plain field that mirrors ProgressProperty, so both bindings to
        /// ProgressProperty and this setter redraw the arc with the new value.
        /// </summary>
        public double Progress
        {
            get => progress;
            set
            {
                progress = value;
                // SetValue raises OnProgressPropertyChanged only when the value differs, which
                // writes the same value to the field again and invalidates once more.
                SetValue(ProgressProperty, value);
                InvalidateSurface(); // Redraw the canvas
            }
        }

        // Handle changes to properties that require redrawing
        private static void OnProgressPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularProgressBarView view)
            {
                // Without this copy, a value arriving through a binding would update
                // ProgressProperty but not the field, and the drawn arc would stay at the old
                // progress.
                view.progress = (double)newValue;
                view.InvalidateSurface(); // Trigger the canvas redraw
            }
        }

        private static void OnStrokeWidthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularProgressBarView view)
            {
                view.InvalidateSurface(); // Trigger the canvas redraw
            }
        }

        private static void OnRingProgressColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularProgressBarView view)
            {
                view.InvalidateSurface(); // Trigger the canvas redraw
            }
        }

        private static void OnRingBaseColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularProgressBarView view)
            {
                view.InvalidateSurface(); // Trigger the canvas redraw
            }
        }

        private static void OnProgressColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is CircularProgressBarView view)
            {
                view.InvalidateSurface(); // Trigger the canvas redraw
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            base.OnPaintSurface(args);
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            // Clear with no color fills the surface with transparent, removing the previous frame
            // before anything is drawn.
            canvas.Clear();

            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.StrokeCap = SKStrokeCap.Round;

                float strokeWidth = this.StrokeWidth;
                // Width and Height are integers, so Math.Min and the division by 2 are integer
                // operations; a 201 by 300 surface gives a radius of 100, not 100.5, and with the
                // default stroke of 10 the disc radius is 90.
                float radius = Math.Min(info.Width, info.Height) / 2;
                float innerRadius = radius - strokeWidth;

                // Draw the progress arc
                paint.Color = ProgressColor.ToSKColor();
                paint.Style = SKPaintStyle.Stroke;
                paint.StrokeWidth = strokeWidth;

                var path = new SKPath();
                // The bounds are inset by half the stroke and span the full width and height, so
                // on a non-square surface the arc follows an ellipse while both circles use the
                // shorter side. A Progress of 0.25 sweeps 90 degrees, clockwise from 12 o'clock to
                // 3 o'clock.
                path.AddArc(
                    new SKRect(strokeWidth / 2, strokeWidth / 2, info.Width - strokeWidth / 2, info.Height - strokeWidth / 2),
                    -90, // Start angle (12 o'clock)
                    (float)(360 * Progress) // Sweep angle
                );

                // Draw the base ring
                paint.Color = RingBaseColor.ToSKColor();
                paint.Style = SKPaintStyle.Fill;
                // The fill covers everything inside innerRadius, so the base color forms the face
                // of the dial rather than a ring.
                canvas.DrawCircle(info.Width / 2, info.Height / 2, innerRadius, paint);

                // Draw the progress ring
                paint.Style = SKPaintStyle.Stroke;
                paint.Color = RingProgressColor.ToSKColor();
                canvas.DrawCircle(info.Width / 2, info.Height / 2, radius, paint);

                // Style is still Stroke from the ring above, and drawing the path last puts the
                // progress arc over the full ring circle.
                paint.Color = ProgressColor.ToSKColor();
                canvas.DrawPath(path, paint);
            }
        }
    }
}
