/*
 * Sizes its delete grid by viewport and platform, and raises DeleteMachine when its tap handler
 * runs.
 */
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Extensions;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
	public partial class DeleteMachineView : ContentView
	{
		public event EventHandler<EventArgs>? DeleteMachine;

		public DeleteMachineView()
		{
			this.InitializeComponent();

			if (DisplayUtility.ViewportSize == ViewportSize.Compact)
			{
				// -1 removes the fixed width request, letting compact layouts size the grid.
				this.deleteGrid.WidthRequest = -1;

				return;
			}

			if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
				this.deleteGrid.WidthRequest = 600;
			else
				this.deleteGrid.WidthRequest = 500;
		}

		/// <summary>
		/// Does nothing when no handler has subscribed.
		/// </summary>
		private void DeleteMachine_Tapped(object sender, TappedEventArgs e)
			=> this.DeleteMachine?.Invoke(this, EventArgs.Empty);
	}
}
