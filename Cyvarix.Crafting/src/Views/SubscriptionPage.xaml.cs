/*
 * Code-behind for a subscription page that reacts to plan selection changes from the view model
 * and to size changes on tablets. When SelectedPlan changes to a new value, the plan detail
 * children are hidden and then faded back in one after another. On tablets, each size allocation
 * checks the main display's orientation against the one last applied. If it differs, the grid is
 * rebuilt as two columns in landscape or as two rows otherwise. _lastSelectedPlan and
 * _lastOrientation hold the last applied state, so repeated notifications with the same value do
 * no work.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using System.ComponentModel;
using System.Linq;

namespace Cyvarix.Crafting.Views;

public partial class SubscriptionPage : ContentPage
{
    private string _lastSelectedPlan = "";
    /// <summary>
    /// Starts at the enum's default value and is set only when a layout is actually applied.
    /// </summary>
    DisplayOrientation _lastOrientation;
    private SubscriptionPageViewModel _viewModel;

    public SubscriptionPage(SubscriptionPageViewModel vm)
    {
        InitializeComponent();

        // Assigned before BindingContext so OnBindingContextChanged finds this instance,
        // unsubscribes it as a no-op, then subscribes it once.
        _viewModel = vm;
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Detach ViewModel when context changes
        if (_viewModel != null)
        {
            // Removing before adding keeps a single subscription, even when the same view model is
            // set again, and stops a replaced view model from calling into this page.
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        _viewModel = BindingContext as SubscriptionPageViewModel;
        if (_viewModel == null)
            return;

        // Attach ViewModel next
        _viewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // _lastSelectedPlan is updated at the start of AnimateCollection, so a repeated
        // notification for the plan being animated does not restart the fade.
        if (e.PropertyName == "SelectedPlan" && _viewModel.SelectedPlan != _lastSelectedPlan)
        {
            AnimateCollection(_viewModel.SelectedPlan);
        }
    }

    /// <summary>
    /// Being async void, its exceptions cannot reach the caller, so the catch logs the message
    /// instead.
    /// </summary>
    private async void AnimateCollection(string selectedPlan)
    {
        try
        {
            // Recorded before the pause so notifications arriving during it with the same plan are
            // ignored.
            _lastSelectedPlan = selectedPlan;
            await Task.Delay(50);

            // 1. Snapshot the children
            var children = planDetailsCollection.Children.ToList();

            // 2. Hide all instantly
            foreach (var child in children)
            {
                if (child is VisualElement ve)
                    ve.Opacity = 0;
            }

            // 3. Fade them in one by one
            int delay = 30;

            foreach (var child in children)
            {
                if (child is VisualElement element)
                {
                    // Each child waits 30 ms and then fades for 50 ms, so child k (counting from
                    // 0) starts fading about 30 + 80k ms into the loop. With four children, the
                    // last one starts at about 270 ms.
                    await Task.Delay(delay);
                    await element.FadeTo(1, 50, Easing.SinInOut);
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception in AnimateCollection {ex.Message}");
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        var currentOrientation = DeviceDisplay.MainDisplayInfo.Orientation;

        // Unchanged orientations return early. On phones _lastOrientation is never updated, so
        // this check never stops the phone path.
        if (currentOrientation == _lastOrientation)
            return;

        if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
        {
            ApplyOrientationLayout(currentOrientation);
        }
    }

    private void ApplyOrientationLayout(DisplayOrientation orientation)
    {
        // Returning before _lastOrientation is set lets a later size allocation retry once the
        // named elements exist.
        if (gridSubscription == null ||
            borderPlanList == null ||
            scrollDescription == null)
        {
            return;
        }

        _lastOrientation = orientation;

        // _lastOrientation is already recorded, so size allocations arriving before this queued
        // rebuild runs do not queue another one.
        Dispatcher.Dispatch(() =>
        {
            // Clearing both collections first makes each rebuild start empty instead of appending
            // to the previous layout.
            gridSubscription.RowDefinitions.Clear();
            gridSubscription.ColumnDefinitions.Clear();

            if (orientation == DisplayOrientation.Landscape)
            {
                // 2 columns – left: description, right: plan list, 1 row
                gridSubscription.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Star
                });

                gridSubscription.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });

                gridSubscription.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });

                Grid.SetRow(scrollDescription, 0);
                Grid.SetColumn(scrollDescription, 0);

                Grid.SetRow(borderPlanList, 0);
                Grid.SetColumn(borderPlanList, 1);

                scrollDescription.Padding = new Thickness(64, 50, 32, 0);
                borderPlanList.Padding = new Thickness(64, 64);
                borderPlanList.StrokeShape = new RoundRectangle()
                {
                    CornerRadius = new CornerRadius(0, 0, 0, 0)
                };
            }
            else
            {
                // 1 column – top: description, bottom: plan list, 2 rows
                gridSubscription.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Star
                });

                // The Auto row lets the plan list take its natural height while the Star row above
                // gives the description the rest.
                gridSubscription.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                gridSubscription.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });

                Grid.SetRow(scrollDescription, 0);
                Grid.SetColumn(scrollDescription, 0);

                Grid.SetRow(borderPlanList, 1);
                Grid.SetColumn(borderPlanList, 0);

                scrollDescription.Padding = new Thickness(128, 50, 128, 0);
                borderPlanList.Padding = new Thickness(128, 48);
                // In portrait the list sits at the bottom, so only its top corners are rounded;
                // landscape uses square corners.
                borderPlanList.StrokeShape = new RoundRectangle()
                {
                    CornerRadius = new CornerRadius(20, 20, 0, 0)
                };
            }
        });
    }
}
