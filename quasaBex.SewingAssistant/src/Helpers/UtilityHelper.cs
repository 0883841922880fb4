/*
 * Holds one static helper that takes a page plus light and dark colours.
 */
using quasaBex.App.Shared.Helpers;

namespace quasaBex.SewingAssistant.Helpers;

public static class UtilityHelper
{
    public static void SetStatusBarColor(ContentPage page, Color lightColor, Color darkColor)
    {
    }
}
