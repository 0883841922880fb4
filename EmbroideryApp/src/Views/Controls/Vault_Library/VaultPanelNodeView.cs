/*
 * Renders a list of AlbumWithTags as a collapsible tree of rows that is built in code and rebuilt
 * from scratch whenever DataSource is reassigned, the app theme changes, or a row is tapped. Each
 * row is a rounded Border holding an expander chevron, an album-type icon and a title. Every row
 * shares the same tap recognizers, and the handlers find the tapped item through the sender's
 * BindingContext. Tapping a card marks matching items selected across the whole tree, clears all
 * others, and then passes the item to the page view model. Tapping a chevron toggles that item's
 * IsExpanded flag, and children are built only under expanded items.
 */
using EmbroideryApp.Models;
using EmbroideryApp.Models.Vault;
using EmbroideryApp.ViewModels.Vault_Library;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using System.Collections.Generic;
using System.Linq;
using Application = Microsoft.Maui.Controls.Application;
using CornerRadius = Microsoft.Maui.CornerRadius;
using FontAttributes = Microsoft.Maui.Controls.FontAttributes;
using Thickness = Microsoft.Maui.Thickness;

namespace EmbroideryApp.Views.Controls.Vault_Library;

public class VaultPanelNodeView : ContentView
{
    /// <summary>
    /// Captured once from the first binding context of this type and never replaced; it supplies
    /// album-type icons and receives selections, and it is null until then.
    /// </summary>
    CraftingMachineVaultPageViewModel viewModel;
    private TapGestureRecognizer parentNodeTapGestureRecognizer;
    private TapGestureRecognizer childNodeTapGestureRecognizer;
    private TapGestureRecognizer expandTapGestureRecognizer;

    /// <summary>
    /// Assigning a new list runs OnDataSourceChanged, which rebuilds every row. Changing the
    /// contents of the same list does not, which is why UpdateDataSource rebuilds explicitly.
    /// </summary>
    public static readonly BindableProperty DataSourceProperty = BindableProperty.Create("DataSource", typeof(List<AlbumWithTags>), typeof(VaultPanelNodeView), defaultValue: default(List<AlbumWithTags>), BindingMode.TwoWay, null, OnDataSourceChanged);
    private readonly int expanderIntendUnits;
    private readonly int expanderFontSize;
    private VerticalStackLayout ParentLayout;
    private Style fontIconsStyle;
    private Style expanderIconStyle;

    /// <summary>
    /// Shared by the root stack and every row card so rows line up at a per-platform width: 250 on
    /// WinUI, 330 on iOS and 400 elsewhere.
    /// </summary>
    private static readonly int minimumWidthValue = DeviceInfo.Platform == DevicePlatform.WinUI ? 250 : DeviceInfo.Platform == DevicePlatform.iOS ? 330 : 400;

