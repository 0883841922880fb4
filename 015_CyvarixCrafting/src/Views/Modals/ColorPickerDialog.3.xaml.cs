using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Mopups.Pages;
namespace Cyvarix.Crafting.Views.Modals;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ColorPickerDialog : PopupPage, Mopups.PreBaked.Interfaces.IGenericViewModel<Cyvarix.Crafting.ViewModels.Modals.ColorPickerDialogViewModel>
{
}
