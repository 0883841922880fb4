/*
 * Builds the popup's view tree in code. It holds a wrapping, scrollable list bound to
 * FabricStashItems, a preview of SelectedFabric's name and colour, and buttons bound to the
 * cancel, confirm and help commands. Resources are looked up on the page first, then on the
 * application.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;

using Mopups.Pages;

using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.Models;

using Newtonsoft.Json.Linq;

namespace quasaBex.Quilting.Views;
/// <summary>
/// Popup to choose a fabric from the fabric stash
/// </summary>
public partial class FabricStashLayout : PopupPage, IDisposable
{
    private FabricStashLayout FabricStash;
    private Border MainPopup;
    private Border FabricBorder;
    private FlexLayout FabricItemsLayout;

    private void InitializeComponent()
    {
        FabricStash = this;
        SetBinding(PopupPage.BackgroundClickedCommandProperty, new Binding("CancelPopupCommand"));
        SetValue(BackgroundColorProperty, FindResource("MopupBackgroundColor"));

        MainPopup = new Border
        {
            HorizontalOptions = LayoutOptions.Center,
            MaximumWidthRequest = 1360d,
            Style = (Style)FindResource("RoundedBorderStyle"),
            VerticalOptions = LayoutOptions.Center
        };
        MainPopup.SetAppTheme(VisualElement.BackgroundColorProperty, FindResource("LightBackgroundColor"), FindResource("QuiltDarkPageBackground"));

        var popupGrid = new Grid();

        var contentGrid = new Grid
        {
            Padding = new Thickness(32d),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)
            },
            RowSpacing = 0d,
            VerticalOptions = LayoutOptions.Start
        };

        var titleLabel = new Label
        {
            Padding = new Thickness(0d, 0d, 0d, 32d),
            AutomationId = "AutomationId_FabricStash_Title",
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Style = (Style)FindResource("LabelHeadingStyle"),
            Text = AppResources.fabricstash_layout_title
        };
        contentGrid.Children.Add(titleLabel);

        var fabricGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(32d)),
                new ColumnDefinition(GridLength.Auto)
            },
            HorizontalOptions = LayoutOptions.StartAndExpand
        };
        Grid.SetRow(fabricGrid, 1);

        FabricBorder = new Border
        {
            Padding = new Thickness(5d),
            Style = (Style)FindResource("AppThemeRoundedBorderStyle"),
            VerticalOptions = LayoutOptions.Start
        };

        var fabricScrollView = new ScrollView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Never
        };

        FabricItemsLayout = new FlexLayout
        {
            AlignContent = FlexAlignContent.Start,
            AlignItems = FlexAlignItems.Start,
            Direction = FlexDirection.Column,
            JustifyContent = FlexJustify.SpaceEvenly,
            Wrap = FlexWrap.Wrap
        };
        FabricItemsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FabricStashItems"));
        BindableLayout.SetItemTemplate(FabricItemsLayout, new DataTemplate(LoadFabricItemTemplate));

        fabricScrollView.Content = FabricItemsLayout;
        FabricBorder.Content = fabricScrollView;
        fabricGrid.Children.Add(FabricBorder);

        var selectedFabricLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetColumn(selectedFabricLayout, 2);

        var selectedFabricName = new Label
        {
            Padding = new Thickness(0d, 0d, 0d, 16d),
            AutomationId = "AutomationId_SelectedQuilt_Name",
            LineBreakMode = LineBreakMode.WordWrap
        };
        selectedFabricName.SetDynamicResource(VisualElement.StyleProperty, "LabelSmallHeading");
        selectedFabricName.SetBinding(Label.TextProperty, new Binding("SelectedFabric.Fabric.Name"));
        selectedFabricLayout.Children.Add(selectedFabricName);

        var selectedFabricBorder = new Border
        {
            Padding = new Thickness(8d),
            HorizontalOptions = LayoutOptions.Center,
            MaximumHeightRequest = 216d,
            MaximumWidthRequest = 216d,
            Style = (Style)FindResource("AppThemeRoundedBorderStyle")
        };

        var swatchGrid = new Grid();

        var swatchColor = new BoxView
        {
            MaximumHeightRequest = 200d,
            MaximumWidthRequest = 200d
        };
        swatchColor.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedFabric.Fabric.Color"));
        swatchGrid.Children.Add(swatchColor);

        var swatchImage = new Image
        {
            Aspect = Aspect.Fill,
            AutomationId = "AutomationId_QuiltLayout_Image",
            MaximumHeightRequest = 200d,
            MaximumWidthRequest = 200d,
            Source = ImageSource.FromFile("fabric_tile.png")
        };
        swatchGrid.Children.Add(swatchImage);

        selectedFabricBorder.Content = swatchGrid;
        selectedFabricLayout.Children.Add(selectedFabricBorder);
        fabricGrid.Children.Add(selectedFabricLayout);
        contentGrid.Children.Add(fabricGrid);

        var buttonLayout = new HorizontalStackLayout
        {
            Margin = new Thickness(0d, 32d, 0d, 0d),
            HorizontalOptions = LayoutOptions.End,
            Spacing = 20d
        };
        Grid.SetRow(buttonLayout, 2);

        var cancelButton = new Button
        {
            Padding = new Thickness(16d, 10d),
            AutomationId = "AutomationId_FabricStashCancel",
            Style = (Style)FindResource("QuiltingOutlineButtonStyle"),
            Text = AppResources.cancel_button,
            WidthRequest = 132d
        };
        cancelButton.SetBinding(Button.CommandProperty, new Binding("CancelPopupCommand"));
        buttonLayout.Children.Add(cancelButton);

        var okButton = new Button
        {
            Padding = new Thickness(16d, 10d),
            AutomationId = "AutomationId_FabricStashOK",
            Style = (Style)FindResource("DefaultButton"),
            Text = AppResources.ok_button,
            WidthRequest = 132d
        };
        okButton.SetBinding(Button.CommandProperty, new Binding("ConfirmFabricCommand"));
        buttonLayout.Children.Add(okButton);

        contentGrid.Children.Add(buttonLayout);
        popupGrid.Children.Add(contentGrid);

        var helpButton = new Button
        {
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            Style = (Style)FindResource("QuiltingHelpButtonStyle"),
            Text = FontIcons.Quick_help_32
        };
        helpButton.SetValue(CursorBehavior.CustomCursorProperty, CustomCursorIcon.Hand);
        helpButton.SetBinding(Button.CommandProperty, new Binding("HelpCommand"));
        if (DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            ToolTipProperties.SetText(helpButton, AppResources.quick_help);
        }
        popupGrid.Children.Add(helpButton);

        MainPopup.Content = popupGrid;
        Content = MainPopup;
    }

    private object FindResource(string key)
    {
        // Page resources take precedence over application resources with the same key.
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        // A missing key yields null, so a (Style) cast here passes a null style.
        return null;
    }
}