    public VaultPanelNodeView()
    {
        parentNodeTapGestureRecognizer = new TapGestureRecognizer();
        childNodeTapGestureRecognizer = new TapGestureRecognizer();
        expandTapGestureRecognizer = new TapGestureRecognizer();
        expanderIntendUnits = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 40 : 40;
        expanderFontSize = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 38 : 48;
        ParentLayout = new VerticalStackLayout { Margin = new Thickness(0), Padding = new Thickness(0), MinimumWidthRequest = minimumWidthValue };
        fontIconsStyle = new Style(typeof(Label));
        expanderIconStyle = new Style(typeof(Label));
        this.parentNodeTapGestureRecognizer.Tapped += NodeTapped;
        this.expandTapGestureRecognizer.Tapped += ExpanderTapped;
        fontIconsStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "{StaticResource FontIcons}" });

        Content = ParentLayout;

        // Colors are read once when rows are built rather than bound, so a theme switch has to
        // rebuild the tree to pick up the new palette.
        Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
    }
    private void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        this.BuildLayoutView();
    }

    private void BuildLayoutView()
    {
        // Rows are never reused: each rebuild clears and recreates the whole tree from the items'
        // current IsSelected and IsExpanded flags.
        this.ParentLayout.Clear();

        if (DataSource == null || DataSource.Count == 0)
        {
            return;
        }

        foreach (AlbumWithTags itemModel in this.DataSource)
        {
            this.ParentLayout.Add(this.CreateItemView(itemModel));
        }
    }

    private VerticalStackLayout CreateItemView(AlbumWithTags item, int indentOverride = 0)
    {
        var itemLayout = new VerticalStackLayout();
        // Leaf rows add expanderIntendUnits in place of the hidden chevron's width, so their icons
        // align with siblings that show a chevron. Trace on WinUI: a child call passes 40 + 5 =
        // 45, so a leaf child gets 45 + 40 = 85 and a child with children gets 45. These margins
        // add up per level because each child stack sits inside its parent's layout. Default title
        // items get no margin.
        itemLayout.Margin = item.IsDefaultTitleItem ? new Thickness(0) : HasChildren(item) ? new Thickness(indentOverride, 0, 0, 0) : new Thickness(expanderIntendUnits + indentOverride, 0, 0, 0);
        itemLayout.Add(this.GetNodeLayout(item));

        // Collapsed subtrees produce no views at all until they are expanded.
        if (item.ChildAlbums != null && item.ChildAlbums.Any() && item.IsExpanded)
        {
            VerticalStackLayout childrenLayout = new VerticalStackLayout();
            foreach (AlbumWithTags child in item.ChildAlbums)
            {
                childrenLayout.Add(this.CreateItemView(child, expanderIntendUnits + (DeviceInfo.Platform == DevicePlatform.WinUI ?5:10)));
            }
            itemLayout.Add(childrenLayout);
        }

        return itemLayout;
    }

    public List<AlbumWithTags> DataSource
    {
        get { return (List<AlbumWithTags>)GetValue(DataSourceProperty); }
        set { SetValue(DataSourceProperty, value); }
    }

    private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is VaultPanelNodeView treeAppView)
        {
            treeAppView.BuildLayoutView();
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        viewModel ??= this.BindingContext as CraftingMachineVaultPageViewModel;
    }

    private HorizontalStackLayout GetNodeLayout(AlbumWithTags item)
    {
        var uiLayout = new HorizontalStackLayout();
        uiLayout.BindingContext = item;
        uiLayout.BackgroundColor = Microsoft.Maui.Graphics.Colors.Transparent;

        var vstack2 = new HorizontalStackLayout()
        {
            VerticalOptions = LayoutOptions.Center,
            Spacing = 3,
        };

        // The chevron is rotated 90 degrees when the item is expanded and hidden for leaf items,
        // so the expander recognizer only fires on items that have children.
        Label expanderView = new Label()
        {
            BindingContext = item,
            IsVisible = HasChildren(item),
            FontFamily = "FontIcons",
            Text = FontIcons.Chevron_right,
            Rotation = item.IsExpanded ? 90 : 0,
            TextColor = GetLabelTextColor(item.IsSelected),
            WidthRequest = expanderIntendUnits,
            FontSize = expanderFontSize,
            VerticalOptions = LayoutOptions.Center,
            AutomationId = "automation_id_expander_" + item.name,
        };

        // One recognizer instance serves every chevron; ExpanderTapped finds the item from the
        // Label's BindingContext.
        expanderView.GestureRecognizers.Add(this.expandTapGestureRecognizer);

        var fontLabel = this.GetFontLabel(item);
        var title = new Label()
        {
            Text = item.name,
            TextColor = GetLabelTextColor(item.IsSelected),
            FontSize = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 15 : 18,
            FontAttributes = FontAttributes.None,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            AutomationId = "automation_id_node_" + item.name,
        };

        CursorBehavior.SetCursor(expanderView, CursorIcon.Hand);
        CursorBehavior.SetCursor(fontLabel, CursorIcon.Hand);
        CursorBehavior.SetCursor(title, CursorIcon.Hand);

        vstack2.Add(expanderView);
        vstack2.Add(fontLabel);
        vstack2.Add(title);

        // The Border carries the item as its BindingContext because NodeTapped casts the sender to
        // Border to find which item was tapped.
        var uiLayoutCard = new Border();
        uiLayoutCard.BindingContext = item;

        uiLayoutCard.Stroke = Colors.Transparent;
        uiLayoutCard.Background = GetNodeBackGround(item);
        uiLayoutCard.StrokeThickness = 2;
        uiLayoutCard.MinimumWidthRequest = minimumWidthValue;
        uiLayoutCard.HorizontalOptions = LayoutOptions.Fill;
        uiLayoutCard.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
        {
            CornerRadius = new CornerRadius(10, 10, 10, 10)
        };

        uiLayoutCard.Padding = new Thickness(0, 0, 8, 0);
        uiLayoutCard.Content = vstack2;

        uiLayoutCard.GestureRecognizers.Add(this.parentNodeTapGestureRecognizer);

        uiLayout.Add(uiLayoutCard);

        return uiLayout;
    }

    private void NodeTapped(object sender, TappedEventArgs e)
    {
        // The cast depends on parentNodeTapGestureRecognizer being attached only to row Borders.
        AlbumWithTags tappedItem = (sender as Border).BindingContext as AlbumWithTags;
        // Flags are updated and the tree is rebuilt before the view model is called, so the
        // highlight still moves even when viewModel is null.
        this.UpdateDataSource(tappedItem);

        this.viewModel?.LeftVaultItemSelectedAction(tappedItem);
    }

    private void ExpanderTapped(object sender, TappedEventArgs e)
    {
        AlbumWithTags item = (sender as Label).BindingContext as AlbumWithTags;
        UpdateDataSource(item, isExpandAction: true);
    }

    private void UpdateDataSource(AlbumWithTags itemToUpdate, bool isExpandAction = false)
    {
        // Select is used for its side effect of mutating each root's subtree. ToList forces that
        // to run and copies the references before Clear. Otherwise the lazy query would enumerate
        // an already emptied list.
        var newItems = this.DataSource.Select(x =>
        {
            if (isExpandAction)
            {
                this.UpdateExpanderActionHeirarchy(x, itemToUpdate);
            }
            else
            {
                this.UpdateSelectionHeirarchy(x, itemToUpdate);
            }
            return x;
        }).ToList();

        // Clear and AddRange keep the same list instance, so no property change fires and
        // BuildLayoutView must be called directly.
        this.DataSource.Clear();
        this.DataSource.AddRange(newItems);
        this.BuildLayoutView();
    }

    /// <summary>
    /// Walks every node under every root. Each node whose id matches the tapped one becomes
    /// selected and all others are cleared, so selection is exclusive unless ids repeat.
    /// </summary>
    private AlbumWithTags UpdateSelectionHeirarchy(AlbumWithTags currentItem, AlbumWithTags itemToUpdate)
    {
        if (currentItem.id == itemToUpdate.id)
        {
            currentItem.IsSelected = true;
        }
        else
        {
            currentItem.IsSelected = false;
        }

        if (this.HasChildren(currentItem))
        {
            foreach (AlbumWithTags child in currentItem.ChildAlbums)
            {
                this.UpdateSelectionHeirarchy(child, itemToUpdate);
            }
        }

        return currentItem;
    }

    private AlbumWithTags UpdateExpanderActionHeirarchy(AlbumWithTags currentItem, AlbumWithTags itemToUpdate)
    {
        if (currentItem.id == itemToUpdate.id)
        {
            // Sets the flag to the negation of the tapped item's flag. Descent stops at the match,
            // so the children keep their own expanded states for when it reopens.
            currentItem.IsExpanded = !itemToUpdate.IsExpanded;
        }
        else if (this.HasChildren(currentItem))
        {
            foreach (AlbumWithTags child in currentItem.ChildAlbums)
            {
                this.UpdateExpanderActionHeirarchy(child, itemToUpdate);
            }
        }

        return currentItem;
    }

    private Color GetLabelTextColor(bool selectedFlag)
    {
        return !selectedFlag ? AppColors.PrimaryTextColor: AppColors.EmbroideryMenuButtonActiveIconColor;
    }

    private bool HasChildren(AlbumWithTags item)
    {
        bool hasChildren = false;
        if (item.ChildAlbums != null && item.ChildAlbums.Any())
        {
            hasChildren = true;
        }

        return hasChildren;
    }

    private Color GetNodeBackGround(AlbumWithTags item)
    {
        // The AppColors value is only a fallback. A same-named entry in the application resources
        // takes precedence, and the cast throws if that entry is not a Color.
        Color bgColor = item.IsSelected ? AppColors.EmbroideryMenuButtonIconColor: AppColors.EmbroideryPanelColor;
        if (item.IsSelected)
        {
            if (Application.Current.Resources.TryGetValue("EmbroideryMenuButtonIconColor", out object resource))
            {
                bgColor = (Color)resource;
            }
        }
        else if (Application.Current.Resources.TryGetValue("EmbroideryPanelColor", out object resource2))
        {
            bgColor = (Color)resource2;
        }

        return bgColor;
    }

    private string GetLabelFontIcon(AlbumWithTags item)
    {
        if (item.IsDefaultTitleItem)
        {
            return FontIcons.Load_vault;
        }

        // Returns null while no view model has been captured, which leaves the icon label empty.
        return this.viewModel?.GetAlbumTypeIcon(item.AlbumType);
    }

    private Label GetFontLabel(AlbumWithTags album)
    {
        var label = new Label
        {
            Style = fontIconsStyle,
            FontFamily = "FontIcons",
            Text = this.GetLabelFontIcon(album),
            TextColor = GetLabelTextColor(album.IsSelected),
            FontSize = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 40 : 54,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Padding = new Thickness(0),
        };

        return label;
    }
}
