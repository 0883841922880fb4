/*
 * Border-derived control whose constructor loads its content from the paired XAML markup.
 */
#nullable enable
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Views.Controls;

public partial class CoachMarkPointer : Border
{
    public CoachMarkPointer()
    {
        InitializeComponent();
    }
}
