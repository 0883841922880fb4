// Stand-in for MemoryToolkit.Maui's TearDownBehavior. With Cascade set on a view, once that view
// is unloaded and no longer in a window, it and every view below it lose their behaviors,
// binding context and handler, so nothing keeps them alive; a view with Suppress set is skipped
// together with everything below it.
namespace MemoryToolkit.Maui;

public static class TearDownBehavior
{
    public static readonly BindableProperty CascadeProperty =
        BindableProperty.CreateAttached("Cascade", typeof(bool), typeof(TearDownBehavior), false, propertyChanged: OnCascadeChanged);
    public static readonly BindableProperty SuppressProperty =
        BindableProperty.CreateAttached("Suppress", typeof(bool), typeof(TearDownBehavior), false);

    public static bool GetCascade(BindableObject view) => (bool)view.GetValue(CascadeProperty);
    public static void SetCascade(BindableObject view, bool value) => view.SetValue(CascadeProperty, value);
    public static bool GetSuppress(BindableObject view) => (bool)view.GetValue(SuppressProperty);
    public static void SetSuppress(BindableObject view, bool value) => view.SetValue(SuppressProperty, value);

    static void OnCascadeChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not VisualElement element)
            return;
        element.Unloaded -= OnUnloaded;
        if ((bool)newValue)
            element.Unloaded += OnUnloaded;
    }

    static void OnUnloaded(object sender, EventArgs e)
    {
        var root = (VisualElement)sender;
        if (root.Window != null)
            return;
        root.Unloaded -= OnUnloaded;
        TearDown(root);
    }

    static void TearDown(IVisualTreeElement element)
    {
        if (element is BindableObject bindable && GetSuppress(bindable))
            return;
        foreach (var child in element.GetVisualChildren().ToList())
            TearDown(child);
        if (element is VisualElement view)
        {
            view.Behaviors.Clear();
            view.BindingContext = null;
            view.Handler?.DisconnectHandler();
        }
    }
}
