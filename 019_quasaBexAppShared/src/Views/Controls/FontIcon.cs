using Microsoft.Maui.Controls;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class FontIcon : Label
{
    public FontIcon()
    {
        InitializeComponent();
    }
}
