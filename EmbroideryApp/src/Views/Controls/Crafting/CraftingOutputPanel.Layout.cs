/*
 * Builds the output panel's view tree in code: a scroll view holding a stack with a heading, a
 * machine picker, and send or add-machine buttons. Which button shows depends on whether the
 * machine list is empty, and a warning appears when grid elements are outside. All bindings are
 * path-only, so they resolve against the inherited binding context.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using System.Diagnostics.CodeAnalysis;
using EmbroideryApp.Controls;
using EmbroideryApp.CustomControls;
using EmbroideryApp.Extensions;
using EmbroideryApp.Models;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingOutputPanel : ContentView
{
    private StackLayout outputPanel;
    private PickerEx machinePicker;
    private BoxView ManageMachinesIndicator;

    /// <summary>
    /// The scroll view's negative margin and the stack's matching positive margin cancel out,
    /// keeping a 32 inset; on Mac Catalyst only the right edge does this.
    /// </summary>
    private void InitializeComponent()
    {
        var isNot = FindResource("IsNot") as IValueConverter;

        var scrollView = new ScrollView();
        scrollView.Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst
            ? new Thickness(0, 0, -32, 0)
            : new Thickness(-32, -32, -32, -32);

        outputPanel = new StackLayout();
        outputPanel.Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst
            ? new Thickness(0, 0, 32, 0)
            : new Thickness(32, 32, 32, 32);
        outputPanel.Spacing = 32;

        // Heading
        var headingLabel = new Label();
        headingLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.common_label_menu_group_output));
        headingLabel.StyleClass = new List<string> { "LabelPanelHeading" };
        headingLabel.AutomationId = "automation_output_lbl_outputpanel";
        headingLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_label_output);
        outputPanel.Children.Add(headingLabel);

        var machineSection = new StackLayout();
        machineSection.Spacing = 16;

        var machineLabel = new Label();
        machineLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_project_canvas_label_machine));
        machineLabel.StyleClass = new List<string> { "LabelPanelSubHeadingT" };
        machineLabel.AutomationId = "automation_machine_lbl_outputpanel";
        machineLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_label_send_to);
        machineSection.Children.Add(machineLabel);

        // Machine picker
        machinePicker = new PickerEx();
        machinePicker.SetValue(PickerEx.FontSizeProperty, 14d);
        machinePicker.AutomationId = "automation_machinepicker_pickerex_outputpanel";
        machinePicker.SetDynamicResource(Frame.BorderColorProperty, "EmbroideryHighlightColor");
        machinePicker.SetBinding(PickerEx.TitleProperty, new Binding("SelectedCraftingMachine.DisplayName"));
        machinePicker.SetBinding(PickerEx.ItemsSourceProperty, new Binding("CraftingMachineItems"));
        machinePicker.SetBinding(PickerEx.SelectedItemProperty, new Binding("SelectedCraftingMachine"));
        machinePicker.SetBinding(PickerEx.SelectionChangedCommandProperty, new Binding("SelectedCraftingMachineChanged"));
        machinePicker.SetValue(PickerEx.SelectionChangedCommandParameterProperty, machinePicker);
        machinePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        machinePicker.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_picker_send_to);
        machineSection.Children.Add(machinePicker);

        // Send to machine
        var startBorder = new Border();
        startBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));

        var startButton = new Button();
        startButton.Margin = new Thickness(0, 8, 0, 0);
        startButton.SetValue(Button.TextProperty, Translate(LanguageKeys.crafting_project_output_panel_button_send_to_machine));
        startButton.SetValue(HelpView.HintProperty, "Start");
        startButton.HeightRequest = 44;
        startButton.StyleClass = new List<string> { "OKButton" };
        startButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        startButton.Padding = new Thickness(5, 0, 5, 0);
        startButton.AutomationId = "automation_sendtomachine_btn_outputpanel";
        startButton.SetBinding(Button.CommandProperty, new Binding("CraftingProject"));
        startButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_button_start);
        startButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("StartButtonEnabled"));
        startButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));

        var disabledTrigger = new DataTrigger(typeof(Button))
        {
            Binding = new Binding("StartButtonEnabled"),
            Value = "False"
        };
        disabledTrigger.Setters.Add(new Setter
        {
            Property = VisualElement.BackgroundColorProperty,
            Value = new DynamicResource("PanelButtonPressedInactiveBackground")
        });
        disabledTrigger.Setters.Add(new Setter
        {
            Property = Button.TextColorProperty,
            Value = new DynamicResource("PanelButtonInactiveText")
        });
        startButton.Triggers.Add(disabledTrigger);

        startBorder.Content = startButton;
        machineSection.Children.Add(startBorder);

        // Add new machine
        var addMachineBorder = new Border();
        addMachineBorder.Margin = new Thickness(0, 8, 0, 0);
        addMachineBorder.HeightRequest = 44;
        addMachineBorder.Padding = new Thickness(5, 0, 5, 0);
        addMachineBorder.AutomationId = "automation_addnewmachine_btn_outputpanel";
        addMachineBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("CraftingMachinesListIsEmpty"));
        addMachineBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10, 10, 10, 10) };
        addMachineBorder.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_button_add_machine);
        addMachineBorder.StyleClass = new List<string> { "OKButtonBorder" };
        addMachineBorder.SetValue(HelpView.HintProperty, "Add new Machine");

        var addMachineTap = new TapGestureRecognizer();
        addMachineTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ConnectionSetupButton"));
        addMachineBorder.GestureRecognizers.Add(addMachineTap);

        var addMachineLabel = new Label();
        addMachineLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_send_to_cutter_btn_label_add_new_machine));
        addMachineLabel.VerticalOptions = LayoutOptions.Center;
        addMachineLabel.HorizontalOptions = LayoutOptions.Center;
        addMachineLabel.StyleClass = new List<string> { "OKButtonBorderLabel" };
        addMachineLabel.LineBreakMode = LineBreakMode.TailTruncation;
        addMachineLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        addMachineBorder.Content = addMachineLabel;
        machineSection.Children.Add(addMachineBorder);

        // Warning for elements outside the work area
        var warningGrid = new Grid();
        warningGrid.Margin = new Thickness(0);
        warningGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGridElementOutside"));
        warningGrid.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition(GridLength.Star),
            new RowDefinition(GridLength.Star));

        var warningImage = new Image();
        warningImage.HeightRequest = 44;
        Grid.SetColumn(warningImage, 0);
        warningImage.AutomationId = "automation_warning_img_outputpanel";
        warningImage.HorizontalOptions = LayoutOptions.Start;
        warningImage.WidthRequest = 44;

        var warningIcon = new FontImageSource();
        warningIcon.SetValue(FontImageSource.FontFamilyProperty, FindResource("FontIcons"));
        warningIcon.Glyph = FontIcons.Warning;
        warningIcon.SetDynamicResource(FontImageSource.ColorProperty, "ErrorColor");
        warningIcon.Size = 44;
        warningImage.Source = warningIcon;
        warningGrid.Children.Add(warningImage);

        var warningLabel = new Label();
        Grid.SetColumn(warningLabel, 1);
        warningLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_machine_output_warning_label));
        warningLabel.SetDynamicResource(Label.TextColorProperty, "ErrorColor");
        warningLabel.FontSize = 14;
        warningLabel.Margin = new Thickness(50, 0, 0, 0);
        warningLabel.AutomationId = "automation_warning_lbl_outputpanel";
        warningLabel.VerticalOptions = LayoutOptions.Center;
        warningLabel.MaxLines = 3;
        warningLabel.LineHeight = GetWarningLineHeight();
        warningLabel.LineBreakMode = LineBreakMode.WordWrap;
        warningLabel.FontFamily = "PoppinsSemiBold";
        warningGrid.Children.Add(warningLabel);

        machineSection.Children.Add(warningGrid);
        outputPanel.Children.Add(machineSection);

        // Manage machines
        var manageMachinesGrid = new Grid();

        var manageMachinesButton = new EmbIconTextButton();
        Grid.SetColumn(manageMachinesButton, 0);
        manageMachinesButton.LabelTextValue = (string)Translate(LanguageKeys.crafting_output_panel_manage_machines);
        manageMachinesButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("CuttingMachineButton"));
        manageMachinesButton.AutomationId = "automation_managemachines_embicontextbtn_outputpanel";
        manageMachinesButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Manage_machines);
        manageMachinesButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        manageMachinesButton.LabelStyleClassValue = new List<string> { "LabelBody2" };
        manageMachinesButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_label_cutting_machine);
        manageMachinesGrid.Children.Add(manageMachinesButton);

        ManageMachinesIndicator = new BoxView();
        ManageMachinesIndicator.IsVisible = true;
        ManageMachinesIndicator.Color = Colors.Red;
        ManageMachinesIndicator.WidthRequest = 12;
        ManageMachinesIndicator.HeightRequest = 12;
        ManageMachinesIndicator.Margin = new Thickness(30, 8, 0, 0);
        ManageMachinesIndicator.HorizontalOptions = LayoutOptions.Start;
        ManageMachinesIndicator.VerticalOptions = LayoutOptions.Start;
        ManageMachinesIndicator.CornerRadius = new CornerRadius(6);
        manageMachinesGrid.Children.Add(ManageMachinesIndicator);

        outputPanel.Children.Add(manageMachinesGrid);

        var divider = new BoxView();
        divider.StyleClass = new List<string> { "PanelDivider" };
        divider.IsVisible = false;
        outputPanel.Children.Add(divider);

        // Machine options
        var machineOptions = new StackLayout();
        machineOptions.Spacing = 24;
        machineOptions.IsVisible = false;

        var machineInfoButton = new EmbIconTextButton();
        machineInfoButton.LabelTextValue = (string)Translate(LanguageKeys.crafting_project_output_panel_machine_information);
        machineInfoButton.LabelStyleClassValue = new List<string> { "LabelBody2" };
        machineInfoButton.AutomationId = "automation_machineinfo_embicontextbtn_outputpanel";
        machineInfoButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        machineInfoButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        machineInfoButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("MachineInformationCommand"));
        machineInfoButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Tab_info);
        machineInfoButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        machineInfoButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_crafting_machine_info_popup);
        machineOptions.Children.Add(machineInfoButton);

        var firmwareGrid = new Grid();

        var updateFirmwareButton = new EmbIconTextButton();
        Grid.SetRow(updateFirmwareButton, 0);
        updateFirmwareButton.LabelTextValue = (string)Translate(LanguageKeys.crafting_project_output_panel_update_firmware);
        updateFirmwareButton.LabelStyleClassValue = new List<string> { "LabelBody2" };
        updateFirmwareButton.AutomationId = "automation_updatefirmware_embicontextbtn_outputpanel";
        updateFirmwareButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        updateFirmwareButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        updateFirmwareButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        updateFirmwareButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("UpdateFirmwareCommand"));
        updateFirmwareButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Update_firmware);
        updateFirmwareButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_crafting_firmware_update_popup);
        firmwareGrid.Children.Add(updateFirmwareButton);

        var firmwareIndicator = new BoxView();
        Grid.SetRow(firmwareIndicator, 0);
        firmwareIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowRedDotUpdateButton"));
        firmwareIndicator.Color = Colors.Red;
        firmwareIndicator.WidthRequest = 12;
        firmwareIndicator.HeightRequest = 12;
        firmwareIndicator.Margin = new Thickness(28, 7, 0, 0);
        firmwareIndicator.HorizontalOptions = LayoutOptions.Start;
        firmwareIndicator.VerticalOptions = LayoutOptions.Start;
        firmwareIndicator.CornerRadius = new CornerRadius(6);
        firmwareGrid.Children.Add(firmwareIndicator);

        machineOptions.Children.Add(firmwareGrid);

        var languageGrid = new Grid();
        languageGrid.Margin = new Thickness(0, 10, 0, 0);

        var languageButton = new EmbIconTextButton();
        languageButton.LabelTextValue = (string)Translate(LanguageKeys.emb_select_language);
        languageButton.LabelStyleClassValue = new List<string> { "LabelBody2" };
        languageButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        languageButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
        languageButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("SelectLanguageCommand"));
        languageButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Language);
        languageButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        languageButton.SetValue(EmbIconButtonBase.FontIconsGlyphSizeProperty, 44d);
        languageButton.Margin = new Thickness(0, 0, 0, 0);
        languageGrid.Children.Add(languageButton);

        machineOptions.Children.Add(languageGrid);
        outputPanel.Children.Add(machineOptions);

        scrollView.Content = outputPanel;
        Content = scrollView;
    }

    private static object Translate(string key)
    {
        return ((IMarkupExtension)new I18n { Name = key }).ProvideValue(null);
    }

    private object FindResource(string key)
    {
        // This view's own resources win over application ones; null when neither has the key.
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    private static double GetWarningLineHeight()
    {
        var platform = DeviceInfo.Platform;
        // iOS and Mac Catalyst get 0.9, Windows and Android 1.25, others 1.
        if (platform == DevicePlatform.MacCatalyst || platform == DevicePlatform.iOS)
            return 0.9;
        if (platform == DevicePlatform.WinUI || platform == DevicePlatform.Android)
            return 1.25;
        return 1;
    }
}
