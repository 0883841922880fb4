using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Safe access to crafting colors without hard-referencing XAML resources from non-UI code.
/// </summary>
public interface IAppColorsWrapperService
{
    /// <summary>
    /// Lookup by resource key; each getter below returns one specific color without needing a key.
    /// </summary>
    Color GetColor(string key);
    Color GetPrimaryTextColor();
    Color GetWizardBackground();
    Color GetPanelButtonBorder();
    Color GetPanelButtonPressedBackground();
    Color GetPanelButtonPressedText();
    Color GetEmbroideryMenuButtonIconColor();
    Color GetEmbroideryMenuButtonActiveIconColor();
    Color GetEmbroideryPanelColor();
}
