/*
 * Models one row of an app tree view as a bindable node. It holds album data copied from an
 * AlbumWithTags, plus display state for expansion, activity and indentation. Both constructors run
 * Initialize, which subscribes to the static AppColors update event through a weak reference and
 * creates the expand toggle command. A change to IsActive, or a color update, re-raises the two
 * icon color properties so bindings re-read AppColors. CleanupObservers detaches from the static
 * event; until it is called, the handler stays registered there.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.TreeView;
using Cyvarix.Crafting.Models.Vault;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.Controls.TreeView;

public class AppTreeNode : TreeNode<AppTreeNode>
{
    public AppTreeNode()
    {
        this.Initialize();
    }

    /// <summary>
    /// Detaches the color observer. Calling it more than once does nothing extra, because the
    /// handler field is set to null after removal.
    /// </summary>
    public void CleanupObservers()
    {
        RemoveObserver();
    }

    private void RemoveObserver()
    {
        if (_observerFn is not null)
        {
            AppColors.AppColorsIsUpdated -= _observerFn;

            _observerFn = null;
        }
    }

    AppColors.AppColorsIsUpdatedEvent _observerFn;

    public void BumpColorProperties()
    {
        OnPropertyChanged("IconBackgroundColor");
        OnPropertyChanged("IconColor");
    }

    /// <summary>
    /// Active nodes use the highlighted icon color and inactive ones use the primary text color.
    /// The value is read from AppColors on each get, which is why BumpColorProperties re-raises
    /// this property after a color update.
    /// </summary>
    public Color IconColor
    {
        get { return IsActive ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor; }
    }

    public Color IconBackgroundColor
    {
        get { return IsActive ? AppColors.EmbroideryMenuButtonIconColor : AppColors.EmbroideryPanelColor; }
    }

    private bool _isActive;
    public bool IsActive
    {
        get { return _isActive; }
        set
        {
            // SetProperty returns true only when the value actually changed, so the colors are
            // re-announced only on a real change.
            if (SetProperty(ref _isActive, value))
            {
                BumpColorProperties();
            }
        }
    }

    private string? _itemClassId;
    public string? ItemClassId
    {
        get { return _itemClassId; }
        set { SetProperty(ref _itemClassId, value); }
    }

    public ICommand ToggleIsExpandedCommand { get; protected set; }

    private bool _isExpanded;
    public bool IsExpanded
    {
        get { return _isExpanded; }
        set
        {
            SetProperty(ref _isExpanded, value);
            // ItemIcon and its change notification are refreshed on every set, even when
            // IsExpanded already had the assigned value.
            if (!_isExpanded)
            {
                ItemIcon = FontIcons.Tree_closed;
            }
            else
            {
                ItemIcon = FontIcons.Tree_open;
            }
            OnPropertyChanged("ItemIcon");
        }
    }

    private bool _shouldDisplay;
    public bool ShouldDisplay
    {
        get { return _shouldDisplay; }
        set { SetProperty(ref _shouldDisplay, value); }
    }

    private bool _hasChildren;
    public bool HasChildren
    {
        get { return _hasChildren; }
        set { SetProperty(ref _hasChildren, value); }
    }

    private double _indentWidth;
    public double IndentWidth
    {
        get
        {
            // A stored -1 reads as 0 once and is replaced by 0, so later reads go back to the
            // depth rule. Any other stored value is overwritten by the depth rule on read. A node
            // with children loses one level: depth 3 gives 2 × 44 = 88 with children and 3 × 44 =
            // 132 without.
            if (_indentWidth == -1)
            {
                _indentWidth = 0;
            }
            else
            {
                int depthTest = Depth;
                if (_hasChildren && depthTest > 0)
                    depthTest--;
                _indentWidth = depthTest * 44;
            }
            return _indentWidth;
        }
        set { SetProperty(ref _indentWidth, value); }
    }

    private string _title = string.Empty;
    public string Title
    {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    private string? _itemIcon;
    public string? ItemIcon
    {
        get { return _itemIcon; }
        set { SetProperty(ref _itemIcon, value); }
    }

    private string? _itemTypeIcon;
    public string? ItemTypeIcon
    {
        get { return _itemTypeIcon; }
        set { SetProperty(ref _itemTypeIcon, value); }
    }

    public string ParentViewId { get; set; }

    public List<string>? Tags { get; set; }

    public List<AlbumWithTags>? ChildAlbums { get; set; }
    public string? Id { get; set; }

    public bool IsSystemDefined { get; set; }

    public AlbumTypes AlbumType { get; set; }

    public AppTreeNode(AlbumWithTags album)
    {
        ParentViewId = album.parentViewId;
        Tags = album.tags;
        ChildAlbums = album.ChildAlbums;
        Title = album.name;
        Id = album.id;
        IsSystemDefined = album.isSystemDefined;
        // Every node built from an album is typed as Album, whatever the album's own data says.
        AlbumType = AlbumTypes.Album;

        this.Initialize();
    }

    void Initialize()
    {
        // The handler captures only the weak reference and calls the static overload, so the
        // static event does not keep this node reachable. Once the node is collected, the handler
        // does nothing.
        var weak = new WeakReference<AppTreeNode>(this);
        _observerFn = (n) => { BumpColorProperties(weak); };
        AppColors.AppColorsIsUpdated += _observerFn;

        ToggleIsExpandedCommand = new Command((obj) =>
        {
            IsExpanded = !IsExpanded;
        });
    }

    static void BumpColorProperties(WeakReference<AppTreeNode> item)
    {
        if (item.TryGetTarget(out var target))
        {
            target.BumpColorProperties();
        }
    }

    public override string ToString()
    {
        // Prints the title, expansion state and indent width, then the base class text; reading
        // IndentWidth here recomputes and stores it.
        return string.Format("TreeNode: Title={3}, IsExpanded={1}, IndentWidth={2} " + base.ToString(), ToggleIsExpandedCommand, IsExpanded, IndentWidth, Title);
    }
}
