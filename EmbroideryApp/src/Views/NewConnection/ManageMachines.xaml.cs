/*
 * Builds the machine-management page's visual tree in code and connects every control to
 * ManageMachinesViewModel through bindings by property name. No control keeps a reference to the
 * view model, so the bindings resolve against whatever BindingContext the page is given. The
 * layout stacks a help button, then either the machine list or its empty-state label, then the
 * action buttons. A transparent help-mode overlay and a busy indicator are layered above it in one
 * Grid.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using EmbroideryApp.ViewModels;
using quasaBex.App.Shared.Services;

namespace EmbroideryApp.Views.NewConnection;

public partial class ManageMachines : ContentPage, INavigationParameterReceiver, INavigatedFrom
{
    private View BuildLayout()
    {
        // One converter instance serves every binding that should be true only when the list has
        // machines: CraftingMachinesListIsEmpty = true becomes false.
        var invertedBool = new InvertedBoolConverter();

        var helpButton = new Button();
        // The background and the border both bind to HelpButtonBackgroundColor, so the border
        // always matches the fill.
        helpButton.SetBinding(VisualElement.BackgroundColorProperty, nameof(ManageMachinesViewModel.HelpButtonBackgroundColor));
        helpButton.SetBinding(Button.BorderColorProperty, nameof(ManageMachinesViewModel.HelpButtonBackgroundColor));
        helpButton.SetBinding(Button.TextColorProperty, nameof(ManageMachinesViewModel.HelpButtonIconColor));
        helpButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.ToggleHelpMode));

        var machinesList = new CollectionView();
        // Binding BindingContext to "." makes the list's context the same object as its parent's
        // context, so ItemsSource below resolves against the view model.
        machinesList.SetBinding(BindableObject.BindingContextProperty, ".");
        machinesList.SetBinding(ItemsView.ItemsSourceProperty, nameof(ManageMachinesViewModel.Machines));

        var renameButton = new Button();
        // Rename and delete share one enable flag, so they always switch on and off together.
        renameButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ManageMachinesViewModel.IsRenameAndDeleteBtnEnabled));
        renameButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.RenameMachineCommand));

        var deleteButton = new Button();
        deleteButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ManageMachinesViewModel.IsRenameAndDeleteBtnEnabled));
        deleteButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.DeleteMachineCommand));

        var addButton = new Button();
        addButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.AddNewMachineCommand));

        var informationButton = new Button();
        informationButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ManageMachinesViewModel.CraftingMachinesListIsEmpty), converter: invertedBool);

        var firmwareButton = new Button();
        firmwareButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ManageMachinesViewModel.CraftingMachinesListIsEmpty), converter: invertedBool);

        informationButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.MachineInformationCommand));
        firmwareButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.FirmwareUpdateCommand));

        var emptyListView = new Label();
        // This label and the scroll view bind the same flag, one directly and one inverted, so
        // exactly one of them is visible at a time.
        emptyListView.SetBinding(VisualElement.IsVisibleProperty, nameof(ManageMachinesViewModel.CraftingMachinesListIsEmpty));

        var machinesScrollView = new ScrollView { Content = machinesList };
        machinesScrollView.SetBinding(VisualElement.IsVisibleProperty, nameof(ManageMachinesViewModel.CraftingMachinesListIsEmpty), converter: invertedBool);

        var externalMachineButton = new Button();
        externalMachineButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ManageMachinesViewModel.CraftingMachinesListIsEmpty), converter: invertedBool);

        var languageButton = new Button();
        languageButton.SetBinding(VisualElement.IsEnabledProperty, nameof(ManageMachinesViewModel.CraftingMachinesListIsEmpty), converter: invertedBool);
        languageButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.SelectLanguageCommand));

        externalMachineButton.SetBinding(Button.CommandProperty, nameof(ManageMachinesViewModel.ApplyManageMachinesCommand));

        var helpTap = new TapGestureRecognizer();
        // The overlay is transparent but still receives taps while visible. In help mode,
        // HelpCommand handles taps instead of the controls beneath.
        var helpOverlay = new Grid { BackgroundColor = Colors.Transparent };
        helpOverlay.SetBinding(VisualElement.IsVisibleProperty, nameof(ManageMachinesViewModel.IsInHelpMode));
        helpTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ManageMachinesViewModel.HelpCommand));
        helpOverlay.GestureRecognizers.Add(helpTap);

        var busyIndicator = new ActivityIndicator();
        // Visibility and animation both follow IsBusy, so the indicator is hidden and stopped
        // together.
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(ManageMachinesViewModel.IsBusy));
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ManageMachinesViewModel.IsBusy));

        var buttons = new HorizontalStackLayout
        {
            Children = { renameButton, deleteButton, addButton, informationButton, firmwareButton }
        };

        var content = new VerticalStackLayout
        {
            Children = { helpButton, emptyListView, machinesScrollView, buttons, externalMachineButton, languageButton }
        };

        // All three children share the Grid's single cell, and their order sets the stacking: the
        // overlay covers the content, and the busy indicator is drawn on top of both.
        return new Grid
        {
            Children = { content, helpOverlay, busyIndicator }
        };
    }
}
