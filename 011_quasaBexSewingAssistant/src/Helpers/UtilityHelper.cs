using Microsoft.UI;
using quasaBex.App.Shared.Helpers;
using Microsoft.UI.Windowing;

namespace quasaBex.SewingAssistant.Helpers;

public static class UtilityHelper
{
    public static void SetStatusBarColor(ContentPage page, Color lightColor, Color darkColor)
    {
    }
}
