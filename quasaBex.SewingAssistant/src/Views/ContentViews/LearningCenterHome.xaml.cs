/*
 * Builds the learning center home view in code, with a tile list bound to Tiles, a technique panel
 * in the second column, and a coach mark over a transparent overlay. Margins, columns, spans and
 * visibility follow the viewport and orientation through SetViewportBinding, so the layout changes
 * without rebuilding the tree.
 */
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Views.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace quasaBex.SewingAssistant.Views.ContentViews;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LearningCenterHome : ContentView
{
    /// <summary>
    /// Kept as fields so the tile list, overlay and coach mark stay reachable after construction.
    /// </summary>
    private CollectionView learnItems;
    private TransparentOverlay transparentOverlay;
    private CoachMark coachmark;

    public LearningCenterHome(LearningCenterViewModel learningCenterViewModel)
    {
        InitializeComponent();
        // The binding context is set after the tree is built, so every binding made there resolves
        // against this view model.
        BindingContext = learningCenterViewModel;
    }

    /// <summary>
    /// The coach mark is created before the overlay because the overlay's visibility binds to it as
    /// its source. The coach mark is added last so it draws above the overlay.
    /// </summary>
    private void InitializeComponent()
    {
        var defaultItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
        {
            HorizontalItemSpacing = 8
        };
        SetViewportBinding(defaultItemsLayout, GridItemsLayout.SpanProperty, new OnViewportOrientationExtension
        {
            Compact = "2",
            Default = "1"
        });
        var linearItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        Resources.Add("DefaultItemsLayout", defaultItemsLayout);
        Resources.Add("LinearItemsLayout", linearItemsLayout);

        var root = new Grid
        {
            ColumnSpacing = 16
        };
        SetViewportBinding(root, View.MarginProperty, new OnViewportOrientationExtension
        {
            Compact = "16,24,16,0",
            Default = "64,24,64,0",
            PortraitMedium = "48,24,48,0"
        });
        SetViewportBinding(root, Grid.ColumnDefinitionsProperty, new OnViewportOrientationExtension
        {
            Landscape = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star))
            },
            Compact = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Star)
            },
            PortraitMedium = new ColumnDefinitionCollection
            {
                new ColumnDefinition(new GridLength(5, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(7, GridUnitType.Star))
            },
            PortraitExtended = new ColumnDefinitionCollection
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(2, GridUnitType.Star))
            }
        });

        learnItems = new CollectionView
        {
            AutomationId = "LearningCenterTabCollectionView"
        };
        learnItems.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Tiles"));
        learnItems.ItemsLayout = DeviceInfo.Platform == DevicePlatform.WinUI ? linearItemsLayout : defaultItemsLayout;
        learnItems.ItemTemplate = new DataTemplate(CreateTileTemplate);
        root.Children.Add(learnItems);

        var techniqueView = new SewingTechniqueViewControl();
        techniqueView.SetBinding(SewingTechniqueViewControl.TechniqueDetailsProperty, new Binding("TechniqueDetails"));
        Grid.SetColumn(techniqueView, 1);
        techniqueView.TechniqueTapped += SewingTechniqueViewControl_TechniqueTapped;
        SetViewportBinding(techniqueView, VisualElement.IsVisibleProperty, new OnViewportOrientationExtension
        {
            Compact = "False",
            Default = "True"
        });
        SetViewportBinding(techniqueView, SewingTechniqueViewControl.SpanProperty, new OnViewportOrientationExtension
        {
            Default = "2",
            LandscapeMedium = "4",
            LandscapeExtended = "5",
            PortraitExtended = "3"
        });
        root.Children.Add(techniqueView);

        coachmark = new CoachMark();

        transparentOverlay = new TransparentOverlay();
        Grid.SetColumnSpan(transparentOverlay, 2);
        transparentOverlay.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: coachmark));
        root.Children.Add(transparentOverlay);

        coachmark.SetBinding(CoachMark.ItemsSourceProperty, new Binding("LearningCenterCoachMarks"));
        Grid.SetColumnSpan(coachmark, 2);
        coachmark.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCoachMarkVisible"));
        SetViewportBinding(coachmark, View.HorizontalOptionsProperty, new OnViewportOrientationExtension
        {
            Compact = "Center",
            Default = "Start"
        });
        coachmark.Dismissed += coachmark_Dismissed;
        coachmark.SetBinding(CoachMark.DismissedCommandProperty, new Binding("CoachMarkDismissedCommand"));
        root.Children.Add(coachmark);

        Content = root;
    }

    /// <summary>
    /// Applies an OnViewportOrientation extension from code: the extension is asked for its binding
    /// through a minimal service provider naming the target, then that binding is set, so the value
    /// follows viewport and orientation changes as it would in XAML.
    /// </summary>
    private static void SetViewportBinding(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
    {
        var provider = new ViewportTargetProvider(target, property);
        // The cast selects the generic ProvideValue, which returns a binding rather than a fixed
        // value.
        BindingBase binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(provider);
        target.SetBinding(property, binding);
    }

    private sealed class ViewportTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public ViewportTargetProvider(object targetObject, object targetProperty)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
        }

        public object TargetObject { get; }

        public object TargetProperty { get; }

        public object GetService(Type serviceType)
        {
            // Only IProvideValueTarget is supplied; any other service the extension requests gets
            // null.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
