using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.ViewModels.SharedPrompts;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Views.SharedPrompts;

/// <summary>
/// Generic popup dialog view that displays a message with customizable buttons.
/// </summary>
public partial class CommonDialogView : Popup
{
    private CommonDialogViewModel? _viewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommonDialogView"/> class.
    /// </summary>
    public CommonDialogView(CommonDialogViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        // The view subscribes to the view model it was built with; this handler is never removed,
        // so that view model keeps this popup alive while it lives.
        vm.RequestClose += OnRequestClose;
    }

    /// <summary>
    /// Called when the binding context changes.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Null whenever the binding context is replaced by anything other than a
        // CommonDialogViewModel.
        _viewModel = BindingContext as CommonDialogViewModel;
    }

    /// <summary>
    /// Handles the request to close the popup.
    /// </summary>
    private void OnRequestClose(object? sender, PopupClosedEventArgs e)
    {
        // Passes the view model's result through as the popup's result, so the caller awaiting the
        // popup receives it.
        Close(e.Result);
    }
}
