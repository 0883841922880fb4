using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Views.Controls;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StepProgressView : CollectionView
{
    /// <summary>
    /// The tapped step becomes the selected one.
    /// </summary>
    private void Step_Tapped(object sender, TappedEventArgs e)
    {
        // Taps on views whose binding context is not a StepItem are ignored.
        if ((sender as BindableObject)?.BindingContext is not StepItem step)
            return;
        // Clears IsSelected on every other step, so only the tapped step stays selected. A null
        // ItemsSource leaves nothing to update.
        foreach (var item in ItemsSource?.OfType<StepItem>() ?? [])
            item.IsSelected = item == step;
        SelectedItem = step;
    }
}
