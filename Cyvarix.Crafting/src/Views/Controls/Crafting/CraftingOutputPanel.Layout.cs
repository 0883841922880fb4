/*
 * Builds the output panel's controls in code: a scroll view holding a heading, a machine picker,
 * send and add buttons, a warning, a manage-machines entry and hidden machine options. Controls
 * bind to the inherited binding context. The send and add buttons swap visibility on
 * CraftingMachinesListIsEmpty, through the IsNot converter.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Graphics;

using ICommand = System.Windows.Input.ICommand;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingOutputPanel : ContentView
{
	private StackLayout outputPanel;
	private PickerEx machinePicker;
	private BoxView ManageMachinesIndicator;

	/// <summary>
	/// The scroll view's negative margin and the stack's equal positive margin cancel out, so the
	/// content keeps its place while the scroll area reaches 32 units beyond it (on MacCatalyst,
	/// only on the right).
	/// </summary>
	private void InitializeComponent()
	{
		var isNot = (IValueConverter)GetStaticResource("IsNot");

		var scrollView = new ScrollView
		{
			Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(0, 0, -32, 0) : new Thickness(-32)
		};

		outputPanel = new StackLayout
		{
			Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst ? new Thickness(0, 0, 32, 0) : new Thickness(32),
			Spacing = 32
		};

		// Output heading
		var outputLabel = new Label
		{
			StyleClass = new List<string> { "LabelPanelHeading" },
			AutomationId = "automation_output_lbl_outputpanel"
		};
		outputLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.common_label_menu_group_output));
		outputLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_label_output);
		outputPanel.Children.Add(outputLabel);

		var machineSection = new StackLayout { Spacing = 16 };

		var machineLabel = new Label
		{
			StyleClass = new List<string> { "LabelPanelSubHeadingT" },
			AutomationId = "automation_machine_lbl_outputpanel"
		};
		machineLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_project_canvas_label_machine));
		machineLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_label_send_to);
		machineSection.Children.Add(machineLabel);

		// Machine selection
		machinePicker = new PickerEx();
		machinePicker.SetValue(PickerEx.FontSizeProperty, 14d);
		machinePicker.AutomationId = "automation_machinepicker_pickerex_outputpanel";
		machinePicker.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "EmbroideryHighlightColor");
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

		var startButton = new Button
		{
			Margin = new Thickness(0, 8, 0, 0),
			HeightRequest = 44,
			StyleClass = new List<string> { "OKButton" },
			Padding = new Thickness(5, 0, 5, 0),
			AutomationId = "automation_sendtomachine_btn_outputpanel"
		};
		startButton.SetValue(Button.TextProperty, Translate(LanguageKeys.crafting_project_output_panel_button_send_to_machine));
		startButton.SetValue(HelpView.HintProperty, "Start");
		startButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		startButton.SetBinding(Button.CommandProperty, new Binding("CraftingProject"));
		startButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_button_start);
		startButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("StartButtonEnabled"));
		startButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));

		var startDisabledTrigger = new DataTrigger(typeof(Button))
		{
			Binding = new Binding("StartButtonEnabled"),
			Value = "False"
		};
		startDisabledTrigger.Setters.Add(new Setter
		{
			Property = VisualElement.BackgroundColorProperty,
			Value = new DynamicResource("PanelButtonPressedInactiveBackground")
		});
		startDisabledTrigger.Setters.Add(new Setter
		{
			Property = Button.TextColorProperty,
			Value = new DynamicResource("PanelButtonInactiveText")
		});
		startButton.Triggers.Add(startDisabledTrigger);

		startBorder.Content = startButton;
		machineSection.Children.Add(startBorder);

		// Add new machine
		var addMachineBorder = new Border
		{
			Margin = new Thickness(0, 8, 0, 0),
			HeightRequest = 44,
			Padding = new Thickness(5, 0, 5, 0),
			AutomationId = "automation_addnewmachine_btn_outputpanel",
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
			StyleClass = new List<string> { "OKButtonBorder" }
		};
		addMachineBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("CraftingMachinesListIsEmpty"));
		addMachineBorder.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_button_add_machine);
		addMachineBorder.SetValue(HelpView.HintProperty, "Add new Machine");

		var addMachineTap = new TapGestureRecognizer();
		addMachineTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ConnectionSetupButton"));
		addMachineBorder.GestureRecognizers.Add(addMachineTap);

		var addMachineLabel = new Label
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			StyleClass = new List<string> { "OKButtonBorderLabel" },
			LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation
		};
		addMachineLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_send_to_cutter_btn_label_add_new_machine));
		addMachineLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		addMachineBorder.Content = addMachineLabel;
		machineSection.Children.Add(addMachineBorder);

		// Warning for elements outside the cutting area
		var warningGrid = new Grid
		{
			Margin = new Thickness(0),
			RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Star))
		};
		warningGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGridElementOutside"));

		var warningIcon = new FontImageSource
		{
			FontFamily = (string)GetStaticResource("FontIcons"),
			Glyph = FontIcons.Warning,
			Size = 44
		};
		warningIcon.SetDynamicResource(FontImageSource.ColorProperty, "ErrorColor");

		var warningImage = new Image
		{
			HeightRequest = 44,
			AutomationId = "automation_warning_img_outputpanel",
			HorizontalOptions = LayoutOptions.Start,
			WidthRequest = 44,
			Source = warningIcon
		};
		Grid.SetColumn(warningImage, 0);
		warningGrid.Children.Add(warningImage);

		var warningLabel = new Label
		{
			FontSize = 14,
			Margin = new Thickness(50, 0, 0, 0),
			AutomationId = "automation_warning_lbl_outputpanel",
			VerticalOptions = LayoutOptions.Center,
			MaxLines = 3,
			LineHeight = GetPlatformLineHeight(),
			LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap,
			FontFamily = "PoppinsSemiBold"
		};
		Grid.SetColumn(warningLabel, 1);
		warningLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_machine_output_warning_label));
		warningLabel.SetDynamicResource(Label.TextColorProperty, "ErrorColor");
		warningGrid.Children.Add(warningLabel);

		machineSection.Children.Add(warningGrid);
		outputPanel.Children.Add(machineSection);

		// Manage machines
		var manageMachinesGrid = new Grid();

		var manageMachinesButton = new EmbIconTextButton
		{
			LabelTextValue = (string)Translate(LanguageKeys.crafting_output_panel_manage_machines),
			AutomationId = "automation_managemachines_embicontextbtn_outputpanel",
			LabelStyleClassValue = new List<string> { "LabelBody2" }
		};
		Grid.SetColumn(manageMachinesButton, 0);
		manageMachinesButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("CuttingMachineButton"));
		manageMachinesButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Manage_machines);
		manageMachinesButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		manageMachinesButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_output_panel_label_cutting_machine);
		manageMachinesGrid.Children.Add(manageMachinesButton);

		ManageMachinesIndicator = new BoxView
		{
			IsVisible = true,
			Color = Colors.Red,
			WidthRequest = 12,
			HeightRequest = 12,
			Margin = new Thickness(30, 8, 0, 0),
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Start,
			CornerRadius = new CornerRadius(6)
		};
		manageMachinesGrid.Children.Add(ManageMachinesIndicator);
		outputPanel.Children.Add(manageMachinesGrid);

		var divider = new BoxView
		{
			StyleClass = new List<string> { "PanelDivider" },
			IsVisible = false
		};
		outputPanel.Children.Add(divider);

		// Machine options
		var machineOptions = new StackLayout
		{
			Spacing = 24,
			IsVisible = false
		};

		var machineInfoButton = new EmbIconTextButton
		{
			LabelTextValue = (string)Translate(LanguageKeys.crafting_project_output_panel_machine_information),
			LabelStyleClassValue = new List<string> { "LabelBody2" },
			AutomationId = "automation_machineinfo_embicontextbtn_outputpanel"
		};
		machineInfoButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
		machineInfoButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
		machineInfoButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("MachineInformationCommand"));
		machineInfoButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Tab_info);
		machineInfoButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		machineInfoButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_crafting_machine_info_popup);
		machineOptions.Children.Add(machineInfoButton);

		var firmwareGrid = new Grid();

		var updateFirmwareButton = new EmbIconTextButton
		{
			LabelTextValue = (string)Translate(LanguageKeys.crafting_project_output_panel_update_firmware),
			LabelStyleClassValue = new List<string> { "LabelBody2" },
			AutomationId = "automation_updatefirmware_embicontextbtn_outputpanel"
		};
		Grid.SetRow(updateFirmwareButton, 0);
		updateFirmwareButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
		updateFirmwareButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
		updateFirmwareButton.SetBinding(EmbIconButtonBase.IsAvailableProperty, new Binding("CraftingMachinesListIsEmpty", converter: isNot));
		updateFirmwareButton.SetBinding(EmbIconButtonBase.CommandProperty, new Binding("UpdateFirmwareCommand"));
		updateFirmwareButton.SetValue(EmbIconButtonBase.FontIconsGlyphProperty, FontIcons.Update_firmware);
		updateFirmwareButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_crafting_machine_crafting_firmware_update_popup);
		firmwareGrid.Children.Add(updateFirmwareButton);

		var firmwareIndicator = new BoxView
		{
			Color = Colors.Red,
			WidthRequest = 12,
			HeightRequest = 12,
			Margin = new Thickness(28, 7, 0, 0),
			HorizontalOptions = LayoutOptions.Start,
			VerticalOptions = LayoutOptions.Start,
			CornerRadius = new CornerRadius(6)
		};
		Grid.SetRow(firmwareIndicator, 0);
		firmwareIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowRedDotUpdateButton"));
		firmwareGrid.Children.Add(firmwareIndicator);
		machineOptions.Children.Add(firmwareGrid);

		var languageGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };

		var languageButton = new EmbIconTextButton
		{
			LabelTextValue = (string)Translate(LanguageKeys.emb_select_language),
			LabelStyleClassValue = new List<string> { "LabelBody2" }
		};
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

	private static object Translate(LanguageKeys name)
	{
		return ((IMarkupExtension)new I18n { Name = name }).ProvideValue(null);
	}

	/// <summary>
	/// Checks this view's resources before the application's. A key found in neither gives null.
	/// </summary>
	private object GetStaticResource(string key)
	{
		if (Resources != null && Resources.TryGetValue(key, out var value))
			return value;

		if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			return value;

		return null;
	}

	private static double GetPlatformLineHeight()
	{
		if (DeviceInfo.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Platform == DevicePlatform.iOS)
			return 0.9;

		if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.Android)
			return 1.25;

		return 1;
	}
}
