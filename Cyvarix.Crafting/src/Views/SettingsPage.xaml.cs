using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// The settings hub: each entry runs its view model's command, which opens the page.
/// </summary>
public partial class SettingsPage : ContentPage
{
    public SettingsPage(SettingsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
