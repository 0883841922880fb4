namespace Cyvarix.Crafting.Views;

/// <summary>
/// One row of a settings list; the page puts its own tap gesture on it.
/// </summary>
public class SettingItem : ContentView
{
}
