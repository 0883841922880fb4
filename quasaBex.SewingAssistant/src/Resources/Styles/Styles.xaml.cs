/*
 * Builds a MAUI resource dictionary whose entries come from its paired XAML markup.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.SewingAssistant.Resources.Styles;

public partial class Styles : ResourceDictionary
{
    public Styles()
    {
        // Without this call, the XAML-defined styles are never loaded into the dictionary.
        InitializeComponent();
    }
}
