/*
 * Builds the crafting-path edit panel in code. Each control's text, colour, toggle, selection,
 * visibility or command is bound by property name to a CraftingMachineCanvasPageViewModel member.
 * No binding source is set here, so every path resolves against the BindingContext the panel
 * inherits. CreatePathPanel stacks a header, a name entry, the path-type list and three
 * type-specific sections. CreateMixedIndicator supplies the dash label that appears when a bound
 * "mixed" flag is true.
 */
using ColorPicker;
using EmbroideryApp.Resources.Helper;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingPathView : ContentView
{
    /// <summary>
    /// All three type sections are always created and added. Switching path type does not rebuild
    /// anything; the bound visibility flags alone decide which section shows.
    /// </summary>
    private View CreatePathPanel()
    {
        var headerLabel = new Label();
        headerLabel.SetBinding(Label.TextProperty, nameof(CraftingMachineCanvasPageViewModel.EditPanelHeader));

        var titleHelp = new HelpView();
        titleHelp.SetBinding(HelpView.HelpIDProperty, nameof(CraftingMachineCanvasPageViewModel.PathTitleHelpID));

        var header = new HorizontalStackLayout { Children = { headerLabel, titleHelp } };

        var nameEntry = new Entry();
        // The entry's visibility is bound separately from its text. Pressing Return runs
        // PathNameCompleted, while CraftingPathName gets the text through the default Text
        // binding.
        nameEntry.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsNamePathElementVisible));
        nameEntry.SetBinding(Entry.TextProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathName));
        nameEntry.SetBinding(Entry.ReturnCommandProperty, nameof(CraftingMachineCanvasPageViewModel.PathNameCompleted));

        // With single selection, SelectedCraftingPathItem receives the chosen item through its
        // binding, and CraftingPathTypeChanged is also invoked when the selection changes.
        var pathTypeList = new CollectionView { SelectionMode = SelectionMode.Single };
        pathTypeList.SetBinding(ItemsView.ItemsSourceProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathItemSource));
        pathTypeList.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(CraftingMachineCanvasPageViewModel.SelectedCraftingPathItem));
        pathTypeList.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathTypeChanged));

        var mixedPathTypes = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedPathTypes));

        var printSection = new VerticalStackLayout();
        // The print, pen and cut sections are each bound to their own flag; the view model decides
        // which flags are true.
        printSection.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsSelectedCraftingPathTypePrint));

        var printStrokeColor = new BoxView();
        // StrokeColor is also bound to penStrokeColor in the pen section, so both swatches show
        // the same view-model value.
        printStrokeColor.SetBinding(BoxView.ColorProperty, nameof(CraftingMachineCanvasPageViewModel.StrokeColor));

        var hasStrokeColorSwitch = new Switch();
        hasStrokeColorSwitch.SetBinding(Switch.IsToggledProperty, nameof(CraftingMachineCanvasPageViewModel.HasStrokeColor));

        var printMixedStrokeColors = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedStrokeColors));

        var noStrokeButton = new Button();
        noStrokeButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathNoStrokeCommand));

        var hasStrokeSizeSwitch = new Switch();
        hasStrokeSizeSwitch.SetBinding(Switch.IsToggledProperty, nameof(CraftingMachineCanvasPageViewModel.HasStrokeSize));

        // Keyboard.Numeric only picks the on-screen keyboard layout. The Text binding passes
        // whatever string is entered to StrokeWidthInMm.
        var strokeWidthEntry = new Entry { Keyboard = Keyboard.Numeric };
        strokeWidthEntry.SetBinding(Entry.TextProperty, nameof(CraftingMachineCanvasPageViewModel.StrokeWidthInMm));

        var mixedStrokeWidths = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedStrokeWidths));

        var fillColor = new BoxView();
        fillColor.SetBinding(BoxView.ColorProperty, nameof(CraftingMachineCanvasPageViewModel.FillColor));

        var hasFillColorSwitch = new Switch();
        hasFillColorSwitch.SetBinding(Switch.IsToggledProperty, nameof(CraftingMachineCanvasPageViewModel.HasFillColor));

        var mixedFillColors = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedFillColors));

        var noFillButton = new Button();
        noFillButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathNoFillCommand));

        // Each row pairs a value control with its switch, mixed indicator and clearing button. The
        // rows appear top to bottom in the order they are added.
        printSection.Children.Add(new HorizontalStackLayout { Children = { printStrokeColor, hasStrokeColorSwitch, printMixedStrokeColors, noStrokeButton } });
        printSection.Children.Add(new HorizontalStackLayout { Children = { hasStrokeSizeSwitch, strokeWidthEntry, mixedStrokeWidths } });
        printSection.Children.Add(new HorizontalStackLayout { Children = { fillColor, hasFillColorSwitch, mixedFillColors, noFillButton } });

        var penSection = new VerticalStackLayout();
        penSection.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsSelectedCraftingPathTypePen));

        var penTypeList = new CollectionView { SelectionMode = SelectionMode.Single };
        penTypeList.SetBinding(ItemsView.ItemsSourceProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathPenItemSource));
        penTypeList.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(CraftingMachineCanvasPageViewModel.SelectedCraftingPathPenItem));
        penTypeList.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingPathPenChanged));

        var mixedPenTypes = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedPenTypes));

        var penStrokeColor = new BoxView();
        penStrokeColor.SetBinding(BoxView.ColorProperty, nameof(CraftingMachineCanvasPageViewModel.StrokeColor));

        // This is a second indicator bound to HasMixedStrokeColors, distinct from
        // printMixedStrokeColors; one Label instance cannot sit in both sections.
        var penMixedStrokeColors = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedStrokeColors));

        var materialColor = new BoxView();
        materialColor.SetBinding(BoxView.ColorProperty, nameof(CraftingMachineCanvasPageViewModel.MaterialColor));

        var mixedMaterialColors = CreateMixedIndicator(nameof(CraftingMachineCanvasPageViewModel.HasMixedMaterialColors));

        penSection.Children.Add(penTypeList);
        penSection.Children.Add(mixedPenTypes);
        penSection.Children.Add(new HorizontalStackLayout { Children = { penStrokeColor, penMixedStrokeColors } });
        penSection.Children.Add(new HorizontalStackLayout { Children = { materialColor, mixedMaterialColors } });

        var cutSection = new VerticalStackLayout();
        cutSection.SetBinding(IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsSelectedCraftingPathTypeCut));

        // The order of Children is the vertical order on screen.
        return new VerticalStackLayout
        {
            Children =
            {
                header,
                nameEntry,
                pathTypeList,
                mixedPathTypes,
                printSection,
                penSection,
                cutSection
            }
        };
    }

    /// <summary>
    /// path names a boolean view-model property. Each call returns a new Label, so the same flag
    /// can drive indicators in several places.
    /// </summary>
    private static Label CreateMixedIndicator(string path)
    {
        var indicator = new Label { Text = "–" };
        // The dash text never changes; only the bound flag shows or hides the label.
        indicator.SetBinding(IsVisibleProperty, path);
        return indicator;
    }
}
