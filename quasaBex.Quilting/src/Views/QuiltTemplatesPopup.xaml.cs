/*
 * Shows a popup of quilt templates whose view model comes from the app's service container and
 * receives the caller's selection callback and layout. Once layout is done, the template grid and
 * its border are capped to the width of two preview columns (portrait on non-desktop devices) or
 * three (other cases). On desktop, pointer events toggle a hover flag on each template's model.
 * Dispose detaches the layout handler.
 */
using System;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Mopups.Pages;
namespace quasaBex.Quilting.Views
{
    public partial class QuiltTemplatesPopup : PopupPage, IDisposable
    {
        private readonly QuiltTemplatesPopupViewModel _viewModel;

        public QuiltTemplatesPopup(Action<QuiltProjectFile> updatePresetQuilt, QuiltLayout quiltLayout)
        {
            InitializeComponent();

            // Needs Application.Current and its handler to be set when the popup is built; the
            // same instance serves as binding context and as _viewModel.
            BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<QuiltTemplatesPopupViewModel>();
            _viewModel.UpdatePresetSelection(updatePresetQuilt, quiltLayout);
            // The "as" cast leaves ThemeColor null when the resource is not a Color.
            _viewModel.ThemeColor = Application.Current?.Resources["ThemeColor"] as Color;

            LayoutChanged += OnLayoutChanged; // Attach the event handler
        }

        private void OnLayoutChanged(object sender, EventArgs e)
        {
            // This method will be called after the layout is updated
            // Calculate the maximum width after the layout update
            if (QuiltItemsLayout.Children.Any())
            {
                // Only the first child is measured, so every preview is assumed to share its
                // WidthRequest and Margin.
                var previewBorder = QuiltItemsLayout.Children[0] as Border;
                if (previewBorder != null)
                {
                    double quiltItemWidth;
                    if (DeviceInfo.Idiom != DeviceIdiom.Desktop && DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                    {
                        // Example: WidthRequest 100, margins 5+5, padding 10+10 gives 200 + 20 +
                        // 20 + 30 = 270.
                        quiltItemWidth = previewBorder.WidthRequest * 2 + (previewBorder.Margin.Right + previewBorder.Margin.Left) * 2 + QuiltItemsLayout.Padding.Left + QuiltItemsLayout.Padding.Right + 30;
                    }
                    else
                    {
                        // Same inputs for three columns give 300 + 30 + 20 + 30 = 380.
                        quiltItemWidth = previewBorder.WidthRequest * 3 + (previewBorder.Margin.Right + previewBorder.Margin.Left) * 3 + QuiltItemsLayout.Padding.Left + QuiltItemsLayout.Padding.Right + 30;
                    }
                    QuiltItemsLayout.MaximumWidthRequest = quiltItemWidth;
                    QuiltBorder.MaximumWidthRequest = quiltItemWidth;
                }
            }
        }

        private void QuiltItem_PointerEntered(object sender, PointerEventArgs e)
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                if (sender is View view && view.BindingContext is PresetQuiltModel presetQuiltModel)
                {
                    // The selected template never gets the hover flag, but exiting clears it for
                    // any template.
                    if (!presetQuiltModel.IsSelectedQuilt)
                    {
                        presetQuiltModel.IsHovered = true;
                    }
                }

            }
        }

        private void QuiltItem_PointerExited(object sender, PointerEventArgs e)
        {
            if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
            {
                if (sender is View view && view.BindingContext is PresetQuiltModel presetQuiltModel)
                {
                    presetQuiltModel.IsHovered = false;
                }
            }
        }
        public void Dispose()
        {
            LayoutChanged -= OnLayoutChanged;
        }
    }
}
