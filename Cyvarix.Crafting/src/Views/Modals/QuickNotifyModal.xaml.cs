/*
 * Modal page whose markup is bound to the view model passed to its constructor.
 */
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Modals;

public partial class QuickNotifyModal : ContentPage
{
	public QuickNotifyModal(QuickNotifyViewModel vm)
	{
		InitializeComponent();

		// Bindings declared in the loaded markup resolve against this view model.
		this.BindingContext = vm;
	}
}
