using EmbroideryApp.ViewModels.Modals;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Xaml;
using The49.Maui.BottomSheet;

namespace EmbroideryApp.Views.Modals;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ColorPickerDialog : Mopups.Pages.PopupPage, Mopups.PreBaked.Interfaces.IGenericViewModel<ColorPickerDialogViewModel>
{
	
}
