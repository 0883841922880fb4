/*
 * Gives the color picker popup a typed binding context that returns its view model.
 */
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.Services;

namespace Cyvarix.Crafting.Views.Modals;

public partial class ColorPickerDialog : PopupPage, IGenericViewModel<ColorPickerDialogViewModel>
{
    /// <summary>
    /// Hides the base property with a read-only cast; any other context type makes the getter
    /// throw.
    /// </summary>
    public new ColorPickerDialogViewModel BindingContext { get => (ColorPickerDialogViewModel)base.BindingContext; }

}
