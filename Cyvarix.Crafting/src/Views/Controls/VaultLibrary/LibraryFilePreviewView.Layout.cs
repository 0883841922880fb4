/*
 * Builds the file-preview panel in code: a close tap target, an open-in-canvas button, and a
 * scrolling area with the file's title, image and detail rows. Values and commands bind to paths
 * on the inherited BindingContext, captions go through SetTranslatedValue, and Mac Catalyst gets
 * larger sizes.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;

using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using Cyvarix.Crafting.CustomControls;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class LibraryFilePreviewView : ContentView
{
    private void InitializeComponent()
    {
        bool isMacCatalyst = DeviceInfo.Platform == DevicePlatform.MacCatalyst;

        var rootgrid = new Grid();
        rootgrid.Margin = new Thickness(0, 8, 0, 0);
        rootgrid.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto));
        rootgrid.RowSpacing = 0;
        rootgrid.Padding = new Thickness(0);
        rootgrid.WidthRequest = isMacCatalyst ? 330 : 272;
        rootgrid.HorizontalOptions = LayoutOptions.Center;

        var titleContainer = new Grid();
        titleContainer.Margin = new Thickness(0, 0, 8, 0);
        Grid.SetRow(titleContainer, 0);
        titleContainer.VerticalOptions = LayoutOptions.Start;
        titleContainer.HorizontalOptions = LayoutOptions.End;
        titleContainer.AutomationId = "automation_Grid_CloseButton_libraryfilepreviewview";
        var tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ClosePreviewCommand");
        titleContainer.GestureRecognizers.Add(tapGestureRecognizer);

        var fontIconCloseButton = new Label();
        fontIconCloseButton.VerticalOptions = LayoutOptions.Start;
        fontIconCloseButton.Text = FontIcons.Close;
        fontIconCloseButton.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        fontIconCloseButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        fontIconCloseButton.SetValue(Label.FontFamilyProperty, Application.Current.Resources["FontIcons"]);
        fontIconCloseButton.StyleClass = new List<string> { "LabelPanelIconT" };
        fontIconCloseButton.FontSize = 44.0;
        fontIconCloseButton.AutomationId = "automation_Label_CloseIcon_libraryfilepreviewview";
        titleContainer.Children.Add(fontIconCloseButton);
        rootgrid.Children.Add(titleContainer);

        var openInCanvasButton = new Button();
        Grid.SetRow(openInCanvasButton, 1);
        openInCanvasButton.Margin = new Thickness(16, 24, 16, 24);
        openInCanvasButton.HorizontalOptions = LayoutOptions.FillAndExpand;
        openInCanvasButton.SetBinding(Button.CommandProperty, "OpenInCanvasCommand");
        openInCanvasButton.StyleClass = new List<string> { "OKButton" };
        SetTranslatedValue(openInCanvasButton, Button.TextProperty, new I18n { Name = LanguageKeys.crafting_project_button_open_in_canvas });
        openInCanvasButton.AutomationId = "automation_Button_OpenInCanvas_libraryfilepreviewview";
        openInCanvasButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        rootgrid.Children.Add(openInCanvasButton);

        var previewContainerWrapper = new ScrollView();
        Grid.SetRow(previewContainerWrapper, 2);
        previewContainerWrapper.VerticalOptions = LayoutOptions.FillAndExpand;
        previewContainerWrapper.HorizontalOptions = LayoutOptions.Start;
        previewContainerWrapper.Margin = new Thickness(0);
        previewContainerWrapper.Padding = new Thickness(0);

        var canvasRowGrid = new Grid();
        canvasRowGrid.Margin = new Thickness(0);
        canvasRowGrid.RowDefinitions = new RowDefinitionCollection(
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto),
            new RowDefinition(GridLength.Auto));
        canvasRowGrid.RowSpacing = 0;
        canvasRowGrid.Padding = new Thickness(0);
        canvasRowGrid.HorizontalOptions = LayoutOptions.Center;

        var fileNameLabel = new Label();
        Grid.SetRow(fileNameLabel, 0);
        fileNameLabel.HorizontalTextAlignment = TextAlignment.Center;
        fileNameLabel.Margin = new Thickness(16, 0, 16, 24);
        fileNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
        fileNameLabel.StyleClass = new List<string> { "FramesSubHeading" };
        fileNameLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        fileNameLabel.SetBinding(Label.TextProperty, "SelectedFile.Title");
        fileNameLabel.AutomationId = "automation_Label_FileTitle_libraryfilepreviewview";
        canvasRowGrid.Children.Add(fileNameLabel);

        var galleryItemFrame = new FrameWithBorderWidth();
        Grid.SetRow(galleryItemFrame, 1);
        galleryItemFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "CellBorder");
        galleryItemFrame.Margin = new Thickness(16, 0, 16, 0);
        galleryItemFrame.HasShadow = false;
        galleryItemFrame.Padding = new Thickness(8);
        galleryItemFrame.CornerRadius = 12f;
        galleryItemFrame.SetValue(FrameWithBorderWidth.BorderWidthProperty, 2f);
        galleryItemFrame.WidthRequest = isMacCatalyst ? 280 : 240;
        galleryItemFrame.HeightRequest = isMacCatalyst ? 300 : 240;
        galleryItemFrame.AutomationId = "automation_Frame_ImagePreview_libraryfilepreviewview";

        var galleryItemImage = new Image();
        galleryItemImage.SetBinding(Image.SourceProperty, "SelectedFile.ImageSourceOrURI");
        galleryItemImage.Aspect = Aspect.AspectFit;
        galleryItemImage.AutomationId = "automation_Image_FilePreview_libraryfilepreviewview";
        galleryItemFrame.Content = galleryItemImage;
        canvasRowGrid.Children.Add(galleryItemFrame);

        var canvasDesignLabel = new Label();
        Grid.SetRow(canvasDesignLabel, 2);
        canvasDesignLabel.Margin = new Thickness(24, 32, 24, 0);
        canvasDesignLabel.HorizontalTextAlignment = TextAlignment.Start;
        canvasDesignLabel.StyleClass = new List<string> { "LabelPanelSubHeadingT" };
        canvasDesignLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        SetTranslatedValue(canvasDesignLabel, Label.TextProperty, new I18n { Name = LanguageKeys.crafting_file_preview_label_design_info });
        canvasDesignLabel.AutomationId = "automation_Label_DesignInfo_libraryfilepreviewview";
        canvasRowGrid.Children.Add(canvasDesignLabel);

        var fileDetailsStack = new StackLayout();
        Grid.SetRow(fileDetailsStack, 3);
        fileDetailsStack.Margin = new Thickness(24, 24, 24, 8);
        fileDetailsStack.Spacing = 16.0;
        fileDetailsStack.AutomationId = "automation_StackLayout_FileDetails_libraryfilepreviewview";

        var fileNameRow = new Grid();
        var fileNameLabelHeading = CreateHeadingLabel();
        SetTranslatedValue(fileNameLabelHeading, Label.TextProperty, new I18n { Name = LanguageKeys.save_design_file_name });
        fileNameLabelHeading.AutomationId = "automation_Label_FileNameHeading_libraryfilepreviewview";
        fileNameRow.Children.Add(fileNameLabelHeading);
        var fileNameValue = CreateValueLabel();
        fileNameValue.SetBinding(Label.TextProperty, "SelectedFile.Sku");
        fileNameValue.AutomationId = "automation_Label_FileNameValue_libraryfilepreviewview";
        fileNameRow.Children.Add(fileNameValue);
        fileDetailsStack.Children.Add(fileNameRow);

        var fileHeightRow = new Grid();
        var fileHeightLabelHeading = CreateHeadingLabel();
        SetTranslatedValue(fileHeightLabelHeading, Label.TextProperty, new I18n { Name = LanguageKeys.common_label_height });
        fileHeightLabelHeading.AutomationId = "automation_Label_HeightHeading_libraryfilepreviewview";
        fileHeightRow.Children.Add(fileHeightLabelHeading);
        var fileHeightValue = CreateValueLabel();
        fileHeightValue.SetBinding(Label.TextProperty, "SelectedFile.HeightMm");
        fileHeightValue.AutomationId = "automation_Label_HeightValue_libraryfilepreviewview";
        fileHeightRow.Children.Add(fileHeightValue);
        fileDetailsStack.Children.Add(fileHeightRow);

        var fileWidthRow = new Grid();
        var fileWidthLabelHeading = CreateHeadingLabel();
        SetTranslatedValue(fileWidthLabelHeading, Label.TextProperty, new I18n { Name = LanguageKeys.common_label_width });
        fileWidthLabelHeading.AutomationId = "automation_Label_WidthHeading_libraryfilepreviewview";
        fileWidthRow.Children.Add(fileWidthLabelHeading);
        var fileWidthValue = CreateValueLabel();
        fileWidthValue.SetBinding(Label.TextProperty, "SelectedFile.WidthMm");
        fileWidthValue.AutomationId = "automation_Label_WidthValue_libraryfilepreviewview";
        fileWidthRow.Children.Add(fileWidthValue);
        fileDetailsStack.Children.Add(fileWidthRow);

        var fileTechniquesRow = new Grid();
        var fileTechniquesLabelHeading = CreateHeadingLabel();
        SetTranslatedValue(fileTechniquesLabelHeading, Label.TextProperty, new I18n { Name = LanguageKeys.crafting_file_preview_label_operations });
        fileTechniquesLabelHeading.AutomationId = "automation_Label_OperationsHeading_libraryfilepreviewview";
        fileTechniquesRow.Children.Add(fileTechniquesLabelHeading);
        var techniqueColor = new StackLayout();
        techniqueColor.Orientation = StackOrientation.Horizontal;
        techniqueColor.HorizontalOptions = LayoutOptions.End;
        techniqueColor.SetBinding(BindableLayout.ItemsSourceProperty, "SelectedFile.Techniques");
        var fileTechniquesValueTemplate = CreateOperationsIconTemplate();
        BindableLayout.SetItemTemplate(techniqueColor, fileTechniquesValueTemplate);
        fileTechniquesRow.Children.Add(techniqueColor);
        fileDetailsStack.Children.Add(fileTechniquesRow);

        var fileLayersRow = new Grid();
        var fileLayersLabelHeading = CreateHeadingLabel();
        SetTranslatedValue(fileLayersLabelHeading, Label.TextProperty, new I18n { Name = LanguageKeys.crafting_file_preview_label_layers });
        fileLayersLabelHeading.AutomationId = "automation_Label_LayersHeading_libraryfilepreviewview";
        fileLayersRow.Children.Add(fileLayersLabelHeading);
        var fileLayersValue = CreateValueLabel();
        fileLayersValue.SetBinding(Label.TextProperty, "SelectedFile.LayersNumber");
        fileLayersValue.AutomationId = "automation_Label_LayersValue_libraryfilepreviewview";
        fileLayersRow.Children.Add(fileLayersValue);
        fileDetailsStack.Children.Add(fileLayersRow);

        canvasRowGrid.Children.Add(fileDetailsStack);
        previewContainerWrapper.Content = canvasRowGrid;
        rootgrid.Children.Add(previewContainerWrapper);
        Content = rootgrid;
    }

    /// <summary>
    /// A heading and its value share one Grid cell in each detail row, and start versus end
    /// alignment keeps them on opposite sides.
    /// </summary>
    private static Label CreateHeadingLabel()
    {
        var label = new Label();
        label.HorizontalOptions = LayoutOptions.Start;
        label.HorizontalTextAlignment = TextAlignment.Center;
        label.StyleClass = new List<string> { "ListLabelHeading" };
        label.FontFamily = "PoppinsLatinSemiBold";
        label.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        return label;
    }

    private static Label CreateValueLabel()
    {
        var label = new Label();
        label.HorizontalOptions = LayoutOptions.End;
        label.HorizontalTextAlignment = TextAlignment.Center;
        label.StyleClass = new List<string> { "ListLabelDesc" };
        label.FontFamily = "PoppinsLatinRegular";
        label.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        return label;
    }

    private static void SetTranslatedValue(BindableObject target, BindableProperty property, IMarkupExtension translation)
    {
        var value = translation.ProvideValue(null);
        // A binding result is attached with SetBinding so it can update; any other value is set
        // once.
        if (value is BindingBase binding)
            target.SetBinding(property, binding);
        else
            target.SetValue(property, value);
    }
}
