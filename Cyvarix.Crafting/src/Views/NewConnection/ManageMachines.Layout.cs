/*
 * Builds the modal machine-management page in code; every binding resolves against the page's
 * BindingContext, and the info, firmware and language actions enable only when
 * CraftingMachinesListIsEmpty is false.
 */
using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class ManageMachines : ContentPage, INavigationParameterReceiver, INavigatedFrom
{
    public ManageMachines()
    {
        // Calls the hand-written layout builder below.
        InitializeComponent();
    }

    private Frame mainFrame;
    private Grid mainGrid, okCancelGrid;
    private ScrollView scrollVw;
    private StackLayout machineList;
    /// <summary>
    /// Red dot over the firmware button, created hidden.
    /// </summary>
    private BoxView FirmwareUpdateIndicator;
    private HelpView helpView;
    private void InitializeComponent()
    {
        bool isMac = DeviceInfo.Platform == DevicePlatform.MacCatalyst;
        var isNot = (IValueConverter)Application.Current.Resources["IsNot"];

        Shell.SetPresentationMode(this, PresentationMode.Modal);
        BackgroundColor = new Color(0f, 0f, 0f, 0.1254902f);

        var rootGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) }
        };

        mainFrame = new Frame
        {
            CornerRadius = 12f,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = isMac ? 450d : 370d,
            HeightRequest = isMac ? 650d : 550d,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Padding = isMac ? new Thickness(10d) : new Thickness(0d),
            Margin = new Thickness(0d),
            AutomationId = "automation_mainFrame_frame_managemachine"
        };

        mainGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(68d))
            },
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand,
            RowSpacing = 16d,
            Margin = new Thickness(32d, 0d, 0d, 0d),
            Padding = new Thickness(0d)
        };

        // Header
        var headerGrid = new Grid
        {
            Margin = new Thickness(0d),
            Padding = new Thickness(0d),
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(44d)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(44d))
            }
        };
        Grid.SetRow(headerGrid, 0);

        var titleLabel = new Label
        {
            Text = (string)((IMarkupExtension)new I18n { Name = LanguageKeys.crafting_output_panel_manage_machines }).ProvideValue(null),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0d, 8d, 0d, 0d),
            AutomationId = "automation_managetitle_lbl_managemachine",
            StyleClass = new List<string> { "LabelPanelHeadingT" }
        };
        Grid.SetColumn(titleLabel, 0);
        Grid.SetColumnSpan(titleLabel, 2);
        titleLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_header_manage_machines);
        headerGrid.Children.Add(titleLabel);

        var helpFrame = new Frame
        {
            HeightRequest = 44d,
            WidthRequest = 44d,
            Padding = new Thickness(0d),
            HasShadow = false,
            VerticalOptions = LayoutOptions.Center,
            CornerRadius = 12f,
            AutomationId = "automation_managehelp_frame_managemachine",
            Margin = isMac ? new Thickness(-8d, 0d, 8d, 0d) : new Thickness(-8d, 8d, 8d, 0d),
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(helpFrame, 2);
        helpFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("HelpButtonBackgroundColor"));

        var helpLabel = new Label
        {
            HeightRequest = 44d,
            WidthRequest = 44d,
            Padding = new Thickness(0d),
            Text = FontIcons.Help,
            FontFamily = (string)Application.Current.Resources["FontIcons"],
            FontSize = 44d,
            AutomationId = "automation_managehelp_lbl_managemachine",
            Margin = isMac ? new Thickness(-2d, 0d, 0d, 0d) : new Thickness(0d)
        };
        helpLabel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("HelpButtonBackgroundColor"));
        helpLabel.SetBinding(Label.TextColorProperty, new Binding("HelpButtonIconColor"));
        helpLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        helpLabel.SetValue(HelpView.IDProperty, "not_a_helpid_toggle_help_mode");

        var helpTap = new TapGestureRecognizer();
        helpTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ToggleHelpMode"));
        helpTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        helpLabel.GestureRecognizers.Add(helpTap);

        helpFrame.Content = helpLabel;
        headerGrid.Children.Add(helpFrame);
        mainGrid.Children.Add(headerGrid);

        // Machine list
        var machinesGrid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto) },
            RowSpacing = 24d,
            Margin = new Thickness(0d, -10d, 32d, 0d),
            Padding = new Thickness(0d)
        };
        Grid.SetRow(machinesGrid, 1);

        var machineListFrame = new Frame
        {
            Margin = isMac ? new Thickness(0d, 30d, 0d, 0d) : new Thickness(0d),
            Padding = new Thickness(0d),
            VerticalOptions = LayoutOptions.StartAndExpand,
            AutomationId = "automation_machinelist_frame_managemachine",
            CornerRadius = 5f,
            HeightRequest = 180d,
            HasShadow = false
        };
        Grid.SetRow(machineListFrame, 0);
        machineListFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "PanelButtonBorder");
        machineListFrame.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_manage_machines_machines_list);

        scrollVw = new ScrollView
        {
            Margin = new Thickness(0d, 8d, 0d, 8d),
            Padding = new Thickness(0d),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        machineList = new StackLayout
        {
            Margin = new Thickness(0d),
            Padding = new Thickness(0d),
            Spacing = 0d,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.StartAndExpand
        };
        machineList.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("Machines"));
        BindableLayout.SetItemTemplate(machineList, CreateMachineItemTemplate());

        scrollVw.Content = machineList;
        machineListFrame.Content = scrollVw;
        machinesGrid.Children.Add(machineListFrame);

        var machineButtonsGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            VerticalOptions = LayoutOptions.StartAndExpand,
            RowSpacing = 18d,
            Margin = new Thickness(0d, -10d, 0d, 0d),
            HorizontalOptions = LayoutOptions.End,
            ColumnSpacing = 8d
        };
        Grid.SetRow(machineButtonsGrid, 1);

        var renameButton = new EmbIconButton
        {
            LabelStyleClassValue = new List<string> { "LabelBody2" },
            AutomationId = "automation_rename_embicon_managemachine"
        };
        Grid.SetColumn(renameButton, 0);
        renameButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("IsRenameAndDeleteBtnEnabled"));
        renameButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("RenameMachineCommand"));
        renameButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Rename);
        renameButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        renameButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        renameButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_manage_machines_rename_button);
        machineButtonsGrid.Children.Add(renameButton);

        var deleteButton = new EmbIconButton
        {
            LabelStyleClassValue = new List<string> { "LabelBody2" },
            AutomationId = "automation_delete_embicon_managemachine"
        };
        Grid.SetColumn(deleteButton, 1);
        deleteButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("IsRenameAndDeleteBtnEnabled"));
        deleteButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("DeleteMachineCommand"));
        deleteButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Delete);
        deleteButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        deleteButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        deleteButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_manage_machines_delete_button);
        machineButtonsGrid.Children.Add(deleteButton);

        var addMachineButton = new EmbIconButton
        {
            LabelStyleClassValue = new List<string> { "LabelBody2" },
            AutomationId = "automation_addnew_embicon_managemachine"
        };
        Grid.SetColumn(addMachineButton, 2);
        addMachineButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("AddNewMachineCommand"));
        addMachineButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Add_machine);
        addMachineButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        addMachineButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        addMachineButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_manage_machines_add_new_machine_button);
        machineButtonsGrid.Children.Add(addMachineButton);

        machinesGrid.Children.Add(machineButtonsGrid);
        mainGrid.Children.Add(machinesGrid);

        // Machine actions
        var machineActions = new StackLayout
        {
            Margin = new Thickness(0d, -20d, 32d, 0d)
        };
        Grid.SetRow(machineActions, 2);

        var separator = new BoxView
        {
            HeightRequest = 1d,
            BackgroundColor = Colors.Gray,
            Margin = new Thickness(0d, 16d)
        };
        machineActions.Children.Add(separator);

        var machineInfoButton = new EmbIconTextButton
        {
            LabelTextValue = (string)((IMarkupExtension)new I18n { Name = LanguageKeys.crafting_project_output_panel_machine_information }).ProvideValue(null),
            LabelStyleClassValue = new List<string> { "LabelBody2" },
            AutomationId = "automation_machineinfo_embicon_managemachine",
            Margin = new Thickness(0d, 0d, 0d, 0d)
        };
        machineInfoButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        machineInfoButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        machineInfoButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("MachineInformationCommand"));
        machineInfoButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        machineInfoButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Tab_info);
        machineInfoButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        machineInfoButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_crafting_machine_info_popup);
        machineActions.Children.Add(machineInfoButton);

        var firmwareGrid = new Grid();

        var firmwareButton = new EmbIconTextButton
        {
            LabelTextValue = (string)((IMarkupExtension)new I18n { Name = LanguageKeys.crafting_project_output_panel_update_firmware }).ProvideValue(null),
            LabelStyleClassValue = new List<string> { "LabelBody2" },
            AutomationId = "automation_machineinfo_embicon_managemachine",
            Margin = new Thickness(0d, 10d, 0d, 0d)
        };
        Grid.SetColumn(firmwareButton, 0);
        firmwareButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("FirmwareUpdateCommand"));
        firmwareButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        firmwareButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        firmwareButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        firmwareButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Update_firmware);
        firmwareButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        firmwareButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_crafting_firmware_update_popup);
        firmwareGrid.Children.Add(firmwareButton);

        FirmwareUpdateIndicator = new BoxView
        {
            IsVisible = false,
            Color = Colors.Red,
            WidthRequest = 12d,
            HeightRequest = 12d,
            Margin = new Thickness(28d, 15d, 0d, 0d),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Start,
            CornerRadius = new CornerRadius(6d)
        };
        firmwareGrid.Children.Add(FirmwareUpdateIndicator);
        machineActions.Children.Add(firmwareGrid);

        var languageGrid = new Grid
        {
            Margin = new Thickness(0d, 10d, 0d, 0d)
        };

        var languageButton = new EmbIconTextButton
        {
            LabelTextValue = (string)((IMarkupExtension)new I18n { Name = LanguageKeys.crafting_firmware_ug_select_language }).ProvideValue(null),
            LabelStyleClassValue = new List<string> { "LabelBody2" },
            Margin = new Thickness(0d, 0d, 0d, 0d)
        };
        languageButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        languageButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        languageButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("SelectLanguageCommand"));
        languageButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        languageButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Language);
        languageButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        languageButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_output_manage_machines_select_language);
        languageGrid.Children.Add(languageButton);
        machineActions.Children.Add(languageGrid);

        mainGrid.Children.Add(machineActions);

        // OK button
        okCancelGrid = new Grid
        {
            VerticalOptions = LayoutOptions.StartAndExpand,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Star) },
            Margin = isMac ? new Thickness(0d, 0d, 32d, -20d) : new Thickness(0d, 0d, 32d, 16d),
            ColumnSpacing = 16d
        };
        Grid.SetRow(okCancelGrid, 3);

        var okButton = new Button
        {
            Text = (string)((IMarkupExtension)new I18n { Name = LanguageKeys.emb_btn_ok }).ProvideValue(null),
            StyleClass = new List<string> { "OKButton" },
            WidthRequest = 132d,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HeightRequest = 44d,
            AutomationId = "automation_ok_btn_managemachine"
        };
        Grid.SetColumn(okButton, 1);
        okButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        okButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_manage_machines_ok_button);
        okButton.SetBinding(Button.CommandProperty, new Binding("ApplyManageMachinesCommand"));
        okCancelGrid.Children.Add(okButton);
        mainGrid.Children.Add(okCancelGrid);

        // Help overlay
        helpView = new HelpView();
        Grid.SetRow(helpView, 0);
        Grid.SetRowSpan(helpView, 4);
        helpView.SetBinding(HelpView.IsInHelpModeProperty, new Binding("IsInHelpMode"));
        helpView.SetBinding(HelpView.HelpCommandProperty, new Binding("HelpCommand"));
        helpView.SetValue(HelpView.SearchElementProperty, mainGrid);
        mainGrid.Children.Add(helpView);

        mainFrame.Content = mainGrid;
        rootGrid.Children.Add(mainFrame);

        var busyIndicator = new ActivityIndicator
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
        busyIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "AccentColor");
        rootGrid.Children.Add(busyIndicator);

        Content = rootGrid;
    }
}
