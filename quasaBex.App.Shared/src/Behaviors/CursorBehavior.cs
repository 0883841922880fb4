using quasaBex.App.Shared.Enums;
#if WINDOWS
using quasaBex.App.Shared.Extensions;
#endif

namespace quasaBex.App.Shared.Behaviors;

/// <summary>
/// Attached properties for the mouse cursor over an element: a system cursor (Cursor) or one of
/// the app's cursors (CustomCursor). The cursor is set through CursorExtensions once the element
/// has a platform view; platforms without a mouse cursor keep only the value.
/// </summary>
public static class CursorBehavior
{
    public static readonly BindableProperty CursorProperty = BindableProperty.CreateAttached(
        "Cursor", typeof(CursorIcon), typeof(CursorBehavior), CursorIcon.Arrow, propertyChanged: OnCursorChanged);

    public static readonly BindableProperty CustomCursorProperty = BindableProperty.CreateAttached(
        "CustomCursor", typeof(CustomCursorIcon), typeof(CursorBehavior), CustomCursorIcon.Default, propertyChanged: OnCursorChanged);

    public static CursorIcon GetCursor(BindableObject view) => (CursorIcon)view.GetValue(CursorProperty);

    public static void SetCursor(BindableObject view, CursorIcon value) => view.SetValue(CursorProperty, value);

    public static CustomCursorIcon GetCustomCursor(BindableObject view) => (CustomCursorIcon)view.GetValue(CustomCursorProperty);

    public static void SetCustomCursor(BindableObject view, CustomCursorIcon value) => view.SetValue(CustomCursorProperty, value);

    /// <summary>
    /// Sets the cursor now, without waiting for the pointer to enter (e.g. on a tool change).
    /// </summary>
    public static void ForceSetCursor(VisualElement target, object platformCursor)
    {
#if WINDOWS
        if (target?.Handler?.MauiContext is { } context)
            target.ForceSetCursor(platformCursor, context);
#endif
    }

    static void OnCursorChanged(BindableObject bindable, object oldValue, object newValue)
    {
#if WINDOWS
        if (bindable is not VisualElement element)
            return;
        if (element.Handler?.MauiContext is { } context)
        {
            element.SetCustomCursor(newValue, context);
            return;
        }
        void OnHandlerChanged(object sender, EventArgs e)
        {
            if (element.Handler?.MauiContext is not { } ctx)
                return;
            element.HandlerChanged -= OnHandlerChanged;
            element.SetCustomCursor(newValue, ctx);
        }
        element.HandlerChanged += OnHandlerChanged;
#endif
    }
}
