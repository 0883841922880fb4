namespace quasaBex.App.Shared.Models;

/// <summary>
/// Theme colours read from the application resources. App.SetTheme copies the Light/Dark keys to
/// the plain keys and then calls BumpUpdateCounter, so view models re-read their colours.
/// </summary>
public static class AppColors
{
    public delegate void AppColorsIsUpdatedEvent(int updateCounter);

    public static event AppColorsIsUpdatedEvent AppColorsIsUpdated;

    static int _updateCounter;

    public static void BumpUpdateCounter() => AppColorsIsUpdated?.Invoke(Interlocked.Increment(ref _updateCounter));

    /// <summary>
    /// A key that is not in the application resources, or not a colour, gives Transparent.
    /// </summary>
    public static Color GetColor(string key)
    {
        if (Application.Current?.Resources.TryGetValue(key, out var value) == true && value is Color color)
            return color;
        return Colors.Transparent;
    }

    public static Color PrimaryTextColor => GetColor(nameof(PrimaryTextColor));
    public static Color AccentTextColor => GetColor(nameof(AccentTextColor));
    public static Color EmbroideryMenuButtonColor => GetColor(nameof(EmbroideryMenuButtonColor));
    public static Color EmbroideryMenuButtonIconColor => GetColor(nameof(EmbroideryMenuButtonIconColor));
    public static Color EmbroideryMenuButtonActiveIconColor => GetColor(nameof(EmbroideryMenuButtonActiveIconColor));
    public static Color EmbroideryPanelColor => GetColor(nameof(EmbroideryPanelColor));
    public static Color PanelBackground => GetColor(nameof(PanelBackground));
    public static Color PanelButtonBackground => GetColor(nameof(PanelButtonBackground));
    public static Color PanelButtonBorder => GetColor(nameof(PanelButtonBorder));
    public static Color PanelButtonPressedBackground => GetColor(nameof(PanelButtonPressedBackground));
    public static Color PanelButtonPressedText => GetColor(nameof(PanelButtonPressedText));
    public static Color WizardBackground => GetColor(nameof(WizardBackground));
}
