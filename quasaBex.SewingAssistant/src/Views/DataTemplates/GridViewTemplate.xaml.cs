/*
 * Raises ItemTapped with a tap gesture's parameter as the item, and raises nothing when the tap
 * carries no parameter.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace quasaBex.SewingAssistant.Views.DataTemplates;

public partial class GridViewTemplate : ResourceDictionary
{
    public event EventHandler<object>? ItemTapped;

    public GridViewTemplate()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The gesture's sender is discarded, so subscribers get this dictionary as the sender.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not null)
            ItemTapped?.Invoke(this, e.Parameter);
    }
}
