namespace quasaBex.App.Shared.Utility;

/// <summary>
/// The fades of the coach marks and popups. Without animation the end state is set at once.
/// </summary>
public static class AnimationUtilities
{
    private const uint FadeLength = 250;

    /// <summary>
    /// Moves the view to (x, y) as its translation: faded out, moved, faded in again. Its
    /// visibility is left as it is.
    /// </summary>
    public static async Task FadeAndTranslate(this VisualElement view, double x, double y, bool animate = true)
    {
        if (animate)
            await view.FadeTo(0, FadeLength);
        view.TranslationX = x;
        view.TranslationY = y;
        if (animate)
            await view.FadeTo(1, FadeLength);
        else
            view.Opacity = 1;
    }

    /// <summary>Makes the view visible and fades it in from transparent.</summary>
    public static async Task FadeIn(this VisualElement view, bool animate = true)
    {
        view.IsVisible = true;
        if (!animate)
        {
            view.Opacity = 1;
            return;
        }
        view.Opacity = 0;
        await view.FadeTo(1, FadeLength);
    }

    /// <summary>Fades the view out and then hides it.</summary>
    public static async Task FadeOut(this VisualElement view)
    {
        await view.FadeTo(0, FadeLength);
        view.IsVisible = false;
    }
}
