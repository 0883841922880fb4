/*
 * Lays out the subscription success page for the device's orientation and idiom, binding the
 * injected view model. The constructor applies a layout once. Later size allocations reapply it
 * only when the orientation has changed. Each layout pass is dispatched to set scroll padding and
 * rebuild the footer grid.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.Views
{
    public partial class SubscriptionSuccessPage : ContentPage
    {
        public SubscriptionSuccessPage(SubscriptionSuccessViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
            ApplyOrientationLayout(Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Orientation);
        }

        /// <summary>
        /// Lets OnSizeAllocated skip relayout when a resize keeps the same orientation.
        /// </summary>
        private Microsoft.Maui.Devices.DisplayOrientation _lastOrientation;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var orientation = Microsoft.Maui.Devices.DeviceDisplay.MainDisplayInfo.Orientation;
            if (orientation == _lastOrientation) return;
            ApplyOrientationLayout(orientation);
        }

        private void ApplyOrientationLayout(Microsoft.Maui.Devices.DisplayOrientation orientation)
        {
            // Recorded before the dispatched work runs, so another size allocation arriving first
            // is already skipped.
            _lastOrientation = orientation;
            bool isPhone = Microsoft.Maui.Devices.DeviceInfo.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone;
            Dispatcher.Dispatch(() =>
            {
                if (orientation == Microsoft.Maui.Devices.DisplayOrientation.Landscape)
                {
                    // Landscape doubles the portrait padding: 104 vs 52 on phones, 256 vs 128
                    // otherwise. Any non-Landscape value takes the portrait branch.
                    mainScroll.Padding = isPhone ? new Thickness(104, 20) : new Thickness(256, 20);
                }
                else
                {
                    mainScroll.Padding = isPhone ? new Thickness(52, 20) : new Thickness(128, 20);
                }

                // Each branch fills only one collection, so both are cleared to drop definitions
                // left by the previous orientation.
                FooterGrid.RowDefinitions.Clear();
                FooterGrid.ColumnDefinitions.Clear();

                if (orientation == Microsoft.Maui.Devices.DisplayOrientation.Landscape)
                {
                    // Manage sits in the left column and Continue in the right.
                    FooterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    FooterGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    Grid.SetRow(ContinueButton, 0);
                    Grid.SetColumn(ContinueButton, 1);
                    Grid.SetRow(ManageButton, 0);
                    Grid.SetColumn(ManageButton, 0);
                }
                else
                {
                    FooterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    FooterGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    Grid.SetRow(ContinueButton, 0);
                    Grid.SetColumn(ContinueButton, 0);
                    Grid.SetRow(ManageButton, 1);
                    Grid.SetColumn(ManageButton, 0);
                }
            });
        }
    }
}
