/*
 * Fills and arranges the welcome header of the recent-files view. When a RecentFilesViewModel
 * becomes the binding context, its welcome texts are split into per-character spans, its
 * canvas-size values are copied into the matching sheets, and a PropertyChanged handler repeats
 * those copies and toggles the sync spinner whenever the view model raises a change. Each size
 * change switches the header between a stacked portrait arrangement and a side-by-side landscape
 * one.
 */
using EmbroideryApp;
using System.Text.Json;
using EmbroideryApp.Models.Machine;
using EmbroideryApp.ViewModels.Vault;
using EmbroideryApp.Views;
using EmbroideryApp.Views.Account.Bottom_Sheets;
using EmbroideryApp.Views.BottomSheets;
using MPowerKit.ProgressRing;
using EmbroideryApp.MachineDiscovery;
using EmbroideryApp.Views.Popups;
using EmbroideryApp.Views.Controls.Machine.Popups;
using EmbroideryApp.ViewModels;
using Microsoft.UI.Xaml.Media.Animation;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using EmbroideryApp.Services;
using EmbroideryApp.ViewModels.VaultLibrary;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesView
{
    

    public RecentFilesView()
    {
        // Handlers are attached only after InitializeComponent, so the named elements they touch
        // already exist when they run.
        InitializeComponent();

        BindingContextChanged += OnBindingContextChanged;
        SizeChanged += OnSizeChanged;
    }

    private void OnSizeChanged(object sender, EventArgs e)
    {
        // Passes the view's current Width and Height, so the layout is re-chosen on every resize,
        // including the first measured size.
        ResponsiveUI(Width, Height);
    }

    /// <summary>
    /// Copies the view model's values into the controls once, then subscribes to PropertyChanged so
    /// later changes reach the same controls.
    /// </summary>
    private void OnBindingContextChanged(object sender, EventArgs e)
    {
        var viewModel = (RecentFilesViewModel)BindingContext;
        if (viewModel != null)
        {

            var welcomeToCraftingText = viewModel.WelcomeToCraftingTextStart;
            // Each character becomes its own Span, so "Hi" yields two spans, "H" and "i". Clearing
            // first stops repeated runs from appending a second copy of the text.
            welcome_label.Children.Clear(); // Clear existing spans

            foreach (var c in welcomeToCraftingText)
            {
                var span = new Span { Text = c.ToString() };
                welcome_label.Children.Add(span); // Add each character as a Span
            }
            welcomeToCraftingText = viewModel.WelcomeToCraftingTextEnd;
            spacer_label.Children.Clear(); // Clear existing spans

            foreach (var c in welcomeToCraftingText)
            {
                var span = new Span { Text = c.ToString() };
                spacer_label.Children.Add(span); // Add each character as a Span
            }

            // These are the starting offsets of the five canvas-size sheets. The handler below
            // updates each one when its source property changes.
            largeLandscape_CanvasSize_Sheet.Offeset_X = viewModel.LargeLandscapeCanvasSize;
            largePortrait_CanvasSize_Sheet.Offeset_X = viewModel.LargePortraitCanvasSize;
            smallSquare_CanvasSize_Sheet.Offeset_X = viewModel.SmallCanvasSize;
            largeSquare_CanvasSize_Sheet.Offeset_X = viewModel.LargeCanvasSize;
            customCanvasSize_Sheet.Offeset_X = viewModel.CustomCanvasSize;

            viewModel.PropertyChanged += async (s, args) =>
            {
                // The property name selects one branch per notification. Names not listed here are
                // ignored.
                if (args.PropertyName == nameof(viewModel.WelcomeToCraftingTextStart))
                {
                    var welcomeToCraftingText = viewModel.WelcomeToCraftingTextStart;
                    welcome_label.Children.Clear(); // Clear existing spans

                    foreach (var c in welcomeToCraftingText)
                    {
                        var span = new Span { Text = c.ToString() };
                        welcome_label.Children.Add(span); // Add each character as a Span
                    }
                }
                else if (args.PropertyName == nameof(viewModel.WelcomeToCraftingTextEnd))
                {
                    var welcomeToCraftingText = viewModel.WelcomeToCraftingTextEnd;
                    spacer_label.Children.Clear(); // Clear existing spans

                    foreach (var c in welcomeToCraftingText)
                    {
                        var span = new Span { Text = c.ToString() };
                        spacer_label.Children.Add(span); // Add each character as a Span
                    }
                }
                else if (args.PropertyName == nameof(viewModel.LargeLandscapeCanvasSize))
                {
                    largeLandscape_CanvasSize_Sheet.Offeset_X = viewModel.LargeLandscapeCanvasSize;
                }
                else if (args.PropertyName == nameof(viewModel.LargePortraitCanvasSize))
                {
                    largePortrait_CanvasSize_Sheet.Offeset_X = viewModel.LargePortraitCanvasSize;
                }
                else if (args.PropertyName == nameof(viewModel.SmallCanvasSize))
                {
                    smallSquare_CanvasSize_Sheet.Offeset_X = viewModel.SmallCanvasSize;
                }
                else if (args.PropertyName == nameof(viewModel.LargeCanvasSize))
                {
                    largeSquare_CanvasSize_Sheet.Offeset_X = viewModel.LargeCanvasSize;
                }
                else if (args.PropertyName == nameof(viewModel.CustomCanvasSize))
                {
                    customCanvasSize_Sheet.Offeset_X = viewModel.CustomCanvasSize;
                }
                else if (args.PropertyName == nameof(viewModel.IsShowingSyncSpinner))
                {
                    if (viewModel.IsShowingSyncSpinner)
                    {
                        // While the spinner runs, the overlay is shown and the list is hidden. The
                        // else branch restores the opposite state.
                        spinner_overlay.IsVisible = true;
                        lista.IsVisible = false;
                        await Task.Delay(100); // wait 100ms to ensure the spinner is actually begining to be shown before starting the progressring animation 
                        // The returned task is discarded, so the handler does not wait for the
                        // ring animation to finish.
                        _ = ProgressRing.SetProgressAsync(1, 1000, true);
                    }
                    else
                    {
                        spinner_overlay.IsVisible = false;
                        lista.IsVisible = true;
                    }

                }
            };
        }

    }

    private void ResponsiveUI(double width, double height)
    {

        // A view whose width equals its height counts as landscape. For example, 400 by 800 takes
        // this branch: the stack becomes vertical, welcome_label goes to column 1 row 0 and
        // crafting_label to column 1 row 2, one above the other in the middle column.
        if (width < height)
        {
            outerStack.Orientation = StackOrientation.Vertical;
            welcome_label.SetValue(Grid.ColumnProperty, 1);
            welcome_label.SetValue(Grid.RowProperty, 0);

            crafting_label.SetValue(Grid.ColumnProperty, 1);
            crafting_label.SetValue(Grid.RowProperty, 2);
        }
        else
        {
            // For 800 by 400 the stack becomes horizontal, welcome_label goes to column 0 row 1
            // and crafting_label to column 2 row 1, side by side along the middle row.
            outerStack.Orientation = StackOrientation.Horizontal;
            welcome_label.SetValue(Grid.ColumnProperty, 0);
            welcome_label.SetValue(Grid.RowProperty, 1);

            crafting_label.SetValue(Grid.ColumnProperty, 2);
            crafting_label.SetValue(Grid.RowProperty, 1);
        }

    }
}
