/*
 * Label subclass that runs its InitializeComponent setup on construction.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Views.Controls;

public partial class FontIcon : Label
{
    public FontIcon()
    {
        InitializeComponent();
    }
}
