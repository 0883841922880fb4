/*
 * Provides a help-mode overlay canvas: while IsInHelpMode is true it is shown and takes touches,
 * and while false it is hidden and lets input pass through. The tap handlers pass a view point to
 * HandleTap, which walks the visual tree under SearchElement breadth-first and keeps the visible
 * elements that carry an ID attached property. Each element's origin is converted to screen
 * coordinates with GetScreenCoords, and HelpCommand runs with the ID of the first element whose
 * bounds contain the tapped point and whose command can execute. The canvas clears itself to
 * transparent, so the UI underneath stays visible.
 */
using quasaBex.App.Shared.Canvas;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Cyvarix.Crafting.Views
{
    public partial class HelpView : SKCanvasView
    {
        /// <summary>
        /// The touch sanitizer that OnTouch forwards every raw touch event to.
        /// </summary>
        private TouchEventsSanitizer tes;

        #region XAML accessible Attached Properties

        public static readonly BindableProperty HintProperty =
            BindableProperty.CreateAttached("Hint", typeof(string), typeof(HelpView), default(string));


        public static string GetHint(Element target)
        {
            return (string)target.GetValue(HintProperty);
        }
        public static void SetHint(Element target, string value)
        {
            target.SetValue(HintProperty, value);
        }

        #pragma warning disable CS0618 // Type or member is obsolete
        public static readonly BindableProperty IDProperty =
            BindableProperty.CreateAttached("ID", typeof(object), typeof(HelpView), default(object));
        #pragma warning restore CS0618 // Type or member is obsolete
        #pragma warning disable CS0618 // Type or member is obsolete
        public static object GetID(BindableObject target)
        {
            return target.GetValue(IDProperty);
        }
        #pragma warning restore CS0618 // Type or member is obsolete
        #pragma warning disable CS0618 // Type or member is obsolete
        public static void SetID(BindableObject target, object value)
        {
            target.SetValue(IDProperty, value);
        }
        #pragma warning restore CS0618 // Type or member is obsolete

        public static readonly BindableProperty SearchElementProperty = BindableProperty.Create(
            nameof(SearchElement),
            typeof(Element),
            typeof(HelpView), null,
            propertyChanged: (BindableObject _, object _, object val) =>
            {
            });

        public static readonly BindableProperty HelpCommandProperty = BindableProperty.Create(
            nameof(HelpCommand),
            typeof(ICommand),
            typeof(HelpView), null,
            propertyChanged: (BindableObject _, object _, object val) =>
            {
            });

        public static readonly BindableProperty IsInHelpModeProperty = BindableProperty.Create(
            nameof(IsInHelpMode),
            typeof(bool),
            typeof(HelpView), null,
            propertyChanged: (BindableObject obj, object _, object val) =>
            {
                var hv = (HelpView)obj;
                hv.OnIsInHelpMode();
            });

        public Element SearchElement
        {
            get => (Element)GetValue(SearchElementProperty);
            set => SetValue(SearchElementProperty, value);
        }

        public ICommand HelpCommand
        {
            get => (ICommand)GetValue(HelpCommandProperty);
            set => SetValue(HelpCommandProperty, value);
        }

        public bool IsInHelpMode
        {
            get => (bool)GetValue(IsInHelpModeProperty);
            set => SetValue(IsInHelpModeProperty, value);
        }

        /// <summary>
        /// Does a breadth-first walk that includes the start element. An element that is invisible
        /// or not a VisualElement is dropped together with its whole subtree. If the start element
        /// is hidden, nothing is yielded.
        /// </summary>
        public static IEnumerable<Element> GetAllChildren(Element element)
        {
            // Iterative
            var q = new List<Element>();

            // Seed the queue with the start
            q.Add(element);

            while (q.Count > 0)
            {
                var e = q[0];
                q.RemoveAt(0);


                if (e is VisualElement ve && ve.IsVisible) 
                {
                    yield return e; // IEnum yield style

                    // Add chilren to the queue, as long as the stack is visible
                    foreach (var child in GetChildrenAtOneLevel(e)) q.Add(child);
                }
            }
        }

        /// <summary>
        /// Reads children by reflection. A property named Content takes priority: if it exists,
        /// Children is not examined, even when Content holds null or a non-Element. Only items that
        /// are Elements are yielded.
        /// </summary>
        private static IEnumerable<Element> GetChildrenAtOneLevel(Element element)
        {
            var props = RuntimeReflectionExtensions.GetRuntimeProperties(element.GetType());
            { // Name scope for PropertyInfo 
                PropertyInfo? p;
                if ((p = props.FirstOrDefault((PropertyInfo w) => w.Name == "Content")) != default)
                {
                    if (p.GetValue(element) is Element child) 
                        yield return child;
                }
                else if ((p = props.FirstOrDefault((PropertyInfo w) => w.Name == "Children")) != default)
                {
                    if (p.GetValue(element) is IEnumerable enumerate)
                    {
                        foreach (var o in enumerate)
                        {
                            if (o is Element child) 
                                yield return child;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Accepts three ID forms, checked in order: a HelpView.ID value, any other enum value, or
        /// a string that Enum.TryParse can parse into HelpView.ID. Any other ID, including null,
        /// leaves the element out.
        /// </summary>
        private IEnumerable<(VisualElement visualElement, object ID)> EnumerateVisibleElementsWithID()
        {
            foreach (var elem in GetAllChildren(SearchElement))
            {
                if (elem is VisualElement ve && ve.IsVisible)
                {
                    var ID = HelpView.GetID(ve);
                    if (ID is HelpView.ID enumID)
                    {
                        yield return (ve, enumID);
                    }
                    else if ((ID?.GetType().IsEnum ?? false))
                    {
                        yield return (ve, ID);
                    }
                    else if (ID is string stringID && Enum.TryParse(typeof(HelpView.ID), stringID, out object? _enum))
                    {
                        yield return (ve, _enum);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the point by adding X and TranslationX up the parent chain, subtracting the
        /// scroll offset at each ScrollView. It stops at the first parent that is not a
        /// VisualElement. Example: x=5 in a child at X=10 inside an unshifted ScrollView scrolled
        /// to ScrollX=30 gives 5+10-30 = -15.
        /// </summary>
        internal static Point GetScreenCoords(VisualElement element, double x, double y)
        {
            var re = new Point(x, y);
            VisualElement? Loop(VisualElement e)
            {
                if (e is ScrollView scrollView)
                {
                    re = re.Offset(e.X + e.TranslationX - scrollView.ScrollX, e.Y + e.TranslationY - scrollView.ScrollY);
                }
                else
                {
                    re = re.Offset(e.X + e.TranslationX, e.Y + e.TranslationY);
                }
                return e?.Parent as VisualElement;
            }
            element = Loop(element);
            while (element != default) element = Loop(element);
            return re;
        }
        #endregion

        /// <summary>
        /// Reapplies the mode flags when the view is attached, so its visibility and input state
        /// match IsInHelpMode from the start.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            OnIsInHelpMode();
        }

        void CheckBindings()
        {
            if (this.SearchElement is not null)
            {
                var _ = this.HelpCommand;
            }
        }
        /// <summary>
        /// Stores the first point's document coordinates, so a later one-finger end taps where the
        /// movement began. It also resets the touch type and capture flag.
        /// </summary>
        void OnFirstTouchMovedEventHandler(TouchEventsSanitizer.TouchPointsVector[] pts, SharedTouchState sharedTouchState)
        {
            sharedTouchState.TouchPoint = pts[0].ptDocument;
            sharedTouchState.TouchType = null;
            sharedTouchState.HasCapturedTracker = false;
        }

        void OnOneFingerEndHandler(SharedTouchState sharedTouchState)
        {
            CheckBindings();
            HandleTap(sharedTouchState.TouchPoint.X, sharedTouchState.TouchPoint.Y);
        }
        /// <summary>
        /// Dividing by _displayDensity turns pixels into layout units. For example, 200 px at
        /// density 2 gives 100. Elements are checked in breadth-first order, so a parent that
        /// matches and can execute wins over its children. If CanExecute is false, the search moves
        /// on to later elements.
        /// </summary>
        void HandleTap(float viewX, float viewY)
        {
            var screenPoint = GetScreenCoords(this, viewX / _displayDensity, viewY / _displayDensity);
            foreach (var (visualElement, ID) in EnumerateVisibleElementsWithID())
            {
                var size = visualElement.Bounds.Size;
                var origin = GetScreenCoords(visualElement, 0, 0);
                var rect = new Rect(origin.X, origin.Y, size.Width, size.Height);

                if (rect.Contains(screenPoint))
                {
                    if (HelpCommand?.CanExecute(ID) ?? false)
                    {
                        HelpCommand?.Execute(ID);
                        return;
                    }
                }
            }
        }
        void OnTouch(object? sender, SkiaSharp.Views.Maui.SKTouchEventArgs e)
        {
            try
            {
                // The finally block marks the event handled even if the sanitizer throws. The
                // exception still propagates.
                tes.OnTouch(e);
            }
            finally
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The divisor used in HandleTap to turn view pixels into layout units.
        /// </summary>
        private readonly float _displayDensity;

        /// <summary>
        /// All four flags follow the mode. Outside help mode the overlay is hidden, disabled and
        /// input-transparent, so touches reach the controls underneath.
        /// </summary>
        void OnIsInHelpMode()
        {
            EnableTouchEvents = IsInHelpMode;
            IsVisible = IsInHelpMode;
            IsEnabled = IsInHelpMode;
            InputTransparent = !IsInHelpMode;
        }

        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            // On Android, the base measure still runs, but the view reports a zero size to its
            // layout.
            if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                base.MeasureOverride(widthConstraint, heightConstraint);
                return new(0, 0);
            }
            else
            {
                return base.MeasureOverride(widthConstraint, heightConstraint);
            }
        }

        #region Hook Touch
        void OnSingleTapHandler(TouchEventsSanitizer tes, TouchEventsSanitizer.TouchPointsVector touchPt)
        {
            CheckBindings();
            HandleTap(touchPt.ptView.X, touchPt.ptView.Y);
        }
        /// <summary>
        /// Clears the surface to transparent on each paint and does nothing when the surface or
        /// canvas is null.
        /// </summary>
        internal static void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas? canvas = e?.Surface?.Canvas;
            if (canvas != default)
            {
                canvas.Clear(SKColors.Transparent);
            }
        }
        #endregion
    }
}
