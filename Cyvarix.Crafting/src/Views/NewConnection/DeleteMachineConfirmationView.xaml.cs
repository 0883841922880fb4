/*
 * Shows a compiled-XAML page whose bindings resolve against the machine-management view model that
 * the caller hands in.
 */
namespace Cyvarix.Crafting.Views.NewConnection
{
	[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class DeleteMachineConfirmationView : global::Microsoft.Maui.Controls.ContentPage
	{
		/// <summary>
		/// The page does not create its view model, so it works on whatever state the supplied
		/// instance holds.
		/// </summary>
		public DeleteMachineConfirmationView(Cyvarix.Crafting.ViewModels.ManageMachinesViewModel vm)
		{
			InitializeComponent();
			this.BindingContext = vm;
		}
	}
}
