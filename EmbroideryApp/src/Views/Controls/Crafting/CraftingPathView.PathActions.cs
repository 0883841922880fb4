/*
 * Builds the path panel's hole and border controls as a vertical stack. Each control's command,
 * visibility or enabled state is bound by member name to the view model. The bindings resolve
 * against whatever binding context the returned layout inherits once it is placed in this view, so
 * the controls keep no state of their own.
 */
using EmbroideryApp.Views.Controls.Background;
using EmbroideryApp.Views.Controls.UIComponents;
using EmbroideryApp.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.Cross;

namespace EmbroideryApp.Views.Controls.Crafting;

/// <summary>
/// Crafting page path view control
/// </summary>
public partial class CraftingPathView : ContentView
{
    /// <summary>
    /// Instance of view model
    /// </summary>
    public CraftingMachineCanvasPageViewModel CraftingPageViewModel => BindingContext as CraftingMachineCanvasPageViewModel;

    /// <summary>
    /// Builds the hole and border actions of the path panel
    /// </summary>
    private View CreatePathActions()
    {
        var makeHolesButton = new Button();
        // Paths use nameof, so renaming a view model member keeps the binding path in step.
        makeHolesButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.MakeHolesCommand));

        var breakOutHolesButton = new Button();
        // Bound to IsVisible, so the button is hidden rather than disabled when break-out is
        // unavailable.
        breakOutHolesButton.SetBinding(VisualElement.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsBreakOutHolesAvailable));
        breakOutHolesButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.BreakOutHolesCommand));

        var addBorderElement = new HorizontalStackLayout();
        // The row's visibility and enabled state have separate bindings, so the row can be shown
        // but disabled.
        addBorderElement.SetBinding(VisualElement.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderPathElementVisible));
        addBorderElement.SetBinding(VisualElement.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderPathElementEnabled));

        var addBorderIcon = new Image();
        // The icon and label repeat the enabled binding, so each child also shows the disabled
        // state.
        addBorderIcon.SetBinding(VisualElement.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderPathElementEnabled));

        var addBorderTap = new TapGestureRecognizer();
        // The recognizer is added to the whole row below, so a tap on either the icon or the label
        // runs this command.
        addBorderTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.NavigateAddBorderInPathAndImage));

        var addBorderLabel = new Label();
        addBorderLabel.SetBinding(VisualElement.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderPathElementEnabled));

        addBorderElement.Children.Add(addBorderIcon);
        addBorderElement.Children.Add(addBorderLabel);
        addBorderElement.GestureRecognizers.Add(addBorderTap);

        // The child order sets the stacking order from top to bottom.
        return new VerticalStackLayout
        {
            Children =
            {
                makeHolesButton,
                breakOutHolesButton,
                addBorderElement
            }
        };
    }
}
