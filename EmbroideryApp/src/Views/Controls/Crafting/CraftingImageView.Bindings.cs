/*
 * Links the crafting image panel's controls to a view model through property-name bindings. The
 * constructor builds the XAML-defined controls, then re-runs the binding setup each time the
 * view's BindingContext changes. Every binding path is resolved against that context at runtime.
 * Each control therefore shows or runs whatever matching property or command the current context
 * exposes.
 */
using CommunityToolkit.Maui.Behaviors;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingImageView : ContentView, IDisposable
{
    public CraftingImageView()
    {
        InitializeComponent();
        // The flag is raised only after InitializeComponent, so the named controls used by the
        // bindings already exist once it is true.
        _isInitialized = true;

        // The constructor does not bind anything itself. No control is bound until a
        // BindingContext is assigned, and each later assignment runs the setup again.
        this.BindingContextChanged += (_, _) =>
        {
            this.ConnToCraftingImageProperties();
        };
    }

    private void ConnToCraftingImageProperties()
    {
        // nameof only keeps the path strings in step with the view model's member names. The path
        // is looked up on each control's inherited BindingContext, so a context without that
        // property leaves the target at its default.
        this.TitleLabel.SetBinding(Label.TextProperty, nameof(CraftingMachineCanvasPageViewModel.SelectedImagePathItemName));
        this.TitleHelpView.SetBinding(HelpView.HelpIDProperty, nameof(CraftingMachineCanvasPageViewModel.ImageTitleHelpID));

        this.NameEntry.SetBinding(Entry.TextProperty, nameof(CraftingMachineCanvasPageViewModel.CraftingImageName));
        this.NameEntry.SetBinding(Entry.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsImageNameAvailable));
        this.NameEntry.SetBinding(Entry.ReturnCommandProperty, nameof(CraftingMachineCanvasPageViewModel.ImageNameCompleted));

        this.FileTypePicker.SetBinding(Picker.ItemsSourceProperty, nameof(CraftingMachineCanvasPageViewModel.ImagePathItemSource));
        this.FileTypePicker.SetBinding(Picker.SelectedItemProperty, nameof(CraftingMachineCanvasPageViewModel.SelectedImagePathItem));
        // The behavior turns the picker's SelectedIndexChanged event into a call of the bound
        // command. One new behavior object is created and added on every run of this method.
        var pathTypeChangedBehavior = new EventToCommandBehavior { EventName = nameof(Picker.SelectedIndexChanged) };
        pathTypeChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.ImagePathTypeChanged));
        this.FileTypePicker.Behaviors.Add(pathTypeChangedBehavior);
        // The picker accepts input only while HasMixedImageTypes is true; otherwise it just
        // displays the selected item.
        this.FileTypePicker.SetBinding(VisualElement.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.HasMixedImageTypes));

        this.ImageGuideView.SetBinding(ImageGuideView.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsImageGuideVisible));
        this.ImageGuideView.SetBinding(ImageGuideView.OpacityProperty, nameof(CraftingMachineCanvasPageViewModel.ImageGuideOpacity));

        // This button appears only for SVG images.
        this.ConvertToCuttingPathsButton.SetBinding(ImageButton.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsImageSVGType));
        this.ConvertToCuttingPathsButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.ConvertToCuttingPaths));

        this.ConvertToPenPathsButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.ConvertToPenPaths));

        this.SwapHeightAndWidthButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.SwapHeightAndWidth));

        this.SwitchDpiButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.SwapHeightAndWidth));

        this.BreakApartPathsButton.SetBinding(ImageButton.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsBreakApartVisible));
        this.BreakApartPathsButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.BreakApartCommand));

        this.RemoveBackgroundButton.SetBinding(ImageButton.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsRemoveBackgroundVisible));
        this.RemoveBackgroundButton.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.RemoveBackgroundCommand));
        // Both remove-background buttons run the same command. The first is shown by
        // IsRemoveBackgroundVisible, the second only for bitmap images.
        this.RemoveBackgroundButton2.SetBinding(ImageButton.IsVisibleProperty, nameof(CraftingMachineCanvasPageViewModel.IsImageBitmapType));
        this.RemoveBackgroundButton2.SetBinding(ImageButton.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.RemoveBackgroundCommand));
        // AddBorderButton is a ProceduralCutBorderView, so it binds IsNeededProperty rather than a
        // button property. The slider and the next buttons share one enabling flag.
        this.AddBorderButton.SetBinding(ProceduralCutBorderView.IsNeededProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderToImageAvailable));
        this.BorderSlider.SetBinding(RoundedSlider.EnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderToImageAvailableEnabled));
        this.SvgToPathsButton.SetBinding(ImageButton.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderToImageAvailableEnabled));
        this.ImportPathOrImageButton.SetBinding(Button.CommandProperty, nameof(CraftingMachineCanvasPageViewModel.NavigateAddBorderInPathAndImage));
        this.ImportPathOrImageButton.SetBinding(Button.IsEnabledProperty, nameof(CraftingMachineCanvasPageViewModel.IsAddBorderToImageAvailableEnabled));
    }
}
