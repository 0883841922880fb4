/*
 * Backs a MAUI resource dictionary whose entries come from its XAML.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.SewingAssistant.Resources.Themes;

public partial class DarkTheme : ResourceDictionary
{
    public DarkTheme()
    {
        // Without this call the dictionary stays empty.
        InitializeComponent();
    }
}
