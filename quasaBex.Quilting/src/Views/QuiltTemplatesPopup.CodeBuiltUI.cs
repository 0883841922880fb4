/*
 * Builds the template-picker popup in code: a wrapping, bound list of quilt layouts beside a
 * details panel that shows the selected layout's name, preview and unit-converted size, plus
 * cancel, OK and help buttons bound to view-model commands. Styles are looked up on this page
 * first and then on the application.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Constants;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.ViewModels;
using Mopups.Pages;
using System.ComponentModel;

namespace quasaBex.Quilting.Views;

public partial class QuiltTemplatesPopup : PopupPage, IDisposable
{
    public QuiltTemplatesPopup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// PreviewBorder is assigned before the name label and info grid bind their maximum width to
    /// its Width, which keeps the text no wider than the preview.
    /// </summary>
    private void InitializeComponent()
    {
        var mainBorder = new Border();
        var rootGrid = new Grid();
        var contentGrid = new Grid();
        var titleLabel = new Label();
        var quiltBorder = new Border();
        var itemsScrollView = new ScrollView();
        var itemsLayout = new FlexLayout();
        var detailsScrollView = new ScrollView();
        var detailsStack = new StackLayout();
        var selectedNameLabel = new Label();
        var previewBorder = new Border();
        var previewImage = new Image();
        var designInfoLabel = new Label();
        var infoGrid = new Grid();
        var fileNameLabel = new Label();
        var fileTypeLabel = new Label();
        var heightLabel = new Label();
        var widthLabel = new Label();
        var selectedFileNameLabel = new Label();
        var selectedFileTypeLabel = new Label();
        var selectedHeightLabel = new Label();
        var selectedWidthLabel = new Label();
        var buttonStack = new HorizontalStackLayout();
        var cancelButton = new Button();
        var okButton = new Button();
        var helpButton = new Button();

        QuiltLayoutPopup = this;
        QuiltBorder = quiltBorder;
        QuiltItemsLayout = itemsLayout;
        PreviewBorder = previewBorder;

        SetBinding(BackgroundClickedCommandProperty, new Binding("CancelPopupCommand"));
        BackgroundColor = (Color)FindStaticResource("MopupBackgroundColor");

        mainBorder.Margin = new Thickness(20);
        mainBorder.SetAppTheme<object>(VisualElement.BackgroundColorProperty,
            new DynamicResource("LightBackgroundColor"),
            new DynamicResource("QuiltDarkPageBackground"));
        mainBorder.HorizontalOptions = LayoutOptions.Center;
        mainBorder.Style = (Style)FindStaticResource("RoundedBorderStyle");
        mainBorder.VerticalOptions = LayoutOptions.Center;

        contentGrid.Padding = new Thickness(32);
        contentGrid.ColumnDefinitions = new ColumnDefinitionCollection(
            new ColumnDefinition(new GridLength(0.75, GridUnitType.Star)),
            new ColumnDefinition(new GridLength(32)),
            new ColumnDefinition(new GridLength(0.25, GridUnitType.Star)));
        contentGrid.HorizontalOptions = LayoutOptions.Center;
        contentGrid.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Star),
            new RowDefinition(GridLength.Auto));

        Grid.SetColumnSpan(titleLabel, 3);
        titleLabel.Padding = new Thickness(0, 0, 0, 32);
        titleLabel.AutomationId = "AutomationId_QuiltLayout_Title";
        titleLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
        titleLabel.Style = (Style)FindStaticResource("LabelHeadingStyle");
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        contentGrid.Children.Add(titleLabel);

        Grid.SetRow(quiltBorder, 1);
        quiltBorder.Padding = new Thickness(5);
        quiltBorder.Style = (Style)FindStaticResource("AppThemeRoundedBorderStyle");
        quiltBorder.VerticalOptions = LayoutOptions.Start;

        itemsScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

        itemsLayout.AlignItems = FlexAlignItems.Start;
        itemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("QuiltLayouts"));
        itemsLayout.JustifyContent = FlexJustify.Center;
        itemsLayout.Wrap = FlexWrap.Wrap;
        BindableLayout.SetItemTemplate(itemsLayout, new DataTemplate(LoadDataTemplate));

        itemsScrollView.Content = itemsLayout;
        quiltBorder.Content = itemsScrollView;
        contentGrid.Children.Add(quiltBorder);

        Grid.SetRow(detailsScrollView, 1);
        Grid.SetColumn(detailsScrollView, 2);
        detailsScrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

        detailsStack.HorizontalOptions = LayoutOptions.Center;
        detailsStack.VerticalOptions = LayoutOptions.Start;

        selectedNameLabel.Padding = new Thickness(0, 0, 0, 16);
        selectedNameLabel.AutomationId = "AutomationId_SelectedQuilt_Name";
        selectedNameLabel.LineBreakMode = LineBreakMode.WordWrap;
        selectedNameLabel.LineHeight = PlatformLineHeight();
        selectedNameLabel.SetBinding(VisualElement.MaximumWidthRequestProperty, new Binding("Width", source: PreviewBorder));
        selectedNameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSmallHeading");
        selectedNameLabel.SetBinding(Label.TextProperty, new Binding("SelectedLayout.QuiltName"));
        detailsStack.Children.Add(selectedNameLabel);

        previewBorder.HorizontalOptions = LayoutOptions.Center;
        previewBorder.Style = (Style)FindStaticResource("AppThemeRoundedBorderStyle");
        previewBorder.HeightRequest = PreviewSize();
        previewBorder.WidthRequest = PreviewSize();

        previewImage.Aspect = Aspect.AspectFit;
        previewImage.AutomationId = "AutomationId_QuiltLayout_Image";
        previewImage.Margin = new Thickness(8);
        previewImage.SetBinding(Image.SourceProperty, new Binding("SelectedLayout.ImgSource"));
        previewBorder.Content = previewImage;
        detailsStack.Children.Add(previewBorder);

        designInfoLabel.Padding = new Thickness(0, 24);
        designInfoLabel.AutomationId = "AutomationId_PreQuilt_Design_Info";
        designInfoLabel.FontFamily = "PoppinsSemiBold";
        designInfoLabel.Style = (Style)FindStaticResource("LabelSmallHeading");
        designInfoLabel.Text = AppResources.prequilt_design_info;
        detailsStack.Children.Add(designInfoLabel);

        infoGrid.ColumnDefinitions = new ColumnDefinitionCollection(
            new ColumnDefinition(GridLength.Star),
            new ColumnDefinition(GridLength.Star));
        infoGrid.SetBinding(VisualElement.MaximumWidthRequestProperty, new Binding("Width", source: PreviewBorder));
        infoGrid.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto));
        infoGrid.RowSpacing = 16;

        fileNameLabel.AutomationId = "AutomationId_PreQuilt_File_Name";
        fileNameLabel.FontFamily = "PoppinsSemiBold";
        fileNameLabel.LineHeight = PlatformLineHeight();
        fileNameLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        fileNameLabel.Text = AppResources.prequilt_file_name;
        infoGrid.Children.Add(fileNameLabel);

        Grid.SetRow(fileTypeLabel, 1);
        fileTypeLabel.AutomationId = "AutomationId_PreQuilt_File_Type";
        fileTypeLabel.FontFamily = "PoppinsSemiBold";
        fileTypeLabel.LineHeight = PlatformLineHeight();
        fileTypeLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        fileTypeLabel.Text = AppResources.prequilt_file_type;
        infoGrid.Children.Add(fileTypeLabel);

        Grid.SetRow(heightLabel, 2);
        heightLabel.AutomationId = "AutomationId_PreQuilt_Height";
        heightLabel.FontFamily = "PoppinsSemiBold";
        heightLabel.LineHeight = PlatformLineHeight();
        heightLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        heightLabel.Text = AppResources.prequilt_height;
        infoGrid.Children.Add(heightLabel);

        Grid.SetRow(widthLabel, 3);
        widthLabel.AutomationId = "AutomationId_PreQuilt_Width";
        widthLabel.FontFamily = "PoppinsSemiBold";
        widthLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        widthLabel.Text = AppResources.prequilt_width;
        infoGrid.Children.Add(widthLabel);

        Grid.SetColumn(selectedFileNameLabel, 1);
        selectedFileNameLabel.AutomationId = "AutomationId_PreQuilt_SelectedName";
        selectedFileNameLabel.HorizontalTextAlignment = TextAlignment.End;
        selectedFileNameLabel.LineBreakMode = LineBreakMode.WordWrap;
        selectedFileNameLabel.LineHeight = PlatformLineHeight();
        selectedFileNameLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        selectedFileNameLabel.SetBinding(Label.TextProperty, new Binding("SelectedLayout.QuiltName"));
        infoGrid.Children.Add(selectedFileNameLabel);

        Grid.SetRow(selectedFileTypeLabel, 1);
        Grid.SetColumn(selectedFileTypeLabel, 1);
        selectedFileTypeLabel.AutomationId = "AutomationId_PreQuilt_SelectedType";
        selectedFileTypeLabel.HorizontalTextAlignment = TextAlignment.End;
        selectedFileTypeLabel.LineBreakMode = LineBreakMode.CharacterWrap;
        selectedFileTypeLabel.LineHeight = PlatformLineHeight();
        selectedFileTypeLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        selectedFileTypeLabel.Text = "Quilting";
        infoGrid.Children.Add(selectedFileTypeLabel);

        Grid.SetRow(selectedHeightLabel, 2);
        Grid.SetColumn(selectedHeightLabel, 1);
        selectedHeightLabel.AutomationId = "AutomationId_PreQuilt_SelectedHeight";
        selectedHeightLabel.HorizontalTextAlignment = TextAlignment.End;
        selectedHeightLabel.LineHeight = PlatformLineHeight();
        selectedHeightLabel.LineBreakMode = LineBreakMode.WordWrap;
        selectedHeightLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        selectedHeightLabel.SetBinding(Label.TextProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)FindStaticResource("QuiltUnitsConverter"),
            Bindings =
            {
                new Binding("SelectedLayout.Height"),
                new Binding("SelectedLayout.QuiltProjectFile.Header.MeasurementUnits")
            }
        });
        infoGrid.Children.Add(selectedHeightLabel);

        Grid.SetRow(selectedWidthLabel, 3);
        Grid.SetColumn(selectedWidthLabel, 1);
        selectedWidthLabel.AutomationId = "AutomationId_PreQuilt_SelectedWidth";
        selectedWidthLabel.HorizontalTextAlignment = TextAlignment.End;
        selectedWidthLabel.LineBreakMode = LineBreakMode.WordWrap;
        selectedWidthLabel.Style = (Style)FindStaticResource("QuiltingLabelCaptionLight");
        selectedWidthLabel.SetBinding(Label.TextProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)FindStaticResource("QuiltUnitsConverter"),
            Bindings =
            {
                new Binding("SelectedLayout.Width"),
                new Binding("SelectedLayout.QuiltProjectFile.Header.MeasurementUnits")
            }
        });
        infoGrid.Children.Add(selectedWidthLabel);

        detailsStack.Children.Add(infoGrid);
        detailsScrollView.Content = detailsStack;
        contentGrid.Children.Add(detailsScrollView);

        Grid.SetRow(buttonStack, 2);
        Grid.SetColumnSpan(buttonStack, 3);
        buttonStack.Margin = new Thickness(0, 32, 0, 0);
        buttonStack.HorizontalOptions = LayoutOptions.End;
        buttonStack.Spacing = 20;

        cancelButton.Padding = new Thickness(16, 10);
        cancelButton.AutomationId = "AutomationId_PreQuiltCancel";
        cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelPopupCommand"));
        cancelButton.Style = (Style)FindStaticResource("QuiltingOutlineButtonStyle");
        cancelButton.Text = AppResources.cancel_button;
        cancelButton.WidthRequest = 132;
        buttonStack.Children.Add(cancelButton);

        okButton.Padding = new Thickness(16, 10);
        okButton.AutomationId = "AutomationId_PreQuiltOK";
        okButton.SetBinding(Button.CommandProperty, new Binding("ConfirmPreQuiltCommand"));
        okButton.Style = (Style)FindStaticResource("DefaultButton");
        okButton.Text = AppResources.ok_button;
        okButton.SetAppTheme<object>(Button.TextColorProperty,
            new DynamicResource("White"),
            new DynamicResource("LightPrimaryTextColor"));
        okButton.WidthRequest = 132;
        buttonStack.Children.Add(okButton);

        contentGrid.Children.Add(buttonStack);
        rootGrid.Children.Add(contentGrid);

        helpButton.HorizontalOptions = LayoutOptions.End;
        helpButton.VerticalOptions = LayoutOptions.Start;
        helpButton.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Hand);
        helpButton.Style = (Style)FindStaticResource("QuiltingHelpButtonStyle");
        helpButton.Text = FontIcons.Quick_help_32;
        helpButton.SetBinding(Button.CommandProperty, new Binding("HelpCommand"));
        ToolTipProperties.SetText(helpButton, DeviceInfo.Idiom == DeviceIdiom.Desktop ? AppResources.quick_help : null);
        rootGrid.Children.Add(helpButton);

        mainBorder.Content = rootGrid;
        Content = mainBorder;
    }

    private object FindStaticResource(string key)
    {
        // Page resources take priority over application resources with the same key; a missing key
        // yields null.
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    private static double PlatformLineHeight()
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            return 0.8;
        if (DeviceInfo.Platform == DevicePlatform.Android)
            return 1.3;
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
            return 1.5;
        // Any other platform keeps the Label's default line height.
        return (double)Label.LineHeightProperty.DefaultValue;
    }

    private static double PreviewSize()
    {
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
            return 216;
        if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
            return 296;
        return 182;
    }
}
