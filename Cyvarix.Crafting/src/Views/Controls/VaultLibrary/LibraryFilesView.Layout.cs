/*
 * Builds this view's layout in code: a grid whose left column holds a header (category path or
 * search entry) above a scrolling list of file cards bound to LibraryFiles, plus a "loading more"
 * spinner. A preview pane fills the right column, and a hidden loading overlay covers both
 * columns. Most visibility and text come from bindings to the binding context. Scrolling events go
 * to LibraryFileScrollVw_Scrolled.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Camera.MAUI;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;
using Svg.Skia;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.CompilerServices;
using quasaBex.App.Shared;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ViewModels;
using quasaBex.App.Shared.Views;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Vault_Library;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views.Controls.Vault_Library;
using Cyvarix.Crafting.Views.Modals;
using CommunityToolkit.Maui.Core.Services;
using Plugin.Maui.AppRating;
using Microsoft.Maui.Storage;
using I18n = Cyvarix.Crafting.Extensions.I18n;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary
{
    public partial class LibraryFilesView : ContentView
    {
        private LibraryFilesView libraryFilesView;
        private ScrollView LibraryFileScrollVw;
        private FlexLayout LibraryFileCollection;
        private Frame loadMoreFilesSpinnerFrame;
        private Grid LoaderGrid;
        private ActivityIndicator LoadingIndicator;

        /// <summary>
        /// The row star ratios split the height between the header and the file list. On WinUI,
        /// 3:13 gives the header 3/16 of the height.
        /// </summary>
        private void InitializeComponent()
        {
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            var platform = DeviceInfo.Current.Platform;
            var invertBool = (IValueConverter)FindStaticResource("InvertBool");

            libraryFilesView = this;
            nameScope.RegisterName("libraryFilesView", this);

            var mainGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
                RowSpacing = OnMacCatalyst(40d, 0d),
                Margin = OnMacCatalyst(new Thickness(15, 5, 15, 0), new Thickness(0)),
                Padding = new Thickness(0),
                ColumnSpacing = 0
            };
            if (platform == DevicePlatform.WinUI)
            {
                mainGrid.RowDefinitions = StarRows(3, 13);
            }
            else if (platform == DevicePlatform.Android || platform == DevicePlatform.iOS)
            {
                mainGrid.RowDefinitions = StarRows(3, 15);
            }
            else
            {
                mainGrid.RowDefinitions = StarRows(1, 8);
            }

            // Header: category path, search button and search entry
            var headerGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection(
                    new RowDefinition(new GridLength(OnMacCatalyst(76d, 60d))),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto))
            };
            Grid.SetColumn(headerGrid, 0);

            var searchBarGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)),
                ColumnSpacing = 0
            };
            Grid.SetRow(searchBarGrid, 0);

            var categoryPathLabel = new Label
            {
                Margin = new Thickness(8, 0),
                StyleClass = new List<string> { "LabelPanelSubHeading" },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                AutomationId = "automation_Label_CategoryPath_libraryfilesview"
            };
            categoryPathLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchVisible", converter: invertBool));
            Grid.SetColumn(categoryPathLabel, 0);
            categoryPathLabel.SetBinding(Label.TextProperty, new Binding("CategoryPath"));
            searchBarGrid.Children.Add(categoryPathLabel);

            var searchButtonGrid = new Grid
            {
                Margin = new Thickness(0, 0, 8, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection(new RowDefinition(new GridLength(OnMacCatalyst(58d, 44d)))),
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(OnMacCatalyst(58d, 44d))))
            };
            searchButtonGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchVisible", converter: invertBool));
            Grid.SetColumn(searchButtonGrid, 1);

            var searchButtonFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 12,
                Padding = new Thickness(0)
            };
            searchButtonFrame.SetDynamicResource(Microsoft.Maui.Controls.Frame.BorderColorProperty, "PanelTextboxBorder");
            searchButtonFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "PanelTextboxBackground");

            var searchIconGrid = new Grid
            {
                WidthRequest = OnMacCatalyst(58d, 44d)
            };
            Grid.SetColumn(searchIconGrid, 0);
            var showSearchTap = new TapGestureRecognizer();
            showSearchTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowSearchCommand"));
            searchIconGrid.GestureRecognizers.Add(showSearchTap);

            var searchIconLabel = new Label
            {
                HeightRequest = 36,
                Margin = OnMacCatalyst(new Thickness(-2, 0, 0, 0), new Thickness(0)),
                WidthRequest = OnMacCatalyst(46d, 36d),
                VerticalOptions = LayoutOptions.Center,
                Text = FontIcons.Zoom,
                FontSize = OnMacCatalyst(46d, 36d),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                AutomationId = "automation_Label_SearchIcon_libraryfilesview"
            };
            Grid.SetColumn(searchIconLabel, 0);
            searchIconLabel.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
            searchIconLabel.SetValue(Label.FontFamilyProperty, FindStaticResource("FontIcons"));
            searchIconLabel.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
            searchIconGrid.Children.Add(searchIconLabel);
            searchButtonFrame.Content = searchIconGrid;
            searchButtonGrid.Children.Add(searchButtonFrame);
            searchBarGrid.Children.Add(searchButtonGrid);

            var searchEntryGrid = new Grid
            {
                Margin = new Thickness(8, 0),
                HeightRequest = OnMacCatalyst(76d, 60d)
            };
            searchEntryGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchVisible"));

            var searchEntry = new SearchEntryView
            {
                Margin = new Thickness(0, 8),
                AutomationId = "automation_SearchEntryView_libraryfilesview"
            };
            searchEntry.SetBinding(SearchEntryView.ValueProperty, new Binding("SearchText", BindingMode.TwoWay));
            searchEntry.SetBinding(SearchEntryView.TextChangedCommandProperty, new Binding("TextChangedCommand"));
            searchEntry.SetBinding(SearchEntryView.CloseCommandProperty, new Binding("HideSearchCommand"));
            searchEntryGrid.Children.Add(searchEntry);
            searchBarGrid.Children.Add(searchEntryGrid);
            headerGrid.Children.Add(searchBarGrid);

            var searchResultsLabel = new Label
            {
                Margin = new Thickness(8, 16, 0, 0),
                StyleClass = new List<string> { "LabelPanelSubHeading" },
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                AutomationId = "automation_Label_SearchTextResults_libraryfilesview"
            };
            Grid.SetRow(searchResultsLabel, 1);
            searchResultsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSearchVisible"));
            searchResultsLabel.SetBinding(Label.TextProperty, new Binding("SearchTextResults"));
            headerGrid.Children.Add(searchResultsLabel);

            var separator = new BoxView
            {
                Margin = new Thickness(0, 32, 0, 0),
                HeightRequest = 2
            };
            Grid.SetRow(separator, 1);
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "PanelButtonInactiveBorder");
            var searchVisibleTrigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("IsSearchVisible"),
                Value = "True"
            };
            searchVisibleTrigger.Setters.Add(new Setter { Property = Grid.RowProperty, Value = 2 });
            separator.Triggers.Add(searchVisibleTrigger);
            headerGrid.Children.Add(separator);
            mainGrid.Children.Add(headerGrid);

            // File list
            var filesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(filesGrid, 0);
            Grid.SetRow(filesGrid, 1);

            LibraryFileScrollVw = new ScrollView
            {
                Margin = new Thickness(16, 24, 16, 0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Always,
                VerticalOptions = LayoutOptions.StartAndExpand,
                AutomationId = "automation_ScrollView_LibraryFileScrollVw_libraryfilesview"
            };
            LibraryFileScrollVw.Scrolled += LibraryFileScrollVw_Scrolled;
            nameScope.RegisterName("LibraryFileScrollVw", LibraryFileScrollVw);

            var filesStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            LibraryFileCollection = new FlexLayout
            {
                Padding = new Thickness(0),
                Direction = FlexDirection.Column,
                AlignContent = FlexAlignContent.End,
                AlignItems = FlexAlignItems.End,
                JustifyContent = FlexJustify.End,
                Wrap = FlexWrap.Wrap
            };
            nameScope.RegisterName("LibraryFileCollection", LibraryFileCollection);
            LibraryFileCollection.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("LibraryFiles"));
            var fileTemplate = CreateFileCardTemplate();
            BindableLayout.SetItemTemplate(LibraryFileCollection, fileTemplate);
            filesStack.Children.Add(LibraryFileCollection);

            var loadMoreFilesStack = new StackLayout();
            loadMoreFilesStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowingDownloadMoreFilesSpinner"));

            var loadingText = ((Microsoft.Maui.Controls.Xaml.IMarkupExtension)new I18n { Name = LanguageKeys.recent_files_label_spinner_loading_more_files }).ProvideValue(null);
            var loadingMoreFilesLabel = new Label
            {
                Margin = new Thickness(64),
                HorizontalOptions = LayoutOptions.Center,
                StyleClass = new List<string> { "LabelPanelSubHeadingT" },
                AutomationId = "automation_Label_LoadingMoreFiles_libraryfilesview"
            };
            loadingMoreFilesLabel.SetValue(Label.TextProperty, loadingText);
            loadMoreFilesStack.Children.Add(loadingMoreFilesLabel);

            loadMoreFilesSpinnerFrame = new Frame();
            nameScope.RegisterName("loadMoreFilesSpinnerFrame", loadMoreFilesSpinnerFrame);

            var loadMoreFilesSpinner = new ActivityIndicator
            {
                WidthRequest = OnMacCatalyst(55d, 96d),
                HeightRequest = OnMacCatalyst(55d, 96d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                AutomationId = "automation_ActivityIndicator_LoadingMoreFiles_libraryfilesview"
            };
            loadMoreFilesSpinner.SetDynamicResource(ActivityIndicator.ColorProperty, "AccentColor");
            loadMoreFilesSpinner.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsShowingDownloadMoreFilesSpinner"));
            loadMoreFilesSpinner.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsShowingDownloadMoreFilesSpinner"));
            loadMoreFilesSpinnerFrame.Content = loadMoreFilesSpinner;
            loadMoreFilesStack.Children.Add(loadMoreFilesSpinnerFrame);
            filesStack.Children.Add(loadMoreFilesStack);
            LibraryFileScrollVw.Content = filesStack;
            filesGrid.Children.Add(LibraryFileScrollVw);
            mainGrid.Children.Add(filesGrid);

            // Preview pane
            var previewGrid = new Grid();
            Grid.SetColumn(previewGrid, 1);
            Grid.SetRow(previewGrid, 0);
            Grid.SetRowSpan(previewGrid, 2);
            previewGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
            previewGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPreviewVisible"));

            var previewLayout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(new GridLength(8)), new ColumnDefinition(GridLength.Star)),
                HorizontalOptions = LayoutOptions.Fill,
                ColumnSpacing = 0
            };

            var shadowFrame = new Frame
            {
                HasShadow = false,
                IsClippedToBounds = true,
                Rotation = 180
            };
            Grid.SetColumn(shadowFrame, 0);

            var shadowBrush = new LinearGradientBrush
            {
                StartPoint = new Microsoft.Maui.Graphics.Point(0, 0),
                EndPoint = new Microsoft.Maui.Graphics.Point(0.5, 0)
            };
            var shadowStop = new GradientStop
            {
                Offset = OnMacCatalyst(-1f, 0f)
            };
            shadowStop.SetDynamicResource(GradientStop.ColorProperty, "ShadowColorWithAlpha");
            shadowBrush.GradientStops.Add(shadowStop);
            shadowBrush.GradientStops.Add(new GradientStop { Color = Microsoft.Maui.Graphics.Colors.Transparent, Offset = 1f });
            shadowFrame.Background = shadowBrush;
            previewLayout.Children.Add(shadowFrame);

            var previewView = new LibraryFilePreviewView
            {
                AutomationId = "automation_LibraryFilePreviewView_libraryfilesview"
            };
            Grid.SetColumn(previewView, 1);
            previewLayout.Children.Add(previewView);
            previewGrid.Children.Add(previewLayout);
            mainGrid.Children.Add(previewGrid);

            // Loading overlay
            LoaderGrid = new Grid
            {
                IsVisible = false,
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            Grid.SetRowSpan(LoaderGrid, 2);
            Grid.SetColumnSpan(LoaderGrid, 2);
            nameScope.RegisterName("LoaderGrid", LoaderGrid);

            var loaderBackground = new Frame
            {
                Opacity = 0.75,
                HasShadow = false,
                IsClippedToBounds = true
            };
            loaderBackground.SetDynamicResource(VisualElement.BackgroundColorProperty, "EmbroideryPanelColor");
            LoaderGrid.Children.Add(loaderBackground);

            LoadingIndicator = new ActivityIndicator
            {
                WidthRequest = OnMacCatalyst(55d, 40d),
                HeightRequest = OnMacCatalyst(55d, 40d),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsRunning = false,
                IsVisible = false
            };
            LoadingIndicator.SetDynamicResource(ActivityIndicator.ColorProperty, "AccentColor");
            nameScope.RegisterName("LoadingIndicator", LoadingIndicator);
            LoaderGrid.Children.Add(LoadingIndicator);
            mainGrid.Children.Add(LoaderGrid);

            Content = mainGrid;
        }

        private static T OnMacCatalyst<T>(T macCatalystValue, T defaultValue)
        {
            // The platform is read again on every call, so one build of the layout always uses the
            // same branch.
            return DeviceInfo.Current.Platform == DevicePlatform.MacCatalyst ? macCatalystValue : defaultValue;
        }

        private static RowDefinitionCollection StarRows(double top, double bottom)
        {
            return new RowDefinitionCollection(
                new RowDefinition(new GridLength(top, GridUnitType.Star)),
                new RowDefinition(new GridLength(bottom, GridUnitType.Star)));
        }

        private static object FindStaticResource(string key)
        {
            // Returns null when there is no running application or the key is missing, so the cast
            // converter or font family is then null.
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) ? value : null;
        }
    }
}
