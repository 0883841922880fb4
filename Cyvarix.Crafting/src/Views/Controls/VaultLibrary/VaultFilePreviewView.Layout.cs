/*
 * Builds the file preview panel in code: a close icon, an open-in-canvas button, and a scrolling
 * area with the selected file's title, image and detail rows. Commands and SelectedFile paths bind
 * against the view's BindingContext. Height, width, operations and layers rows show only while
 * SelectedFile.IsCraftingFile is true.
 */
using System.Collections.Generic;
using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

[XamlFilePath("Views\\Controls\\Vault+Library\\VaultFilePreviewView.xaml")]
public partial class VaultFilePreviewView : ContentView
{
    /// <summary>
    /// Applied as a dynamic resource, so text colors follow later replacement of this resource.
    /// </summary>
    private const string PrimaryTextColorKey = "PrimaryTextColor";

    private void InitializeComponent()
    {
        bool isMacCatalyst = DeviceInfo.Platform == DevicePlatform.MacCatalyst;

        var mainGrid = new Grid
        {
            AutomationId = "automation_MainGrid_Grid_vaultfilespreviewview",
            Margin = new Thickness(0, 8, 0, 0),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            RowSpacing = 0,
            Padding = new Thickness(0),
            WidthRequest = isMacCatalyst ? 350 : 272,
            HorizontalOptions = LayoutOptions.Center
        };

        var closeButtonGrid = new Grid
        {
            AutomationId = "automation_CloseButtonGrid_Grid_vaultfilespreviewview",
            Margin = new Thickness(0, 0, 8, 0),
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetRow(closeButtonGrid, 0);

        var closeTap = new TapGestureRecognizer();
        closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "ClosePreviewCommand");
        closeButtonGrid.GestureRecognizers.Add(closeTap);

        var closeLabel = new Label
        {
            AutomationId = "automation_CloseLabel_Label_vaultfilespreviewview",
            VerticalOptions = LayoutOptions.Start
        };
        closeLabel.SetValue(Label.FontFamilyProperty, Application.Current.Resources["FontIcons"]);
        closeLabel.FontSize = 44;
        closeLabel.Text = FontIcons.Close;
        closeLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        closeLabel.SetDynamicResource(Label.TextColorProperty, PrimaryTextColorKey);
        closeLabel.StyleClass = new List<string> { "LabelPanelIconT1" };
        closeButtonGrid.Children.Add(closeLabel);
        mainGrid.Children.Add(closeButtonGrid);

        var openInCanvasButton = new Button
        {
            AutomationId = "automation_OpenInCanvasButton_Button_vaultfilespreviewview"
        };
        openInCanvasButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        Grid.SetRow(openInCanvasButton, 1);
        openInCanvasButton.Margin = new Thickness(16, 24, 16, 24);
        openInCanvasButton.HorizontalOptions = LayoutOptions.FillAndExpand;
        openInCanvasButton.SetBinding(Button.CommandProperty, "OpenInCanvasCommand");
        openInCanvasButton.StyleClass = new List<string> { "OKButton" };
        openInCanvasButton.SetValue(Button.TextProperty, Translate(LanguageKeys.crafting_project_button_open_in_canvas));
        mainGrid.Children.Add(openInCanvasButton);

        var scrollView = new ScrollView
        {
            AutomationId = "automation_ScrollView_ScrollView_vaultfilespreviewview"
        };
        Grid.SetRow(scrollView, 2);

        var contentGrid = new Grid
        {
            AutomationId = "automation_ContentGrid_Grid_vaultfilespreviewview",
            Margin = new Thickness(0),
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 0,
            Padding = new Thickness(0),
            WidthRequest = isMacCatalyst ? 350 : 272,
            HorizontalOptions = LayoutOptions.Center
        };

        var titleLabel = new Label
        {
            AutomationId = "automation_TitleLabel_Label_vaultfilespreviewview",
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(16, 0, 16, 24),
            StyleClass = new List<string> { "FramesSubHeading" }
        };
        Grid.SetRow(titleLabel, 0);
        titleLabel.SetDynamicResource(Label.TextColorProperty, PrimaryTextColorKey);
        titleLabel.SetBinding(Label.TextProperty, "SelectedFile.Title");
        if (isMacCatalyst)
        {
            titleLabel.LineHeight = 0.94;
        }
        else if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            titleLabel.LineHeight = 1.3;
        }
        else if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            titleLabel.LineHeight = 1.4;
        }
        contentGrid.Children.Add(titleLabel);

        var imageFrame = new FrameWithBorderWidth
        {
            AutomationId = "automation_ImageFrame_Frame_vaultfilespreviewview"
        };
        Grid.SetRow(imageFrame, 1);
        imageFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "CellBorder");
        imageFrame.Margin = new Thickness(16, 0);
        imageFrame.HasShadow = false;
        imageFrame.Padding = new Thickness(8);
        imageFrame.CornerRadius = 12f;
        imageFrame.SetValue(FrameWithBorderWidth.BorderWidthProperty, 2f);
        imageFrame.WidthRequest = isMacCatalyst ? 280 : 240;
        imageFrame.HeightRequest = isMacCatalyst ? 300 : 240;

        var image = new Image
        {
            AutomationId = "automation_Image_Image_vaultfilespreviewview"
        };
        image.SetBinding(Image.SourceProperty, "SelectedFile.ImageSourceOrURI");
        image.Aspect = Aspect.AspectFit;
        imageFrame.Content = image;
        contentGrid.Children.Add(imageFrame);

        var designInfoLabel = new Label
        {
            AutomationId = "automation_DesignInfoLabel_Label_vaultfilespreviewview",
            Margin = new Thickness(24, 32, 24, 0),
            HorizontalTextAlignment = TextAlignment.Start,
            StyleClass = new List<string> { "LabelPanelSubHeadingT" }
        };
        Grid.SetRow(designInfoLabel, 2);
        designInfoLabel.SetDynamicResource(Label.TextColorProperty, PrimaryTextColorKey);
        designInfoLabel.SetValue(Label.TextProperty, Translate(LanguageKeys.crafting_file_preview_label_design_info));
        contentGrid.Children.Add(designInfoLabel);

        var infoStackLayout = new StackLayout
        {
            AutomationId = "automation_InfoStackLayout_StackLayout_vaultfilespreviewview",
            Margin = new Thickness(24, 24, 24, 8),
            Spacing = 16
        };
        Grid.SetRow(infoStackLayout, 3);

        var fileTypeGrid = new Grid { AutomationId = "automation_FileTypeGrid_Grid_vaultfilespreviewview" };
        fileTypeGrid.Children.Add(CreateHeadingLabel("automation_FileTypeLabel_Label_vaultfilespreviewview", LanguageKeys.crafting_file_preview_label_file_type));
        fileTypeGrid.Children.Add(CreateValueLabel("automation_FileTypeValue_Label_vaultfilespreviewview", "SelectedFile.Type"));
        infoStackLayout.Children.Add(fileTypeGrid);

        var fileSizeGrid = new Grid { AutomationId = "automation_FileSizeGrid_Grid_vaultfilespreviewview" };
        fileSizeGrid.Children.Add(CreateHeadingLabel("automation_FileSizeLabel_Label_vaultfilespreviewview", LanguageKeys.crafting_file_preview_label_file_size));
        fileSizeGrid.Children.Add(CreateValueLabel("automation_FileSizeValue_Label_vaultfilespreviewview", "SelectedFile.FileSize"));
        infoStackLayout.Children.Add(fileSizeGrid);

        var heightGrid = new Grid { AutomationId = "automation_HeightGrid_Grid_vaultfilespreviewview" };
        heightGrid.SetBinding(VisualElement.IsVisibleProperty, "SelectedFile.IsCraftingFile");
        heightGrid.Children.Add(CreateHeadingLabel("automation_HeightLabel_Label_vaultfilespreviewview", LanguageKeys.common_label_height));
        heightGrid.Children.Add(CreateValueLabel("automation_HeightValue_Label_vaultfilespreviewview", "SelectedFile.HeightMm"));
        infoStackLayout.Children.Add(heightGrid);

        var widthGrid = new Grid { AutomationId = "automation_WidthGrid_Grid_vaultfilespreviewview" };
        widthGrid.SetBinding(VisualElement.IsVisibleProperty, "SelectedFile.IsCraftingFile");
        widthGrid.Children.Add(CreateHeadingLabel("automation_WidthLabel_Label_vaultfilespreviewview", LanguageKeys.common_label_width));
        widthGrid.Children.Add(CreateValueLabel("automation_WidthValue_Label_vaultfilespreviewview", "SelectedFile.WidthMm"));
        infoStackLayout.Children.Add(widthGrid);

        var operationsGrid = new Grid { AutomationId = "automation_OperationsGrid_Grid_vaultfilespreviewview" };
        operationsGrid.SetBinding(VisualElement.IsVisibleProperty, "SelectedFile.IsCraftingFile");
        operationsGrid.Children.Add(CreateHeadingLabel("automation_OperationsLabel_Label_vaultfilespreviewview", LanguageKeys.crafting_file_preview_label_operations));
        var operationsStackLayout = new StackLayout
        {
            AutomationId = "automation_OperationsStackLayout_StackLayout_vaultfilespreviewview",
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.End
        };
        operationsStackLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SelectedFile.Techniques");
        BindableLayout.SetItemTemplate(operationsStackLayout, new DataTemplate(CreateOperationIconTemplate));
        operationsGrid.Children.Add(operationsStackLayout);
        infoStackLayout.Children.Add(operationsGrid);

        var layersGrid = new Grid { AutomationId = "automation_LayersGrid_Grid_vaultfilespreviewview" };
        layersGrid.SetBinding(VisualElement.IsVisibleProperty, "SelectedFile.IsCraftingFile");
        layersGrid.Children.Add(CreateHeadingLabel("automation_LayersLabel_Label_vaultfilespreviewview", LanguageKeys.crafting_file_preview_label_layers));
        layersGrid.Children.Add(CreateValueLabel("automation_LayersValue_Label_vaultfilespreviewview", "SelectedFile.LayersNumber"));
        infoStackLayout.Children.Add(layersGrid);

        var modifiedDateGrid = new Grid { AutomationId = "automation_ModifiedDateGrid_Grid_vaultfilespreviewview" };
        modifiedDateGrid.Children.Add(CreateHeadingLabel("automation_ModifiedDateLabel_Label_vaultfilespreviewview", LanguageKeys.crafting_file_preview_label_modified));
        modifiedDateGrid.Children.Add(CreateValueLabel("automation_ModifiedDateValue_Label_vaultfilespreviewview", "SelectedFile.ModifiedDate"));
        infoStackLayout.Children.Add(modifiedDateGrid);

        contentGrid.Children.Add(infoStackLayout);
        scrollView.Content = contentGrid;
        mainGrid.Children.Add(scrollView);

        Content = mainGrid;
    }

    /// <summary>
    /// Heading aligns to the Start edge and value to the End edge of the same one-cell Grid, giving
    /// a two-sided row.
    /// </summary>
    private static Label CreateHeadingLabel(string automationId, LanguageKeys textKey)
    {
        var label = new Label
        {
            AutomationId = automationId,
            HorizontalOptions = LayoutOptions.Start,
            HorizontalTextAlignment = TextAlignment.Center,
            StyleClass = new List<string> { "ListLabelHeading" },
            FontFamily = "PoppinsLatinSemiBold"
        };
        label.SetDynamicResource(Label.TextColorProperty, PrimaryTextColorKey);
        label.SetValue(Label.TextProperty, Translate(textKey));
        return label;
    }

    private static Label CreateValueLabel(string automationId, string valuePath)
    {
        var label = new Label
        {
            AutomationId = automationId,
            HorizontalOptions = LayoutOptions.End,
            HorizontalTextAlignment = TextAlignment.Center,
            StyleClass = new List<string> { "ListLabelDesc" },
            FontFamily = "PoppinsLatinRegular"
        };
        label.SetDynamicResource(Label.TextColorProperty, PrimaryTextColorKey);
        label.SetBinding(Label.TextProperty, valuePath);
        return label;
    }

    private static object Translate(LanguageKeys key)
    {
        // Resolves the localized text once by calling the I18n markup extension directly with no
        // service provider.
        return ((IMarkupExtension)new I18n { Name = key }).ProvideValue(null);
    }
}
