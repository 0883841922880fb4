using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>
///    Provides a modern, lightweight tab interface for mobile UIs.
/// </summary>
public partial class TabView : ContentView
{
    CollectionView? tabCollectionView;

    /// <summary>
    ///    Initializes a new instance of the <see cref="TabView"/> class.
    /// </summary>
    public TabView()
    {
        this.InitializeComponent();
    }

    #region BindableProperties

    /// <summary>
    ///    Bindable Property for Tab Item sources.
    /// </summary>
    public static readonly BindableProperty TabItemsSourceProperty = BindableProperty.Create(
        nameof(TabItemsSource),
        typeof(IEnumerable),
        typeof(ItemsView),
        default(ImageSource),
        propertyChanged: null);

    /// <summary>
    ///    Bindable Property for Selected Tab item.
    /// </summary>
    public static readonly BindableProperty SelectedTabProperty = BindableProperty.Create(
        nameof(SelectedTab),
        typeof(TabModel),
        typeof(TabView),
        default(object?),
        BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) =>
        {
            // Only TabModel values are handled; the old tab is cleared before the new one is
            // flagged.
            if (oldValue is not null and TabModel oldTabModel)
            {
                oldTabModel.IsSelected = false;
            }

            if (newValue is not null and TabModel newTabModel)
            {
                newTabModel.IsSelected = true;
            }
        });

    /// <summary>
    ///    Bindable Property for Tab switching command.
    /// </summary>
    public static readonly BindableProperty TabSwitchedCommandProperty = BindableProperty.Create(
        nameof(TabSwitchedCommand),
        typeof(System.Windows.Input.ICommand),
        typeof(SelectableItemsView),
        default(ImageSource),
        propertyChanged: null);

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the source of the tabs.
    /// </summary>
    public IEnumerable<TabModel> TabItemsSource
    {
        get => (IEnumerable<TabModel>)GetValue(TabItemsSourceProperty);
        set => SetValue(TabItemsSourceProperty, value);
    }

    /// <summary>
    /// Gets or sets the selected Tab.
    /// </summary>
    public TabModel SelectedTab
    {
        get => (TabModel)GetValue(SelectedTabProperty);
        set => SetValue(SelectedTabProperty, value);
    }

    /// <summary>
    /// Gets or sets the TabSwitchedCommand.
    /// </summary>
    public System.Windows.Input.ICommand TabSwitchedCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(TabSwitchedCommandProperty);
        set => SetValue(TabSwitchedCommandProperty, value);
    }
    #endregion

    #region Events

    /// <summary>
    /// Event triggered when the selection changes.
    /// </summary>
    public event EventHandler<SelectionChangedEventArgs> TabSelectionChanged
    {
        // Subscribing forwards to the inner collection view, so it needs OnApplyTemplate to have
        // run first; before that the field is null and this throws.
        add => tabCollectionView.SelectionChanged += value;
        remove => tabCollectionView.SelectionChanged -= value;
    }
    #endregion

    /// <summary>
    ///    Looks up the tab collection in the applied template and hooks its selection changes.
    /// </summary>
    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // The name must match the x:Name in the control template, or the cast or the subscription
        // below will throw.
        tabCollectionView = (CollectionView)GetTemplateChild("tabCollection");
        tabCollectionView.SelectionChanged += TabCollectionView_SelectionChanged;
    }

    #region Event Handlers
    /// <summary>
    ///    Called when a tab is switched.
    /// </summary>
    /// <param name="sender">Sender of the method.</param>
    /// <param name="e">Event data.</param>
    [Obsolete]
    void TabCollectionView_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // The Contains check guards the index search below, where First throws if the selected tab
        // is not in the source.
        if (SelectedTab is not null && TabItemsSource is not null && TabItemsSource.Contains(SelectedTab))
        {
            // Pairs each tab with its position and takes the first match, so a tab listed twice
            // resolves to its earlier index.
            int index = TabItemsSource.Select((tab, tabIndex) => new { TabItem = tab, Index = tabIndex })
                    .First(tab => tab.TabItem == SelectedTab)
                    .Index;

            // Scrolling and flag changes touch the view, so they are queued on the main thread;
            // the handler does not wait for them.
            Device.InvokeOnMainThreadAsync(() =>
            {
                // The first tab is scrolled to the start, since it cannot be centred; every other
                // tab is centred in the strip.
                if (index == 0)
                {
                    // The first tab's flag is set or cleared here as well as in the SelectedTab
                    // callback.
                    TabItemsSource.ElementAt(0).IsSelected = true;
                    this.tabCollectionView?.ScrollTo(index, position: ScrollToPosition.Start, animate: true);
                }
                else
                {
                    TabItemsSource.ElementAt(0).IsSelected = false;
                    this.tabCollectionView?.ScrollTo(index, position: ScrollToPosition.Center, animate: true);
                }
            });
        }
    }

    /// <summary>
    /// Handler for the Loaded event of the homeview tab collection.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    void tabCollection_Loaded(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Handler for the Tapped event of a tab item.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    void TabItem_Tapped(object? sender, TappedEventArgs e)
    {
        if (e.Parameter is not null)
        {
            SelectedTab = (TabModel)e.Parameter;
            // Assumes Position equals the tab's index in TabItemsSource; ElementAt throws when it
            // is out of range.
            TabItemsSource.ElementAt(SelectedTab.Position).IsSelected = true;
        }
    }

    /// <summary>
    /// Handler for the Loaded event of the homeview tab border.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    [Obsolete]
    void tabBorder_Loaded(object sender, EventArgs e)
    {
        var border = (Border)sender;

        // The true and false triggers both set the background, so a deselected tab goes back to
        // the default colour. Each colour follows the light or dark theme.
        var selectorTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("IsSelected"),
            Value = true,
            Setters =
            {
                new Setter
                {
                    Property= BackgroundColorProperty,
                    Value = new CommunityToolkit.Maui.AppThemeColor
                    {
                        Light = Microsoft.Maui.Graphics.Color.FromHex("FFF"),
                        Dark = Microsoft.Maui.Graphics.Color.FromHex("1CFFFFFF")
                    }.GetBinding()
                }
            }
        };

        var defaultTrigger = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("IsSelected"),
            Value = false,
            Setters =
            {
                new Setter
                {
                    Property= BackgroundColorProperty,
                    Value = new CommunityToolkit.Maui.AppThemeColor
                    {
                        Light = Microsoft.Maui.Graphics.Color.FromHex("E1E3E9"),
                        Dark = Microsoft.Maui.Graphics.Color.FromHex("272727")
                    }.GetBinding()
                }
            }
        };

        border.Triggers.Add(selectorTrigger);
        border.Triggers.Add(defaultTrigger);
    }
    #endregion
}
