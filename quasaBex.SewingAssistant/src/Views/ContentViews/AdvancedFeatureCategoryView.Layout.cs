/*
 * Builds the view's whole visual tree in code: a category list column beside a details column,
 * with a carousel navigation panel along the bottom. Sizes, margins and visibility that depend on
 * screen size and orientation come from OnViewportOrientationExtension bindings. Content,
 * visibility and button commands bind by name to the binding context. Resources are added first
 * because later steps look up templates and spacing values from them.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using quasaBex.App.Shared.Extensions;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant.Converters;
using quasaBex.SewingAssistant.Extensions;
using quasaBex.SewingAssistant.Views.Controls;
using quasaBex.SewingAssistant.Views.DataTemplates;

/// <summary>
/// Represents the advanced feature category view in the SewingAssistant application.
/// </summary>
namespace quasaBex.SewingAssistant.Views.ContentViews;
public partial class AdvancedFeatureCategoryView : ContentView
{
    /// <summary>
    /// These are assigned only inside InitializeComponent, so they stay null until it has run.
    /// </summary>
    private CategoryProjectDetailsView categoryProjectDetailsView;
    private Grid contentRow;
    private IndicatorView indicatorView;
    private CollectionView learnItems;
    private ContentView loadingCollection;
    private void InitializeComponent()
    {
        Resources = new ResourceDictionary();
        Resources.MergedDictionaries.Add(new LearnTemplates());
        Resources.MergedDictionaries.Add(new global::quasaBex.SewingAssistant.Resources.Values.Values());
        Resources.Add("ZeroToBoolConverter", new ZeroToBoolConverter());
        Resources.Add("NonZeroToBoolConverter", new NonZeroToBoolConverter());
        Resources.Add("InvertedBoolConverter", new InvertedBoolConverter());

        // Root layout
        var mainGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star))
        };
        SetViewportBinding(mainGrid, Grid.ColumnDefinitionsProperty, new OnViewportOrientationExtension
        {
            Landscape = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star))),
            Compact = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star)),
            PortraitMedium = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(7, GridUnitType.Star))),
            PortraitExtended = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star)))
        });

        // Category list column
        var categoryColumn = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star)),
            RowSpacing = 24
        };
        SetViewportBinding(categoryColumn, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "0",
            PortraitMedium = "48,24,0,0",
            Default = "64,24,0,0"
        });
        categoryColumn.SetDynamicResource(VisualElement.BackgroundColorProperty, "BG");

        var titleBar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star))
        };
        SetViewportBinding(titleBar, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension
        {
            Compact = "False",
            Default = "True"
        });

        var titleCard = new Border
        {
            StyleClass = new List<string> { "Card-8", "Op-9" },
            Padding = new Thickness(6)
        };
        Grid.SetRow(titleCard, 0);
        SetViewportBinding(titleCard, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension
        {
            Compact = "False",
            Default = "True"
        });
        Grid.SetColumn(titleCard, 1);

        var titleCardGrid = new Grid
        {
            ColumnSpacing = 6,
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };

        var iconBorder = new Border
        {
            HorizontalOptions = LayoutOptions.Center,
            StyleClass = new List<string> { "Icon-Card-Transparent" },
            HeightRequest = 32,
            WidthRequest = 32,
            AutomationId = "sewingIconBorder"
        };
        iconBorder.SetDynamicResource(VisualElement.BackgroundProperty, "BgStitch-LC");
        Grid.SetColumn(iconBorder, 1);

        var iconLabel = new Label
        {
            Text = FontIcons.Features_24,
            StyleClass = new List<string> { "Icon-20" },
            Margin = new Thickness(0, 0, 0, PlatformBottomMargin()),
            HorizontalOptions = LayoutOptions.Center
        };
        iconLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#00B861"), Color.FromArgb("#CC81FFC3"));

        var iconGrid = new Grid();
        iconGrid.Children.Add(iconLabel);
        iconBorder.Content = iconGrid;
        titleCardGrid.Children.Add(iconBorder);

        var titleLabel = new Label();
        titleLabel.SetValue(Label.TextProperty, ((IMarkupExtension)new SAI18n
        {
            Name = LanguageKeys.sewing_assistant_advanced_feature_tab_title
        }).ProvideValue(new ValueTargetProvider(titleLabel, Label.TextProperty)));
        titleLabel.StyleClass = new List<string> { "Heading-ExtraSmall", "TextPrimary" };
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            titleLabel.LineHeight = 1.35;
        }
        titleLabel.MaxLines = 2;
        Grid.SetColumn(titleLabel, 2);
        titleLabel.Margin = new Thickness(0);
        titleLabel.Padding = new Thickness(0);
        titleLabel.LineBreakMode = LineBreakMode.WordWrap;
        titleLabel.HorizontalTextAlignment = TextAlignment.Start;
        titleLabel.VerticalTextAlignment = TextAlignment.Center;
        titleCardGrid.Children.Add(titleLabel);

        var countCard = new Border
        {
            Margin = new Thickness(0, 0, 16, 0),
            StyleClass = new List<string> { "NumCard" }
        };
        Grid.SetColumn(countCard, 3);

        var countLabel = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(0),
            Padding = DeviceInfo.Platform == DevicePlatform.iOS ? new Thickness(0, 3, 0, 0) : new Thickness(0),
            StyleClass = new List<string> { "Heading-ExtraSmall", "NumPrimary" },
            FontSize = 11
        };
        countLabel.SetBinding(Label.TextProperty, "CategoryCount");

        var countGrid = new Grid();
        countGrid.Children.Add(countLabel);
        countCard.Content = countGrid;
        titleCardGrid.Children.Add(countCard);
        titleCard.Content = titleCardGrid;
        titleBar.Children.Add(titleCard);

        // Back navigation button
        var backButton = new Border
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            HeightRequest = 44,
            WidthRequest = 44,
            Margin = new Thickness(0, 0, 8, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
        };
        backButton.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        Grid.SetColumn(backButton, 0);
        backButton.SetDynamicResource(VisualElement.BackgroundProperty, "BgNavCard");

        var backGesture = new TapGestureRecognizer { AutomationId = "SewingAssistantBackGesture" };
        backGesture.Tapped += TapGestureRecognizer_Tapped;
        backButton.GestureRecognizers.Add(backGesture);

        var backGrid = new Grid { Padding = new Thickness(6) };
        var backLabel = new Label
        {
            AutomationId = "backNavTechniques",
            Text = FontIcons.Arrow_left_16,
            StyleClass = new List<string> { "CarouselNavIcon" },
            Margin = new Thickness(0, 0, 3, PlatformBottomMargin()),
            FontSize = 20,
            HorizontalOptions = LayoutOptions.Center
        };
        backLabel.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#000"), Color.FromArgb("#F4F4FA"));
        backGrid.Children.Add(backLabel);
        backButton.Content = backGrid;
        titleBar.Children.Add(backButton);
        categoryColumn.Children.Add(titleBar);

        // Category list
        var listBorder = new Border { Margin = new Thickness(0) };
        Grid.SetRow(listBorder, 1);
        listBorder.SetDynamicResource(VisualElement.BackgroundProperty, "BG");
        SetViewportBinding(listBorder, Border.StrokeShapeProperty, new OnViewportOrientationExtension
        {
            Compact = "RoundRectangle 40,40,0,0",
            Default = "RoundRectangle 0,0,0,0"
        });

        var listGrid = new Grid();
        Grid.SetRow(listGrid, 1);

        learnItems = new CollectionView();
        SetViewportBinding(learnItems, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "16, 10, 16, 0",
            Default = "0,10,0,0"
        });
        learnItems.SetBinding(ItemsView.ItemsSourceProperty, "ProjectCategories");
        learnItems.EmptyView = "No Items found";
        learnItems.SetBinding(VisualElement.IsVisibleProperty, "CollectionEnabled");
        learnItems.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedProjectCategory");
        learnItems.VerticalScrollBarVisibility = ScrollBarVisibility.Never;
        learnItems.SetValue(ItemsView.EmptyViewTemplateProperty, FindStaticResource("emptyViewTemplate"));
        learnItems.ItemTemplate = CreateProjectCategoryTemplate();
        learnItems.ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 0 };
        listGrid.Children.Add(learnItems);
        listBorder.Content = listGrid;
        categoryColumn.Children.Add(listBorder);
        mainGrid.Children.Add(categoryColumn);

        // Loading indicator
        loadingCollection = new ContentView();
        Grid.SetColumn(loadingCollection, 1);
        loadingCollection.SetBinding(VisualElement.IsVisibleProperty, "LoadingCollectionEnabled");
        loadingCollection.VerticalOptions = LayoutOptions.Center;

        var loadingIndicator = new ActivityIndicator { IsRunning = true };
        loadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "Primary1");
        loadingCollection.Content = loadingIndicator;
        mainGrid.Children.Add(loadingCollection);

        // Content column
        contentRow = new Grid();
        Grid.SetColumn(contentRow, 1);
        SetViewportBinding(contentRow, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "0",
            PortraitMedium = "0,24,0,0",
            Default = "0,24,0,0"
        });
        SetViewportBinding(contentRow, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension
        {
            Compact = "False",
            Default = "True"
        });
        mainGrid.Children.Add(contentRow);

        categoryProjectDetailsView = new CategoryProjectDetailsView();
        SetViewportBinding(categoryProjectDetailsView, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "0",
            PortraitMedium = "20,0,0,0",
            Default = "20,0,0,0"
        });
        Grid.SetColumn(categoryProjectDetailsView, 1);
        categoryProjectDetailsView.IsVisible = false;
        mainGrid.Children.Add(categoryProjectDetailsView);

        // Progress carousel navigation
        var progressPanel = new VerticalStackLayout { VerticalOptions = LayoutOptions.End };
        Grid.SetRow(progressPanel, 1);
        Grid.SetColumnSpan(progressPanel, 2);
        progressPanel.SetBinding(VisualElement.IsVisibleProperty, "IsProgressIndicatorVisible");
        progressPanel.Spacing = (double)FindStaticResource("Thickness-S");
        progressPanel.SetDynamicResource(VisualElement.BackgroundProperty, "Carousel-Gradient");

        var navBorder = new Border
        {
            AutomationId = "navBorder",
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20, 20, 0, 0) },
            HeightRequest = 76
        };
        navBorder.SetDynamicResource(VisualElement.BackgroundProperty, "BgNavCard");

        var navGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(44)),
                new ColumnDefinition(GridLength.Auto)),
            AutomationId = "gridGettingStartedCarousal",
            ColumnSpacing = 8,
            Padding = new Thickness(16)
        };

        var indicatorCard = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
            HeightRequest = 24,
            StrokeThickness = 0,
            HorizontalOptions = LayoutOptions.Center
        };
        indicatorCard.SetBinding(VisualElement.IsVisibleProperty, "IsProgressIndicatorVisible");
        indicatorCard.SetDynamicResource(VisualElement.BackgroundProperty, "BgCarouselIndicatorCard");
        indicatorCard.Margin = (Thickness)FindStaticResource("Horizontal-M");

        var indicatorGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto))
        };

        indicatorView = new IndicatorView();
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            indicatorView.VerticalOptions = LayoutOptions.Center;
        }
        else if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            indicatorView.VerticalOptions = LayoutOptions.End;
        }
        indicatorView.HorizontalOptions = LayoutOptions.Center;
        indicatorView.SetBinding(IndicatorView.ItemsSourceProperty, "LearningSteps");
        indicatorView.Loaded += indicatorView_Loaded;
        indicatorView.Margin = DeviceInfo.Platform == DevicePlatform.MacCatalyst
            ? new Thickness(24, 12, 10, 0)
            : new Thickness(24, 0, 10, 0);
        indicatorView.IndicatorTemplate = CreateIndicatorItemTemplate();
        indicatorGrid.Children.Add(indicatorView);

        var pageNumberCard = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40) },
            Padding = new Thickness(6, 0),
            StrokeThickness = 0
        };
        Grid.SetColumn(pageNumberCard, 1);
        pageNumberCard.SetDynamicResource(VisualElement.BackgroundProperty, "BgCarouselNumCard");

        var pageNumberLabel = new Label
        {
            AutomationId = "indicatorPageNo",
            StyleClass = new List<string> { "Heading-Micro", "CarouselNo" },
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        pageNumberLabel.SetBinding(Label.TextProperty, "CarouselPageNo");
        pageNumberCard.Content = pageNumberLabel;
        indicatorGrid.Children.Add(pageNumberCard);
        indicatorCard.Content = indicatorGrid;
        navGrid.Children.Add(indicatorCard);

        var previousButton = new IconButton
        {
            Margin = new Thickness(0, 0, 0, PlatformBottomMargin()),
            HeightRequest = 36,
            WidthRequest = 36,
            HorizontalOptions = LayoutOptions.Start
        };
        previousButton.SetValue(IconButton.FontIconProperty, FontIcons.Arrow_left_16);
        Grid.SetColumn(previousButton, 1);
        previousButton.SetAppThemeColor(IconButton.IconColorProperty, Color.FromArgb("#606060"), Color.FromArgb("#AEAEAE"));
        previousButton.SetValue(IconButton.IconSizeProperty, 20d);
        previousButton.SetDynamicResource(IconButton.ButtonBackgroundProperty, "BgNavBtnCard");
        previousButton.SetBinding(IconButton.ButtonClickedCommandProperty, "GoToPreviousCommand");
        previousButton.Clicked += IconButton_Clicked;
        previousButton.SetBinding(VisualElement.IsEnabledProperty, "PrevButtonEnabled");
        navGrid.Children.Add(previousButton);

        var nextButton = new IconButton
        {
            Margin = new Thickness(0, 0, 0, PlatformBottomMargin()),
            HeightRequest = 36,
            WidthRequest = 36,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(nextButton, 2);
        nextButton.SetValue(IconButton.FontIconProperty, FontIcons.Arrow_right_16);
        nextButton.SetAppThemeColor(IconButton.IconColorProperty, Color.FromArgb("#606060"), Color.FromArgb("#AEAEAE"));
        nextButton.SetValue(IconButton.IconSizeProperty, 20d);
        nextButton.Clicked += IconButton_Clicked;
        nextButton.SetDynamicResource(IconButton.ButtonBackgroundProperty, "BgNavBtnCard");
        nextButton.SetBinding(IconButton.ButtonClickedCommandProperty, "GoToNextCommand");
        nextButton.SetBinding(VisualElement.IsEnabledProperty, "NextButtonEnabled");
        navGrid.Children.Add(nextButton);

        navBorder.Content = navGrid;
        progressPanel.Children.Add(navBorder);
        mainGrid.Children.Add(progressPanel);

        Content = mainGrid;
    }

    /// <summary>
    /// Extra bottom margin for icon glyphs: 1 on Android, 4 on iOS and 0 on any other platform. The
    /// title icon, the back arrow and both carousel buttons use it.
    /// </summary>
    private static double PlatformBottomMargin()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return 1;
        }
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            return 4;
        }
        return 0;
    }

    private static void SetViewportBinding(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
    {
        // The extension produces a binding rather than a plain value, so it is applied with
        // SetBinding. The provider tells the extension which object and property it is serving.
        var binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
        target.SetBinding(property, binding);
    }

    private object FindStaticResource(string key)
    {
        // Checks this view's dictionaries before the application's and returns null if neither has
        // the key. A (double) or (Thickness) cast at the call site then throws.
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

    private sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ValueTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object GetService(Type serviceType)
        {
            // Only IProvideValueTarget is supplied; any other service request gets null.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
