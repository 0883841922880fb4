/*
 * Code-behind for a MAUI help page that receives its view model through the constructor and keeps
 * a typed reference in step with the page's binding context.
 */
using System.Diagnostics.CodeAnalysis;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
[SuppressMessage("CommunityToolkit.Maui.Compatibility", "CP0007:BindingBase can't be default initialized", Justification = "false positive")]
public partial class DesignPlacementHelpPage : ContentPage
{
	[NotNull]
	private DesignPlacementHelpPageViewModel? _viewModel;

	public DesignPlacementHelpPage(DesignPlacementHelpPageViewModel vm)
	{
		InitializeComponent();
		// Assigning BindingContext raises OnBindingContextChanged, which fills _viewModel.
		BindingContext = vm;
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		// The as cast gives null when the context is cleared or is another type.
		_viewModel = BindingContext as DesignPlacementHelpPageViewModel;
	}
}
