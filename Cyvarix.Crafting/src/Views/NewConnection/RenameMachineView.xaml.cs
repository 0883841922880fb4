/*
 * Shows a compiled-XAML page that takes a ManageMachinesViewModel, sets it as the binding context
 * and keeps a typed copy in a field.
 */
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Extensions;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Microsoft.Maui;
using Cyvarix.Crafting.CustomControls;

namespace Cyvarix.Crafting.Views.NewConnection;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RenameMachineView : ContentPage
{
    ManageMachinesViewModel _viewModel;
    public RenameMachineView(ManageMachinesViewModel vm)
    {
        InitializeComponent();
        // Setting the context here runs OnBindingContextChanged, which fills _viewModel.
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // The as cast sets _viewModel to null, without throwing, when the context is not a
        // ManageMachinesViewModel.
        _viewModel = this.BindingContext as ManageMachinesViewModel;
    }
}
