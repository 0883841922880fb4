/*
 * Subscribes this view to property-change notifications from its binding context whenever that
 * context is a SendToCutterPopupPageViewModel.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.SendToCutter;

public partial class SendToCutterMachine : ContentView
{
	public SendToCutterMachine()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Null when the context is unset or of another type.
	/// </summary>
	SendToCutterPopupPageViewModel VM => BindingContext as SendToCutterPopupPageViewModel;

	protected override void OnBindingContextChanged()
	{
		if (VM is not null)
		{
			VM.PropertyChanged += OnPropertyChanged;
		}

		base.OnBindingContextChanged();
	}

	/// <summary>
	/// Must run before the context changes, because VM afterwards yields the new context.
	/// </summary>
	private void OnRemoveBindingContext()
	{
		if (VM is not null)
		{
			VM.PropertyChanged -= OnPropertyChanged;
		}
	}

	private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
	}
}
