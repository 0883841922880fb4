using CommunityToolkit.Maui.Core;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ViewModels;
using quasaBex.Quilting.Converters;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.ViewModels;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.Views;
using quasaBex.Quilting.Views.Controls;
using Mopups.Services;

namespace quasaBex.Quilting.Views;
public partial class SendToCraftingOverview : ContentPage
{
    private SendToCraftingOverview SendToCraftingOverviewPage;
    private CustomDropDown MatDropDown;
    private Button CancelButton;

    private void SendToCraftingOverviewPage_Unloaded(object sender, EventArgs e)
    {
        // Clearing items and the binding context on unload drops the view model references held by
        // this page.
        MatDropDown.Items.Clear();
        BindingContext = null;
    }

    private void InitializeComponent()
    {
        SendToCraftingOverviewPage = this;
        Resources = new ResourceDictionary
        {
            { "CountToTextConverter", new CountToTextConverter() }
        };
        Unloaded += SendToCraftingOverviewPage_Unloaded;
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsVisible = false });

        var rootGrid = new Grid { Style = (Style)FindResource("ThemeGrid") };

        var contentGrid = new Grid
        {
            RowSpacing = 0,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            Padding = new Thickness(64, 32)
        };

        var titleLabel = new Label
        {
            AutomationId = "AutomationId_SendToCraftingOverview_Title",
            Margin = new Thickness(0, 0, 0, 16),
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Style = (Style)FindResource("LabelHeadingStyle"),
            Text = AppResources.send_to_crafting_overview
        };
        contentGrid.Children.Add(titleLabel);

        var border = new Border { Style = (Style)FindResource("AppThemeRoundedBorderStyle") };
        Grid.SetRow(border, 1);
        border.SetAppTheme(Border.StrokeProperty, FindResource("ThemeColor"), FindResource("QuiltDarkSecondary"));

        var borderGrid = new Grid
        {
            Padding = new Thickness(16, 16, 16, 0),
            RowSpacing = 32,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };

        var projectGrid = new Grid
        {
            ColumnSpacing = 32,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star))
        };

        var thumbnailImage = new Image
        {
            HeightRequest = 120,
            WidthRequest = 120,
            Aspect = Aspect.AspectFit
        };
        thumbnailImage.SetBinding(Image.SourceProperty,
            new Binding("QuiltThumbnail", converter: (IValueConverter)FindResource("Base64ToImageSourceConverter")));
        projectGrid.Children.Add(thumbnailImage);

        var projectInfoLayout = new VerticalStackLayout
        {
            Padding = new Thickness(3),
            Spacing = 12,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(projectInfoLayout, 1);

        var projectNameLabel = new Label();
        projectNameLabel.SetBinding(Label.TextProperty, "QuiltProjectData.Header.ProjectName");
        projectNameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSmallHeading");
        projectInfoLayout.Children.Add(projectNameLabel);

        var layoutTypeLabel = new Label { Style = (Style)FindResource("LabelDefault") };
        layoutTypeLabel.SetBinding(Label.TextProperty, "QuiltProjectData.ProjectLayout.LayoutType");
        projectInfoLayout.Children.Add(layoutTypeLabel);

        var dimensionsLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Start,
            Style = (Style)FindResource("LabelDefault")
        };
        dimensionsLabel.SetBinding(Label.TextProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)FindResource("FormatUnitConverter"),
            Bindings =
            {
                new Binding("QuiltProjectData.ProjectLayout.Dimensions.Height"),
                new Binding("QuiltProjectData.ProjectLayout.Dimensions.Width")
            }
        });
        projectInfoLayout.Children.Add(dimensionsLabel);

        projectGrid.Children.Add(projectInfoLayout);
        borderGrid.Children.Add(projectGrid);

        var scrollView = new ScrollView();
        Grid.SetRow(scrollView, 1);

        var scrollGrid = new Grid
        {
            RowSpacing = 32,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto))
        };

        var matGrid = new Grid
        {
            RowSpacing = 16,
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto))
        };

        var matLabel = new Label { Text = AppResources.mat_size_preview_dropdown };
        matLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSmallHeading");
        matGrid.Children.Add(matLabel);

        MatDropDown = new CustomDropDown
        {
            AutomationId = "AutomationId_Mat_Picker",
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetRow(MatDropDown, 1);
        MatDropDown.SetBinding(CustomDropDown.ItemSelectedCommandProperty, "MatSelectionChangedCommand");
        MatDropDown.SetBinding(CustomDropDown.HelpCommandProperty, "MatHelpCommand");
        MatDropDown.SetBinding(CustomDropDown.IsHelpEnableProperty, "IsInHelpMode");
        MatDropDown.SetBinding(CustomDropDown.ItemsSourceProperty, "MatTypeItemSource");
        MatDropDown.SetBinding(CustomDropDown.SelectedItemProperty, "SelectedMat");
        matGrid.Children.Add(MatDropDown);

        scrollGrid.Children.Add(matGrid);

        var piecesGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetRow(piecesGrid, 1);
        piecesGrid.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsAllNotFitOnMat", converter: (IValueConverter)FindResource("InvertBool")));

        var piecesHeadingLabel = new Label
        {
            AutomationId = "AutomationId_BlocksToCraftingApp",
            Text = AppResources.quilt_elements_to_crafting_app
        };
        piecesHeadingLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelSmallHeading");
        piecesGrid.Children.Add(piecesHeadingLabel);

        var selectAllLayout = new HorizontalStackLayout { Margin = new Thickness(2, 16, 0, 10) };
        Grid.SetRow(selectAllLayout, 1);

        var selectAllCheckBox = new CustomCheckBox { AutomationId = "AutomationId_SelectAllCheckBox" };
        selectAllCheckBox.SetValue(CustomCheckBox.TitleProperty, AppResources.select_all);
        selectAllCheckBox.SetBinding(CustomCheckBox.IsCheckedProperty, "IsSelectAllChecked");
        selectAllCheckBox.SetBinding(CustomCheckBox.DisableCheckProperty, "IsAllNotFitOnMat");
        selectAllCheckBox.SetBinding(CustomCheckBox.IsHelpEnableProperty, "IsInHelpMode");
        selectAllCheckBox.SetBinding(CustomCheckBox.CommandProperty, "SelectAllPatchesCommand");
        selectAllLayout.Children.Add(selectAllCheckBox);

        var piecesSelectedLabel = new Label
        {
            Margin = new Thickness(16, 0, 0, 0),
            VerticalTextAlignment = TextAlignment.Center,
            Text = AppResources.pieces_selected,
            Style = (Style)FindResource("ToastLabel")
        };
        selectAllLayout.Children.Add(piecesSelectedLabel);

        piecesGrid.Children.Add(selectAllLayout);

        var piecesLayout = new StackLayout();
        Grid.SetRow(piecesLayout, 2);
        piecesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "SendToCraftingPieces");
        BindableLayout.SetItemTemplate(piecesLayout, new DataTemplate(LoadPieceTemplate));
        piecesGrid.Children.Add(piecesLayout);

        scrollGrid.Children.Add(piecesGrid);

        var noPiecesGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill
        };
        Grid.SetRow(noPiecesGrid, 1);
        noPiecesGrid.SetBinding(VisualElement.IsVisibleProperty, "IsAllNotFitOnMat");

        var noPiecesLabel = new Label
        {
            Text = AppResources.no_pieces,
            Style = (Style)FindResource("HeadingThemeLabelBold")
        };
        noPiecesLabel.SetAppTheme(Label.TextColorProperty, FindResource("QuiltErrorColor"), FindResource("QuiltDarkErrorColor"));
        noPiecesGrid.Children.Add(noPiecesLabel);

        scrollGrid.Children.Add(noPiecesGrid);

        scrollView.Content = scrollGrid;
        borderGrid.Children.Add(scrollView);
        border.Content = borderGrid;
        contentGrid.Children.Add(border);

        var buttonsLayout = new HorizontalStackLayout
        {
            Margin = new Thickness(0, 16, 0, 0),
            HorizontalOptions = LayoutOptions.End,
            Spacing = 16
        };
        Grid.SetRow(buttonsLayout, 2);

        CancelButton = new Button
        {
            AutomationId = "AutomationId_SendToCrafting_Cancel",
            Style = (Style)FindResource("QuiltingOutlineButtonStyle"),
            Text = AppResources.cancel_button
        };
        CancelButton.SetBinding(Button.CommandProperty, "CancelCommand");
        buttonsLayout.Children.Add(CancelButton);

        var nextButton = new Button
        {
            AutomationId = "AutomationId_SendToCrafting_Next",
            Style = (Style)FindResource("DefaultButton"),
            Text = AppResources.next_button
        };
        nextButton.SetBinding(VisualElement.MinimumWidthRequestProperty, new Binding("Width", source: CancelButton));
        nextButton.SetBinding(Button.CommandProperty, "NextCommand");
        nextButton.Triggers.Add(CreateDisabledButtonTrigger("IsAllNotFitOnMat"));
        nextButton.Triggers.Add(CreateDisabledButtonTrigger("IsNoPatchSelected"));
        buttonsLayout.Children.Add(nextButton);

        contentGrid.Children.Add(buttonsLayout);
        rootGrid.Children.Add(contentGrid);

        var helpButton = new Button
        {
            AutomationId = "AutomationId_SendToCraftingHelp",
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 10, 10, 0),
            Style = (Style)FindResource("QuiltingHelpButtonStyle"),
            Text = FontIcons.Quick_help_32
        };
        helpButton.SetBinding(Button.CommandProperty, "ToggleHelpModeCommand");
        if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            ToolTipProperties.SetText(helpButton, AppResources.quick_help);
        }
        helpButton.Triggers.Add(new DataTrigger(typeof(Button))
        {
            Binding = new Binding("IsInHelpMode"),
            Value = true,
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeResource("ThemeColor", "QuiltDarkSecondary") },
                new Setter { Property = Button.TextColorProperty, Value = ThemeResource("White", "Black") }
            }
        });
        helpButton.Triggers.Add(new DataTrigger(typeof(Button))
        {
            Binding = new Binding("IsInHelpMode"),
            Value = false,
            Setters =
            {
                new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent },
                new Setter { Property = Button.TextColorProperty, Value = ThemeResource("LightPrimaryTextColor", "White") }
            }
        });
        rootGrid.Children.Add(helpButton);

        var hiddenContentOverlay = new ContentView();
        hiddenContentOverlay.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("LightBackgroundColor"), FindResource("QuiltDarkPageBackground"));
        hiddenContentOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsContentHidden");
        rootGrid.Children.Add(hiddenContentOverlay);

        var busyIndicator = new BusyIndicator { AutomationId = "AutomationId_BusyIndicator" };
        rootGrid.Children.Add(busyIndicator);

        Content = rootGrid;
    }

    private static DataTrigger CreateDisabledButtonTrigger(string path)
    {
        // Disabled state only blocks input on iOS, Android and Mac Catalyst, where
        // InputTransparent is set to true; elsewhere it is set to false, so the button stays
        // hit-testable and only dims.
        bool isTouchPlatform = DeviceInfo.Platform == DevicePlatform.iOS
            || DeviceInfo.Platform == DevicePlatform.Android
            || DeviceInfo.Platform == DevicePlatform.MacCatalyst;

        return new DataTrigger(typeof(Button))
        {
            Binding = new Binding(path),
            Value = true,
            Setters =
            {
                new Setter { Property = VisualElement.OpacityProperty, Value = 0.5 },
                new Setter { Property = CursorBehavior.CustomCursorProperty, Value = CustomCursorIcon.Default },
                new Setter { Property = VisualElement.InputTransparentProperty, Value = isTouchPlatform }
            }
        };
    }

    private object FindResource(string key)
    {
        // Page resources are searched before application resources, so a page-level key overrides
        // an app-wide one; a missing key yields null.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }
        return null;
    }

    private object ThemeResource(string lightKey, string darkKey)
    {
        // Resolves once when called, so these setters keep the colour of the theme active when the
        // page was built rather than following later theme switches.
        return FindResource(Application.Current?.RequestedTheme == AppTheme.Dark ? darkKey : lightKey);
    }
}
