/*
 * Draws a list of albums as a nested, collapsible tree of rows built entirely in code. Setting
 * DataSource or changing the app theme calls BuildLayoutView, which discards every row and
 * rebuilds the tree recursively through CreateItemView and GetNodeLayout, descending only into
 * expanded albums. Tapping a row marks that album selected across the whole hierarchy and passes
 * it to the view model, while tapping the chevron flips that album's expansion. Both taps change
 * the album objects in place and then rebuild everything; the album for a tap is recovered from
 * the tapped element's BindingContext.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;

using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Vault;
using Cyvarix.Crafting.ViewModels.Vault_Library;

namespace Cyvarix.Crafting.Views.Controls.Vault_Library;

public class VaultPanelNodeView : ContentView
{
    public static readonly BindableProperty DataSourceProperty =
        BindableProperty.Create(nameof(DataSource),
            typeof(List<AlbumWithTags>),
            typeof(VaultPanelNodeView),
            null,
            BindingMode.OneWay,
            propertyChanged: OnDataSourceChanged);


    #region fields

    /// <summary>
    /// Taken from the first binding context of this view model type and kept afterwards. It stays
    /// null until then, so icon lookups and selection notices are skipped.
    /// </summary>
    private CraftingMachineVaultPageViewModel viewModel;

    /// <summary>
    /// One recognizer per gesture kind is shared by every row, and the handlers tell rows apart by
    /// the sender's BindingContext.
    /// </summary>
    private readonly TapGestureRecognizer parentNodeTapGestureRecognizer = new();
    private readonly TapGestureRecognizer childNodeTapGestureRecognizer = new();
    private readonly TapGestureRecognizer expandTapGestureRecognizer = new();

    /// <summary>
    /// Minimum row width: 250 on Windows, 330 on iOS and 400 elsewhere.
    /// </summary>
    private static readonly int minimumWidthValue = DeviceInfo.Platform == DevicePlatform.WinUI
            ? 250
            : DeviceInfo.Platform == DevicePlatform.iOS
                ? 330
                : 400;

    /// <summary>
    /// Width of the chevron column, 40 on every platform. Leaf rows reuse it as a left margin so
    /// their icons line up with rows that show a chevron.
    /// </summary>
    private readonly int expanderIntendUnits = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 40 : 40;
    private readonly int expanderFontSize = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 38 : 48;

    private VerticalStackLayout ParentLayout = new VerticalStackLayout
    {
        Margin = new Thickness(0),
        Padding = new Thickness(0),
        MinimumWidthRequest = minimumWidthValue
    };

    private Style fontIconsStyle = new Style(typeof(Label));
    private Style expanderIconStyle = new Style(typeof(Label));

    #endregion


    #region constructor

    public VaultPanelNodeView()
    {
        parentNodeTapGestureRecognizer.Tapped += NodeTapped;
        expandTapGestureRecognizer.Tapped += ExpanderTapped;

        fontIconsStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "{StaticResource FontIcons}" });

        Content = ParentLayout;

        // Rebuilding on a theme change makes the rows re-read their colors, which are only
        // evaluated when a row is created.
        Application.Current.RequestedThemeChanged += OnRequestedThemeChanged;
    }


    #endregion


    #region event handlers

    private void OnRequestedThemeChanged(object sender, AppThemeChangedEventArgs e)
    {
        BuildLayoutView();
    }

    #endregion


    #region private methods

    private void BuildLayoutView()
    {
        // Clearing first means an empty or null DataSource leaves the panel blank instead of
        // showing stale rows.
        ParentLayout.Clear();
        if (DataSource is null || DataSource.Count == 0)
        {
            return;
        }

        foreach (var item in DataSource)
        {
            ParentLayout.Add(CreateItemView(item));
        }
    }

    private VerticalStackLayout CreateItemView(AlbumWithTags item, int indentOverride = 0)
    {

        VerticalStackLayout stackLayout = new VerticalStackLayout();

        // Title items get no margin, parents get only the inherited indent, and leaves add the
        // 40-unit chevron width. For example, a leaf child of a top-level parent on Windows gets
        // 40 + 45 = 85.
        stackLayout.Margin = item.IsDefaultTitleItem ? new Thickness(0) : HasChildren(item) ? new Thickness(indentOverride, 0, 0, 0) : new Thickness(expanderIntendUnits + indentOverride, 0, 0, 0);
        stackLayout.Add(GetNodeLayout(item));

        // Collapsed albums build no child views at all; their children appear only after a later
        // rebuild with IsExpanded set.
        if (item.ChildAlbums is not null && item.ChildAlbums.Any() && item.IsExpanded)
        {
            VerticalStackLayout childStackLayout = new VerticalStackLayout();

            foreach (var child in item.ChildAlbums)
            {
                // Each nesting level adds 45 units on Windows and 50 elsewhere, on top of the
                // margins of the enclosing stacks.
                childStackLayout.Add(CreateItemView(child, expanderIntendUnits + (DeviceInfo.Platform == DevicePlatform.WinUI ? 5 : 10)));
            }

            stackLayout.Add(childStackLayout);
        }

        return stackLayout;
    }

    #endregion

    public List<AlbumWithTags> DataSource
    {
        get => (List<AlbumWithTags>)GetValue(DataSourceProperty);
        set => SetValue(DataSourceProperty, value);
    }

    /// <summary>
    /// Runs only when a different list is assigned. In-place edits of the same list do not reach
    /// here, which is why UpdateDataSource rebuilds on its own.
    /// </summary>
    private static void OnDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is VaultPanelNodeView panel)
        {
            // Update the UI to reflect the new value of the property
            panel.BuildLayoutView();
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (viewModel is null) viewModel = BindingContext as CraftingMachineVaultPageViewModel;
    }

    #region GetNodeLayout method

    private HorizontalStackLayout GetNodeLayout(AlbumWithTags item)
    {
        // The row, the chevron and the border all carry the album as BindingContext so the tap
        // handlers can recover it.
        HorizontalStackLayout stackLayout = new HorizontalStackLayout()
        {
            BindingContext = item,
            BackgroundColor = Colors.Transparent,
        };

        HorizontalStackLayout innerStackLayout = new HorizontalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Spacing = 3
        };

        // The chevron is hidden for leaves and turned 90 degrees when expanded, so one glyph shows
        // both states.
        Label expander = new Label()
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
            AutomationId = "automation_id_expander_" + item.name
        };
        expander.GestureRecognizers.Add(expandTapGestureRecognizer);


        Label fontLabel = GetFontLabel(item);
        Label nodeLabel = new Label()
        {
            Text = item.name,
            TextColor = GetLabelTextColor(item.IsSelected),
            FontSize = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 15 : 18,
            FontAttributes = FontAttributes.None,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            AutomationId = "automation_id_node_" + item.name
        };

        CursorBehavior.SetCursor(expander, CursorIcon.Hand);
        CursorBehavior.SetCursor(fontLabel, CursorIcon.Hand);
        CursorBehavior.SetCursor(nodeLabel, CursorIcon.Hand);

        innerStackLayout.Add(expander);
        innerStackLayout.Add(fontLabel);
        innerStackLayout.Add(nodeLabel);

        // The border is the tap target for selection, so the whole row surface, not only the text,
        // selects the album.
        Border border = new Border
        {
            BindingContext = item,
            Stroke = Colors.Transparent,
            Background = GetNodeBackGround(item),
            StrokeThickness = 2,
            MinimumWidthRequest = minimumWidthValue,
            HorizontalOptions = LayoutOptions.Fill,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(10, 10, 10, 10)
            },
            Padding = new Thickness(0, 0, 8, 0), // only right padding is needed
            Content = innerStackLayout
        };

        border.GestureRecognizers.Add(parentNodeTapGestureRecognizer);

        stackLayout.Add(border);

        return stackLayout;
    }

    #endregion

    #region node actions method

    private void NodeTapped(object sender, TappedEventArgs e)
    {
        var node = (sender as Border).BindingContext as AlbumWithTags;

        // The visuals are rebuilt before the view model is told of the selection.
        UpdateDataSource(node);

        viewModel?.LeftVaultItemSelectedAction(node);
    }

    private void ExpanderTapped(object sender, TappedEventArgs e)
    {
        var node = (sender as Label).BindingContext as AlbumWithTags;

        UpdateDataSource(node, true);
    }

    #endregion

    #region Recurssion methods

    // method to update the datasource
    private void UpdateDataSource(AlbumWithTags itemToUpdate, bool isExpandAction = false)
    {
        // Select is lazy. ToList runs the hierarchy updates and copies the same album references
        // before the list is cleared; without it, the query would read an already emptied list.
        var updateData = DataSource.Select(x =>
        {
            if (isExpandAction)
            {
                UpdateExpanderActionHeirarchy(x, itemToUpdate);
            }
            else
            {
                UpdateSelectionHeirarchy(x, itemToUpdate);
            }

            return x;
        }).ToList();

        // The list is refilled with the same objects, so the bindable property sees no new value
        // and the rebuild has to be called explicitly.
        DataSource.Clear();
        DataSource.AddRange(updateData);
        BuildLayoutView();
    }

    // selection update recursion method
    private AlbumWithTags UpdateSelectionHeirarchy(AlbumWithTags currentItem, AlbumWithTags itemToUpdate)
    {
        // Every node is visited and only an id match stays selected, which leaves a single
        // selection unless ids repeat.
        if (currentItem.id == itemToUpdate.id)
        {
            currentItem.IsSelected = true;
        }
        else
        {
            currentItem.IsSelected = false;
        }


        if (HasChildren(currentItem))
        {
            foreach (var child in currentItem.ChildAlbums)
            {
                UpdateSelectionHeirarchy(child, itemToUpdate);
            }
        }


        return currentItem;
    }

    // expand toggle recusive method
    private AlbumWithTags UpdateExpanderActionHeirarchy(AlbumWithTags currentItem, AlbumWithTags itemToUpdate)
    {
        // The new state is the inverse of the tapped album's state. Descent stops at the match, so
        // the match's descendants are not searched.
        if (currentItem.id == itemToUpdate.id)
        {
            currentItem.IsExpanded = !itemToUpdate.IsExpanded;
        }
        else if (HasChildren(currentItem))
        {
            foreach (var child in currentItem.ChildAlbums)
            {
                UpdateExpanderActionHeirarchy(child, itemToUpdate);
            }
        }

        return currentItem;

    }

    #endregion

    #region UI Update methods

    private Color GetLabelTextColor(bool selectedFlag)
    {
        return selectedFlag ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;
    }

    private bool HasChildren(AlbumWithTags item)
    {
        var hasValue = false;

        if (item.ChildAlbums is not null && item.ChildAlbums.Any())
        {
            hasValue = true;
        }

        return hasValue;
    }

    private Color GetNodeBackGround(AlbumWithTags item)
    {
        // AppColors values are the fallback, and an application resource with the same key
        // overrides them. The lookup happens on each build, so theme resources take effect.
        Color backgroundColor = item.IsSelected ? AppColors.EmbroideryMenuButtonIconColor : AppColors.EmbroideryPanelColor;
        if (item.IsSelected)
        {
            if (Application.Current.Resources.TryGetValue("EmbroideryMenuButtonIconColor", out var resource))
            {
                backgroundColor = (Color)resource;
            }
        }
        else
        {
            if (Application.Current.Resources.TryGetValue("EmbroideryPanelColor", out var resource))
            {
                backgroundColor = (Color)resource;
            }
        }

        return backgroundColor;
    }

    private string GetLabelFontIcon(AlbumWithTags item)
    {
        // Title items always show the vault icon. Other albums get the icon the view model chooses
        // for their type, or null before a view model is set.
        if (item.IsDefaultTitleItem) return FontIcons.Load_vault;

        return viewModel?.GetAlbumTypeIcon(item.AlbumType);
    }

    private Label GetFontLabel(AlbumWithTags album)
    {
        // The icon size is 40 on Windows and iOS and 54 elsewhere.
        var fontLabel = new Label
        {
            Style = fontIconsStyle,
            FontFamily = "FontIcons",
            Text = GetLabelFontIcon(album),
            TextColor = GetLabelTextColor(album.IsSelected),
            FontSize = DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.iOS ? 40 : 54,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Padding = new Thickness(0),
        };

        return fontLabel;
    }

    #endregion

}
