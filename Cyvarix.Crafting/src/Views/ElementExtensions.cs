namespace Cyvarix.Crafting.Views;

internal static class ElementExtensions
{
    /// <summary>
    /// The element itself and then its parents, for as long as each is a T.
    /// </summary>
    public static IEnumerable<T> AllParentsWhilePlusSelf<T>(this Element element) where T : Element
    {
        for (var e = element; e is T t; e = e.Parent)
            yield return t;
    }

    /// <summary>
    /// The view's bounds in the coordinates of its topmost parent: its position plus the positions of all its parents.
    /// </summary>
    public static Rect GetAbsoluteBounds(this VisualElement view)
    {
        double x = view.X, y = view.Y;
        for (var parent = view.Parent as VisualElement; parent != null; parent = parent.Parent as VisualElement)
        {
            x += parent.X;
            y += parent.Y;
        }
        return new Rect(x, y, view.Width, view.Height);
    }

    /// <summary>
    /// The app's registered instance of T; throws when none is registered.
    /// </summary>
    public static T GetSingleton<T>(this Element element) =>
        Application.Current.Handler.MauiContext.Services.GetRequiredService<T>();
}
