/*
 * Builds the crafting-path edit panel in code. It holds a header with help, a name entry and a
 * path-type picker row, followed by print, pen and cut sections. Each section has its own boolean
 * visibility binding. Bindings without an explicit source use the inherited BindingContext, with
 * paths taken from CraftingMachineCanvasPageViewModel member names. The path-type row is the
 * exception and binds to this view's own ShowPathType. Three static helpers build pickers wired to
 * change commands, fixed-size colour swatches, and "Mixed" labels whose visibility follows a
 * boolean path.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingPathView : ContentView
{
    /// <summary>
    /// The default of true keeps the path-type row visible unless the hosting page sets it to
    /// false.
    /// </summary>
    public static readonly BindableProperty ShowPathTypeProperty =
        BindableProperty.Create(nameof(ShowPathType), typeof(bool), typeof(CraftingPathView), true);

    public bool ShowPathType
    {
        get => (bool)GetValue(ShowPathTypeProperty);
        set => SetValue(ShowPathTypeProperty, value);
    }

    /// <summary>
    /// Returns the whole panel tree. The print, pen and cut sections are stacked in order, and each
    /// one appears or disappears through its own flag rather than through a shared selector.
    /// </summary>
    private View CreateLayout()
    {
        var header = new Label();
        header.SetBinding(Label.TextProperty, nameof(CraftingMachineCanvasPageViewModel.EditPanelHeader));

        var help = new HelpView();
        help.SetBinding(HelpView.IDProperty, nameof(CraftingMachineCanvasPageViewModel.PathTitleHelpID));

        var nameEntry = new Entry();
        nameEntry.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsNamePathElementVisible));
        nameEntry.SetBinding(Entry.TextProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathName));
        // ReturnCommand runs when the user presses the return key in the entry, so the name can be
        // committed separately from the live Text binding.
        nameEntry.SetBinding(Entry.ReturnCommandProperty, nameof(CraftingMachineCanvasPageViewModel.PathNameCompleted));

        var pathTypeRow = new HorizontalStackLayout
        {
            CreatePicker(
                nameof(CraftingMachineCanvasPageViewModel.CraftingPathItemSource),
                nameof(CraftingMachineCanvasPageViewModel.SelectedCraftingPathItem),
                nameof(CraftingMachineCanvasPageViewModel.CraftingPathTypeChanged)),
            CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedPathTypes))
        };
        // Setting source to this makes the row follow the view's own ShowPathType property instead
        // of the view model.
        pathTypeRow.SetBinding(IsVisibleProperty, new Binding(nameof(ShowPathType), source: this));

        var strokeSwatch = CreateColorSwatch(nameof(CraftingMachineCanvasPageViewModel.StrokeColor));
        // The swatch is hidden when HasStrokeColor is false, while the "None" button beside it
        // stays visible.
        strokeSwatch.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.HasStrokeColor));

        var noStrokeButton = new Button { Text = "None" };
        noStrokeButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathNoStrokeCommand));

        // Keyboard.Numeric only changes the on-screen keyboard layout. The text still goes through
        // the string binding to StrokeWidthInMm.
        var strokeWidthEntry = new Entry { Keyboard = Keyboard.Numeric };
        strokeWidthEntry.SetBinding(Entry.TextProperty, nameof(CraftingMachineCanvasPageViewModel.StrokeWidthInMm));

        var strokeSizeRow = new HorizontalStackLayout
        {
            strokeWidthEntry,
            CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedStrokeWidths))
        };
        strokeSizeRow.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.HasStrokeSize));

        var fillSwatch = CreateColorSwatch(nameof(CraftingMachineCanvasPageViewModel.FillColor));
        fillSwatch.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.HasFillColor));

        var noFillButton = new Button { Text = "None" };
        noFillButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathNoFillCommand));

        var printSection = new VerticalStackLayout
        {
            new HorizontalStackLayout
            {
                strokeSwatch,
                CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedStrokeColors)),
                noStrokeButton
            },
            strokeSizeRow,
            new HorizontalStackLayout
            {
                fillSwatch,
                CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedFillColors)),
                noFillButton
            }
        };
        printSection.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsSelectedCraftingPathTypePrint));

        var penSection = new VerticalStackLayout
        {
            new HorizontalStackLayout
            {
                // The pen section builds its own StrokeColor swatch and "Mixed" label instead of
                // reusing the print section's instances, because a view can belong to only one
                // parent.
                CreatePicker(
                    nameof(CraftingMachineCanvasPageViewModel.CraftingPathPenItemSource),
                    nameof(CraftingMachineCanvasPageViewModel.SelectedCraftingPathPenItem),
                    nameof(CraftingMachineCanvasPageViewModel.CraftingPathPenChanged)),
                CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedPenTypes))
            },
            new HorizontalStackLayout
            {
                CreateColorSwatch(nameof(CraftingMachineCanvasPageViewModel.StrokeColor)),
                CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedStrokeColors))
            },
            new HorizontalStackLayout
            {
                CreateColorSwatch(nameof(CraftingMachineCanvasPageViewModel.MaterialColor)),
                CreateMixedLabel(nameof(CraftingMachineCanvasPageViewModel.HasMixedMaterialColors))
            }
        };
        penSection.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsSelectedCraftingPathTypePen));

        // This section has no children, so showing it adds no visible controls.
        var cutSection = new VerticalStackLayout();
        cutSection.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsSelectedCraftingPathTypeCut));

        return new VerticalStackLayout
        {
            new HorizontalStackLayout { header, help },
            nameEntry,
            pathTypeRow,
            printSection,
            penSection,
            cutSection
        };
    }

    private static Picker CreatePicker(string itemsSourcePath, string selectedItemPath, string changedCommandPath)
    {
        var picker = new Picker();
        picker.SetBinding(Picker.ItemsSourceProperty, itemsSourcePath);
        picker.SetBinding(Picker.SelectedItemProperty, selectedItemPath);

        // EventToCommandBehavior runs the bound command on every SelectedIndexChanged event. That
        // includes index changes pushed in through the SelectedItem binding, not only picks made
        // by the user.
        var changedBehavior = new EventToCommandBehavior { EventName = nameof(Picker.SelectedIndexChanged) };
        // The command path is resolved against the picker's binding context once the behavior is
        // attached.
        changedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, changedCommandPath);
        picker.Behaviors.Add(changedBehavior);

        return picker;
    }

    private static BoxView CreateColorSwatch(string colorPath)
    {
        // A fixed 24 by 24 request keeps every swatch the same size whatever colour it shows.
        var swatch = new BoxView { WidthRequest = 24, HeightRequest = 24 };
        swatch.SetBinding(BoxView.ColorProperty, colorPath);
        return swatch;
    }

    private static Label CreateMixedLabel(string isMixedPath)
    {
        // The text never changes; only its visibility is bound.
        var label = new Label { Text = "Mixed" };
        label.SetBinding(IsVisibleProperty, isMixedPath);
        return label;
    }
}
