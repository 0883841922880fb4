/*
 * Builds the parts screen in code as one grid holding a preview image, tab strips, a details
 * background sheet, two part lists and a details panel, with layout values bound per viewport and
 * orientation through SetViewportBinding. Both lists share one card template, bind Parts and
 * SelectedPart, and report selection to CollectionView_SelectionChanged. Visibility bindings
 * decide which list appears.
 */
using FFImageLoading.Maui;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Extensions;
using quasaBex.SewingAssistant.Converters;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartsView : ContentView
    {
        /// <summary>
        /// Holds this view so that each card can bind to its BindingContext. InitializeComponent
        /// sets it first, before any card is created.
        /// </summary>
        private PartsView partView;
        private Grid PartViewGrid;
        private TabView partsCollectionViewPortrait;
        private CollectionView partsCollectionView;
        private IndicatorView partsGrid;

        /// <summary>
        /// One part card: step number and name; a tap selects the part through TapPartItemCommand.
        /// </summary>
        private object LoadPartItemTemplate()
        {
            var card = new NumberedtemCard { Padding = new Thickness(0, 0, 0, 8) };
            card.SetBinding(NumberedtemCard.CardNumberProperty, new Binding(nameof(Models.Part.StepNumber)));
            card.SetBinding(NumberedtemCard.CardTitleProperty, new Binding(nameof(Models.Part.Name)));
            card.SetBinding(NumberedtemCard.IsSelectedProperty, new Binding(nameof(Models.Part.IsSelected)));
            // The source is partView, so the command comes from the view's BindingContext and not
            // from the Part item that the card is bound to.
            card.SetBinding(NumberedtemCard.CardTappedCommandProperty, new Binding("BindingContext.TapPartItemCommand", source: partView));
            card.SetBinding(NumberedtemCard.CommandParameterProperty, new Binding("."));
            card.Tapped += NumberedtemCard_Tapped;
            return card;
        }

        private void InitializeComponent()
        {
            partView = this;

            var partItemTemplate = new DataTemplate(LoadPartItemTemplate);
            var templates = new ResourceDictionary();
            templates.Add("PartItemTemplate", partItemTemplate);

            var nonZeroToBoolConverter = new NonZeroToBoolConverter();

            this.SetDynamicResource(BackgroundColorProperty, "BG");
            Resources.Add("NonZeroToBoolConverter", nonZeroToBoolConverter);
            Resources.Add(templates);

            PartViewGrid = new Grid
            {
                AutomationId = "partsViewGrid",
                RowSpacing = 24,
                ColumnSpacing = 16,
            };
            SetViewportBinding(PartViewGrid, View.MarginProperty, new OnViewportOrientationExtension
            {
                Compact = "16,0",
                PortraitMedium = "48,0,0,0",
                PortraitExtended = "64,0,0,0",
                Landscape = "64,0,0,0",
            });
            SetViewportBinding(PartViewGrid, Grid.RowDefinitionsProperty, new OnViewportOrientationExtension
            {
                Compact = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Star },
                },
                Default = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                },
            });
            SetViewportBinding(PartViewGrid, Grid.ColumnDefinitionsProperty, new OnViewportOrientationExtension
            {
                Compact = new ColumnDefinition { Width = GridLength.Star },
                Portrait = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                },
                Landscape = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
            });

            // Preview image of the selected view
            var imageBorder = new Border
            {
                AutomationId = "partsImageBorder",
                VerticalOptions = LayoutOptions.Start,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(8) },
                StrokeThickness = 0,
            };
            SetViewportBinding(imageBorder, Grid.ColumnSpanProperty, new OnViewportOrientationExtension
            {
                Portrait = "2",
                Default = "1",
            });
            Grid.SetColumn(imageBorder, 0);
            SetViewportBinding(imageBorder, HeightRequestProperty, new OnViewportOrientationExtension
            {
                Compact = "280",
                Portrait = "344",
                Landscape = "264",
            });
            imageBorder.SetAppTheme<Brush>(BackgroundProperty,
                new SolidColorBrush(Color.FromArgb("#FFF")),
                new SolidColorBrush(Color.FromArgb("#F2F2F5")));
            imageBorder.SetAppTheme<double>(OpacityProperty, 1, .80);
            SetViewportBinding(imageBorder, View.MarginProperty, new OnViewportOrientationExtension
            {
                Default = "0",
                PortraitMedium = "0,0,48,0",
                PortraitExtended = "0,0,64,0",
            });

            var partsImage = new SvgCachedImage
            {
                AutomationId = "partsImage",
                Margin = new Thickness(0, 24),
                Aspect = Aspect.AspectFit,
            };
            partsImage.SetBinding(CachedImage.SourceProperty, "SelectedView");
            partsImage.SetValue(CachedImage.LoadingPlaceholderProperty,
                new FFImageLoading.Maui.ImageSourceConverter().ConvertFromInvariantString("placeholder_parts"));
            partsImage.SetBinding(IsVisibleProperty, new Binding("Parts.Count", converter: nonZeroToBoolConverter));
            imageBorder.Content = partsImage;
            PartViewGrid.Children.Add(imageBorder);

            // Tabs shown below the image in portrait
            partsCollectionViewPortrait = new TabView
            {
                AutomationId = "partsSubTab",
            };
            Grid.SetRow(partsCollectionViewPortrait, 1);
            SetViewportBinding(partsCollectionViewPortrait, Grid.ColumnSpanProperty, new OnViewportOrientationExtension
            {
                Portrait = "2",
                Default = "1",
            });
            SetViewportBinding(partsCollectionViewPortrait, WidthRequestProperty, new OnViewportOrientationExtension
            {
                Portrait = "473",
                Default = "-1",
            });
            partsCollectionViewPortrait.SetBinding(TabView.TabItemsSourceProperty, "PartsTabItems");
            partsCollectionViewPortrait.SetBinding(TabView.SelectedTabProperty, "SelectedTab");
            SetViewportBinding(partsCollectionViewPortrait, IsVisibleProperty, new OnViewportOrientationExtension
            {
                Compact = "False",
                Portrait = "True",
                Default = "False",
            });
            partsCollectionViewPortrait.SetBinding(TabView.TabSwitchedCommandProperty, "PartsTabSwitchedCommand");
            PartViewGrid.Children.Add(partsCollectionViewPortrait);

            // Background sheet behind the part details
            var detailsSheet = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(40, 40, 0, 0) },
                StrokeThickness = 0,
                InputTransparent = DeviceInfo.Platform == DevicePlatform.WinUI,
            };
            SetViewportBinding(detailsSheet, Grid.RowProperty, new OnViewportOrientationExtension
            {
                Portrait = "2",
                Landscape = "0",
            });
            SetViewportBinding(detailsSheet, Grid.ColumnProperty, new OnViewportOrientationExtension
            {
                Portrait = "0",
                Landscape = "1",
            });
            SetViewportBinding(detailsSheet, Grid.ColumnSpanProperty, new OnViewportOrientationExtension
            {
                Portrait = "2",
                Landscape = "1",
            });
            SetViewportBinding(detailsSheet, Grid.RowSpanProperty, new OnViewportOrientationExtension
            {
                Portrait = "1",
                Landscape = "3",
            });
            detailsSheet.SetDynamicResource(BackgroundProperty, "BgDetailsSheet");
            SetViewportBinding(detailsSheet, View.MarginProperty, new OnViewportOrientationExtension
            {
                Portrait = "-48,0,0,0",
                Landscape = "0,-150,0,0",
            });
            SetViewportBinding(detailsSheet, IsVisibleProperty, new OnViewportOrientationExtension
            {
                Compact = "False",
                Default = "True",
            });
            PartViewGrid.Children.Add(detailsSheet);

            // Parts list for portrait
            var portraitPartsList = new CollectionView
            {
                AutomationId = "partsCollectionView",
                Margin = new Thickness(0, 32, 0, 0),
                SelectionMode = SelectionMode.Single,
                ItemTemplate = partItemTemplate,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            };
            Grid.SetRow(portraitPartsList, 2);
            SetViewportBinding(portraitPartsList, IsVisibleProperty, new OnViewportOrientationExtension
            {
                Compact = "False",
                Portrait = "True",
                Landscape = "False",
            });
            portraitPartsList.SetBinding(ItemsView.ItemsSourceProperty, "Parts");
            portraitPartsList.SelectionChanged += CollectionView_SelectionChanged;
            portraitPartsList.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedPart");
            PartViewGrid.Children.Add(portraitPartsList);

            // Parts list for compact and landscape, with the tabs as header
            partsCollectionView = new CollectionView
            {
                AutomationId = "partsCollectionView",
                Margin = DeviceInfo.Platform == DevicePlatform.WinUI ? new Thickness(0, 0, -2, 0) : new Thickness(0),
                ItemTemplate = partItemTemplate,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            };
            partsCollectionView.SetBinding(ItemsView.ItemsSourceProperty, "Parts");
            partsCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedPart");
            SetViewportBinding(partsCollectionView, SelectableItemsView.SelectionModeProperty, new OnViewportOrientationExtension
            {
                Compact = "None",
                Landscape = "Single",
            });
            partsCollectionView.SelectionChanged += CollectionView_SelectionChanged;
            Grid.SetRowSpan(partsCollectionView, 3);
            SetViewportBinding(partsCollectionView, IsVisibleProperty, new OnViewportOrientationExtension
            {
                Compact = "True",
                Portrait = "False",
                Landscape = "True",
            });

            var headerGrid = new Grid();
            SetViewportBinding(headerGrid, HeightRequestProperty, new OnViewportOrientationExtension
            {
                Compact = "368",
                Default = "352",
            });

            var headerTabView = new TabView
            {
                AutomationId = "partsSubTab",
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                Padding = new Thickness(0, 0, 0, 24),
            };
            headerTabView.SetBinding(WidthRequestProperty, new Binding("Width", source: partsCollectionView));
            headerTabView.SetDynamicResource(BackgroundColorProperty, "BG");
            headerTabView.SetBinding(TabView.TabItemsSourceProperty, "PartsTabItems");
            headerTabView.SetBinding(TabView.SelectedTabProperty, "SelectedTab");
            headerTabView.SetBinding(IsVisibleProperty, new Binding("Parts.Count", converter: nonZeroToBoolConverter));
            headerTabView.SetBinding(TabView.TabSwitchedCommandProperty, "PartsTabSwitchedCommand");
            headerGrid.Children.Add(headerTabView);

            partsCollectionView.Header = headerGrid;
            PartViewGrid.Children.Add(partsCollectionView);

            // Details of the selected part
            var partDetailsView = new PartDetailsView();
            SetViewportBinding(partDetailsView, IsVisibleProperty, new OnViewportOrientationExtension
            {
                Compact = "False",
            });
            SetViewportBinding(partDetailsView, Grid.RowProperty, new OnViewportOrientationExtension
            {
                Portrait = "2",
                Landscape = "0",
            });
            SetViewportBinding(partDetailsView, View.MarginProperty, new OnViewportOrientationExtension
            {
                PortraitMedium = "0,0,48,24",
                PortraitExtended = "0,0,0,48",
                Landscape = "0,-64,0,32",
            });
            partDetailsView.SetBinding(PaddingProperty, new Binding("PartDetailPadding", source: partView));
            Grid.SetRowSpan(partDetailsView, 3);
            Grid.SetColumn(partDetailsView, 1);
            PartViewGrid.Children.Add(partDetailsView);

            // Named element whose Count PartsView.4 sets when it loads the selections.
            partsGrid = new IndicatorView();

            Content = PartViewGrid;
        }

        private static void SetViewportBinding(BindableObject target, BindableProperty property, OnViewportOrientationExtension extension)
        {
            // The provider answers only IProvideValueTarget, with GetService returning null for
            // any other type. This gives the extension the target object and property it needs to
            // build the binding.
            var binding = ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ValueTargetProvider(target, property));
            target.SetBinding(property, binding);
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

            public object GetService(Type serviceType) => serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
