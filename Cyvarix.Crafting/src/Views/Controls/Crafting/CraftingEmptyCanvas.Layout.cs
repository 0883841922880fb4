/*
 * Builds a modal dialog in code where a preset picker and two whole-number measurement controls
 * (10 to 4000) edit a canvas size held by the view model. OK and Cancel run the view model's
 * commands, and a help overlay spans all three grid rows. The size controls' change handlers copy
 * their values back into the view model.
 */
using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using System;
using System.Collections.Generic;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingEmptyCanvas : ContentPage
{
    private Border mainFrame;
    private Grid mainGrid;
    private MeasurementControl height_control;
    private MeasurementControl width_control;
    private Grid okCancelGrid;
    private HelpView helpView;

    private CraftingEmptyCanvasViewModel CurrentViewModel => BindingContext as CraftingEmptyCanvasViewModel;

    /// <summary>
    /// Builds the dialog layout
    /// </summary>
    private void InitializeComponent()
    {
        bool isMac = DeviceInfo.Platform == DevicePlatform.MacCatalyst;
        object iconFont = Application.Current.Resources["FontIcons"];

        Shell.SetPresentationMode(this, PresentationMode.Modal);
        BackgroundColor = new Color(0f, 0f, 0f, 0.1254902f);
        HideSoftInputOnTapped = true;

        mainFrame = new Border
        {
            Padding = new Thickness(0),
            WidthRequest = isMac ? 430 : 340,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            AutomationId = "automation_parent_border_crafting_empty_canvas",
            Margin = new Thickness(0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(16) }
        };

        var scrollView = new ScrollView
        {
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(8),
            AutomationId = "automation_scrollview_crafting_empty_canvas",
            VerticalOptions = DeviceInfo.Platform == DevicePlatform.Android ? LayoutOptions.Center : LayoutOptions.Fill
        };
        var scrollTap = new TapGestureRecognizer();
        scrollTap.Tapped += ScrollViewTapped;
        scrollView.GestureRecognizers.Add(scrollTap);

        mainGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(isMac ? GridLength.Auto : new GridLength(68))),
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            RowSpacing = 32,
            Padding = isMac ? new Thickness(8, 8, 8, 18) : new Thickness(8)
        };

        // Header with title and help button
        var headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(44)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(44))),
            Margin = new Thickness(0),
            Padding = new Thickness(0)
        };
        Grid.SetRow(headerGrid, 0);

        var titleLabel = new Label
        {
            Margin = isMac ? new Thickness(0, 14, 0, 0) : new Thickness(0, 24, 0, 0),
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            StyleClass = new List<string> { "LabelPanelHeadingT" }
        };
        Grid.SetColumn(titleLabel, 1);
        SetTranslatedValue(titleLabel, Label.TextProperty, new I18n { Name = LanguageKeys.crafting_custom_canvas_title });
        titleLabel.AutomationId = "automation_title_label_crafting_empty_canvas";
        titleLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_main);
        headerGrid.Children.Add(titleLabel);

        var helpBorder = new Border
        {
            VerticalOptions = LayoutOptions.Center,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12, 12, 12, 12) },
            Padding = new Thickness(0)
        };
        Grid.SetColumn(helpBorder, 2);
        helpBorder.SetBinding(VisualElement.BackgroundColorProperty, nameof(CraftingEmptyCanvasViewModel.HelpButtonBackgroundColor));
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            helpBorder.Margin = new Thickness(-8, 0, 0, 0);
        }
        else if (isMac)
        {
            helpBorder.Margin = new Thickness(0, -10, 0, 0);
        }
        else
        {
            helpBorder.Margin = new Thickness(-8, -8, 0, 0);
        }
        helpBorder.HeightRequest = isMac ? 58 : 44;

        var helpLabel = new Label();
        helpLabel.SetValue(HelpView.IDProperty, HelpView.ID.not_a_helpid_toggle_help_mode);
        helpLabel.SetBinding(VisualElement.BackgroundColorProperty, nameof(CraftingEmptyCanvasViewModel.HelpButtonBackgroundColor));
        helpLabel.HeightRequest = isMac ? 58 : 44;
        helpLabel.WidthRequest = isMac ? 58 : 44;
        helpLabel.Padding = new Thickness(0);
        helpLabel.HorizontalTextAlignment = TextAlignment.Center;
        helpLabel.VerticalTextAlignment = TextAlignment.Center;
        helpLabel.HorizontalOptions = LayoutOptions.Center;
        helpLabel.Margin = new Thickness(0);
        helpLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        helpLabel.AutomationId = "automation_help_label_crafting_empty_canvas";
        helpLabel.SetValue(Label.FontFamilyProperty, iconFont);
        helpLabel.Text = FontIcons.Help;
        helpLabel.SetBinding(Label.TextColorProperty, nameof(CraftingEmptyCanvasViewModel.HelpButtonIconColor));
        helpLabel.FontSize = isMac ? 58 : 44;
        var helpTap = new TapGestureRecognizer();
        helpTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(CraftingEmptyCanvasViewModel.ToggleHelpMode));
        helpLabel.GestureRecognizers.Add(helpTap);
        helpBorder.Content = helpLabel;
        headerGrid.Children.Add(helpBorder);
        mainGrid.Children.Add(headerGrid);

        // Size selection
        var contentStack = new StackLayout
        {
            Spacing = 32,
            Margin = new Thickness(24, 0)
        };
        Grid.SetRow(contentStack, 1);

        var presetLabel = new Label
        {
            StyleClass = new List<string> { "LabelPanelSubHeadingT" }
        };
        SetTranslatedValue(presetLabel, Label.TextProperty, new I18n { Name = LanguageKeys.crafting_custom_canvas_preset_label });
        presetLabel.VerticalOptions = LayoutOptions.Center;
        presetLabel.AutomationId = "automation_canvas_label_crafting_empty_canvas";
        presetLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_preset);
        contentStack.Children.Add(presetLabel);

        var presetGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill
        };
        var presetPicker = new PickerEx();
        presetPicker.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "PanelButtonBorder");
        presetPicker.SetDynamicResource(VisualElement.BackgroundColorProperty, "PanelButtonBackground");
        presetPicker.HeightRequest = isMac ? 58 : 44;
        presetPicker.HorizontalOptions = LayoutOptions.Fill;
        presetPicker.SetValue(PickerEx.FontSizeProperty, isMac ? 18d : 14d);
        presetPicker.AutomationId = "Automation_Size_Drop_Down";
        presetPicker.SetBinding(PickerEx.ItemsSourceProperty, nameof(CraftingEmptyCanvasViewModel.PresetCanvasSizes));
        presetPicker.ItemDisplayBinding = new Binding("Text");
        presetPicker.SetBinding(PickerEx.SelectedItemProperty, nameof(CraftingEmptyCanvasViewModel.SelectedPresetCanvasSize));
        presetPicker.SetBinding(PickerEx.SelectionChangedCommandProperty, nameof(CraftingEmptyCanvasViewModel.SelectedCanvasSizeChanged));
        presetPicker.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_preset);
        presetGrid.Children.Add(presetPicker);
        contentStack.Children.Add(presetGrid);

        var sizeStack = new StackLayout
        {
            Spacing = 24
        };

        // Height
        var heightGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(isMac ? 46 : 36)),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 24
        };

        var heightLabel = new Label
        {
            BackgroundColor = Colors.Transparent,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(heightLabel, 0);
        heightLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_height);
        heightLabel.HeightRequest = isMac ? 46 : 36;
        heightLabel.SetValue(Label.FontFamilyProperty, iconFont);
        heightLabel.Text = FontIcons.Label_height;
        heightLabel.AutomationId = "automation_height_label_crafting_empty_canvas";
        heightLabel.FontSize = isMac ? 46 : 36;
        heightLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        heightGrid.Children.Add(heightLabel);

        height_control = new MeasurementControl();
        Grid.SetColumn(height_control, 1);
        height_control.HeightRequest = isMac ? 58 : 44;
        height_control.SetBinding(MeasurementControl.MeasurementUnitsProperty, nameof(CraftingEmptyCanvasViewModel.MeasurementUnits));
        height_control.SetValue(NumericControl.MaximumValueProperty, 4000d);
        height_control.SetValue(NumericControl.MinimumValueProperty, 10d);
        height_control.SetValue(NumericControl.PrecisionProperty, NumericControl.PrecisionEnum.Whole);
        height_control.SetValue(MeasurementControl.UseUnitsConvertersProperty, true);
        height_control.SetBinding(NumericControl.ValueProperty, nameof(CraftingEmptyCanvasViewModel.CanvasHeight));
        height_control.AutomationId = "Automation_Height";
        height_control.VerticalOptions = LayoutOptions.CenterAndExpand;
        height_control.ValueChanged += CanvasHeightChanged;
        height_control.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_height);
        heightGrid.Children.Add(height_control);
        sizeStack.Children.Add(heightGrid);

        // Width
        var widthGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(isMac ? 46 : 36)),
                new ColumnDefinition(GridLength.Star)),
            ColumnSpacing = 24
        };

        var widthLabel = new Label
        {
            BackgroundColor = Colors.Transparent,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(widthLabel, 0);
        widthLabel.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_width);
        widthLabel.HeightRequest = isMac ? 46 : 36;
        widthLabel.SetValue(Label.FontFamilyProperty, iconFont);
        widthLabel.Text = FontIcons.Label_width;
        widthLabel.FontSize = isMac ? 46 : 36;
        widthLabel.AutomationId = "automation_width_label_crafting_empty_canvas";
        widthLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        widthGrid.Children.Add(widthLabel);

        width_control = new MeasurementControl();
        Grid.SetColumn(width_control, 1);
        width_control.HeightRequest = isMac ? 58 : 44;
        width_control.SetBinding(MeasurementControl.MeasurementUnitsProperty, nameof(CraftingEmptyCanvasViewModel.MeasurementUnits));
        width_control.SetValue(NumericControl.MaximumValueProperty, 4000d);
        width_control.SetValue(NumericControl.MinimumValueProperty, 10d);
        width_control.SetValue(MeasurementControl.UseUnitsConvertersProperty, true);
        width_control.SetValue(NumericControl.PrecisionProperty, NumericControl.PrecisionEnum.Whole);
        width_control.AutomationId = "Automation_Width";
        width_control.SetBinding(NumericControl.ValueProperty, nameof(CraftingEmptyCanvasViewModel.CanvasWidth));
        width_control.VerticalOptions = LayoutOptions.CenterAndExpand;
        width_control.ValueChanged += CanvasWidthChanged;
        width_control.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_width);
        widthGrid.Children.Add(width_control);
        sizeStack.Children.Add(widthGrid);

        contentStack.Children.Add(sizeStack);
        mainGrid.Children.Add(contentStack);

        // Cancel and OK buttons
        okCancelGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            Margin = new Thickness(24, 0, 24, 0),
            ColumnSpacing = isMac ? 16 : 30,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetRow(okCancelGrid, 2);

        var cancelButton = new Button();
        Grid.SetColumn(cancelButton, 0);
        SetTranslatedValue(cancelButton, Button.TextProperty, new I18n { Name = LanguageKeys.emb_btn_cancel });
        cancelButton.HeightRequest = 44;
        cancelButton.WidthRequest = 132;
        cancelButton.StyleClass = new List<string> { "CancelButton" };
        cancelButton.AutomationId = "Automation_Cancel_Button";
        cancelButton.SetBinding(Button.CommandProperty, nameof(CraftingEmptyCanvasViewModel.CloseCommand));
        cancelButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        cancelButton.LineBreakMode = LineBreakMode.TailTruncation;
        cancelButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_main);
        okCancelGrid.Children.Add(cancelButton);

        var okButton = new Button();
        Grid.SetColumn(okButton, 1);
        SetTranslatedValue(okButton, Button.TextProperty, new I18n { Name = LanguageKeys.emb_btn_ok });
        okButton.HeightRequest = 44;
        okButton.WidthRequest = 132;
        okButton.StyleClass = new List<string> { "OKButton" };
        okButton.AutomationId = "Automation_Ok_Button";
        okButton.SetBinding(Button.CommandProperty, nameof(CraftingEmptyCanvasViewModel.ApplyCommand));
        okButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        okButton.SetValue(HelpView.IDProperty, HelpView.ID.helpid_craft_custom_canvas_dialog_main);
        okCancelGrid.Children.Add(okButton);
        mainGrid.Children.Add(okCancelGrid);

        // Help overlay
        helpView = new HelpView();
        Grid.SetRow(helpView, 0);
        helpView.AutomationId = "automation_helpview_crafting_empty_canvas";
        Grid.SetRowSpan(helpView, 3);
        helpView.SetBinding(HelpView.IsInHelpModeProperty, nameof(CraftingEmptyCanvasViewModel.IsInHelpMode));
        helpView.SetBinding(HelpView.HelpCommandProperty, nameof(CraftingEmptyCanvasViewModel.HelpCommand));
        helpView.SetValue(HelpView.SearchElementProperty, mainGrid);
        mainGrid.Children.Add(helpView);

        scrollView.Content = mainGrid;
        mainFrame.Content = scrollView;
        Content = mainFrame;
    }

    /// <summary>
    /// Resolves the I18n extension without a service provider. A binding result is bound so the
    /// text can change later; any other value is set once.
    /// </summary>
    private static void SetTranslatedValue(BindableObject target, BindableProperty property, I18n text)
    {
        object value = ((IMarkupExtension)text).ProvideValue(null);
        if (value is BindingBase binding)
        {
            target.SetBinding(property, binding);
        }
        else
        {
            target.SetValue(property, value);
        }
    }

    private void CanvasWidthChanged(object? sender, EventArgs args)
    {
        // The check avoids writing back a value that arrived through the binding. The double is
        // narrowed to float.
        if (CurrentViewModel.CanvasWidth != width_control.Value)
        {
            CurrentViewModel.CanvasWidth = (float)width_control.Value;
        }
    }

    private void CanvasHeightChanged(object? sender, EventArgs args)
    {
        // Same check as the width handler.
        if (CurrentViewModel.CanvasHeight != height_control.Value)
        {
            CurrentViewModel.CanvasHeight = (float)height_control.Value;
        }
    }

    private string _helpPageCombEx;

    public string HelpPageCombEx
    {
        get => _helpPageCombEx;
        // Raises PropertyChanged on every set, even when the value is unchanged.
        set
        {
            _helpPageCombEx = value;
            OnPropertyChanged();
        }
    }
}
