using System;
using System.Windows.Input;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Models;
using EmbroideryApp.Models.Vault;
using EmbroideryApp.Models.TreeView;

namespace EmbroideryApp.Views.Controls.TreeView
{
	/// <summary>
	/// Represents a node in a tree view with rich UI bindings and behaviors.
	/// Inherits from TreeNode to provide hierarchical functionality.
	/// </summary>
	public class AppTreeNode:TreeNode<AppTreeNode>
	{
		public AppTreeNode()
		{
			Initialize();
		}

		/// <summary>
		/// Unless this is called, the node's handler stays in the static event's list after the
		/// node is gone.
		/// </summary>
		public void CleanupObservers()
		{
			RemoveObserver();
		}

		/// <summary>
		/// Cleans up event observers to prevent memory leaks.
		/// </summary>
		void RemoveObserver()
		{
			if (_observerFn != null)
			{
				AppColors.AppColorsIsUpdated -= _observerFn;
				// Cleared so that repeated cleanup calls do nothing.
				_observerFn = null;
			}
		}

		/// <summary>
		/// Triggers UI updates for color-related properties when global colors change.
		/// </summary>
		public void BumpColorProperties()
		{
			OnPropertyChanged(nameof(IconBackgroundColor));
			OnPropertyChanged(nameof(IconColor));
		}

		/// <summary>
		/// Kept so the exact delegate that was subscribed can be removed later. A newly built
		/// lambda would not match it.
		/// </summary>
		AppColors.AppColorsIsUpdatedEvent _observerFn;

		// Helper method to call the BumpColorProperties on the AppTreeNode instance.
		static void BumpColorProperties(WeakReference<AppTreeNode> item)
		{
			// If the node has already been collected, the colour update is skipped.
			if (item.TryGetTarget(out var node))
			{
				node.BumpColorProperties();
			}
		}

		/// <summary>
		/// Gets the icon color based on the node's active state.
		/// </summary>
		public Color IconColor
		{
			get
			{
				if (!IsActive)
					return AppColors.PrimaryTextColor;
				else
					return AppColors.EmbroideryMenuButtonActiveIconColor;
			}
		}

		/// <summary>
		/// Gets the icon background color based on the node's active state.
		/// </summary>
		public Color IconBackgroundColor
		{
			get
			{
				if (!IsActive)
					return AppColors.EmbroideryPanelColor;
				else
					return AppColors.EmbroideryMenuButtonIconColor;
			}
		}

		string? _title = String.Empty;
		bool _isActive = false;
		string? _itemClassId;
		bool _isExpanded = false;
		bool _shouldDisplay;
		bool _hasChildren;
		double _indentWidth;
		string? _itemIcon;
		string? _itemTypeIcon;

		/// <summary>
		/// Gets or sets whether the node is currently active/selected.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return _isActive;
			}
			set
			{
				// Colour properties are raised only when SetProperty reports a change.
				if (SetProperty(ref _isActive, value))
				{
					BumpColorProperties();
				}
			}
		}

		/// <summary>
		/// Gets or sets the class ID of the item this node represents.
		/// </summary>
		public string? ItemClassId
		{
			get
			{
				return _itemClassId;
			}
			set
			{
				SetProperty(ref _itemClassId, value);
			}
		}

		/// <summary>
		/// Command for toggling the expanded state of the node.
		/// </summary>
		public ICommand ToggleIsExpandedCommand { get; protected set; }

		/// <summary>
		/// Gets or sets whether the node is expanded to show its children.
		/// Updates the icon when changed.
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				SetProperty(ref _isExpanded, value);
				if (!_isExpanded)
					ItemIcon = Models.FontIcons.Tree_closed;
				else
					ItemIcon = Models.FontIcons.Tree_open;
				// This is raised on every set, even when the icon string was already the same.
				OnPropertyChanged(nameof(ItemIcon));
			}
		}

		/// <summary>
		/// Gets or sets whether the node should be displayed in the UI.
		/// </summary>
		public bool ShouldDisplay
		{
			get
			{
				return _shouldDisplay;
			}
			set
			{
				SetProperty(ref _shouldDisplay, value);
			}
		}

		/// <summary>
		/// Gets or sets whether this node has child nodes.
		/// </summary>
		public bool HasChildren
		{
			get
			{
				return _hasChildren;
			}
			set
			{
				SetProperty(ref _hasChildren, value);
			}
		}

		/// <summary>
		/// Gets the indent width for displaying the node at its correct level in the hierarchy.
		/// </summary>
		public double IndentWidth
		{
			get
			{
				// A stored -1 gives zero indent once, but the getter then overwrites the field
				// with 0, so every later read works the indent out from Depth again.
				if (_indentWidth == -1)
				{
					_indentWidth = 0;
				}
				else
				{
					// Nodes with children sit one level left of their depth. Depth 3 with children
					// gives 2 * 44 = 88, and without children 3 * 44 = 132. Depth 0 always gives
					// 0.
					int nodeDepth = Depth;
					if (_hasChildren && nodeDepth > 0)
						nodeDepth--;
					_indentWidth = (nodeDepth * 44);
				}
				return _indentWidth;
			}
			set
			{
				SetProperty(ref _indentWidth, value);
			}
		}

		/// <summary>
		/// Gets or sets the display title of the node.
		/// </summary>
		public string? Title
		{
			get
			{
				return _title;
			}
			set
			{
				SetProperty(ref _title, value);
			}
		}

		/// <summary>
		/// Gets or sets the font icon for the node.
		/// </summary>
		public string? ItemIcon
		{
			get
			{
				return _itemIcon;
			}
			set
			{
				SetProperty(ref _itemIcon, value);
			}
		}

		/// <summary>
		/// Gets or sets the font icon for the node type.
		/// </summary>
		public string? ItemTypeIcon
		{
			get
			{
				return _itemTypeIcon;
			}
			set
			{
				SetProperty(ref _itemTypeIcon, value);
			}
		}

		/// <summary>
		/// Gets or sets the ID of the parent view/node.
		/// </summary>
		public string? ParentViewId { get; set; }

		/// <summary>
		/// Gets or sets the collection of tags associated with this node.
		/// </summary>
		public List<LabelTag>? Tags { get; set; }

		/// <summary>
		/// Gets or sets the collection of child albums with their tags.
		/// </summary>
		public List<AlbumWithTags>? ChildAlbums { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier of this node.
		/// </summary>
		public string? Id { get; set; }

		/// <summary>
		/// Gets or sets whether this node is a system-defined node.
		/// </summary>
		public bool IsSystemDefined { get; set; }

		/// <summary>
		/// Gets or sets the type of album this node represents.
		/// </summary>
		public AlbumTypes AlbumType { get; set; }

		/// <summary>
		/// Initializes a new instance of AppTreeNode from an AlbumWithTags object.
		/// </summary>
		/// <param name="album">The album data to create the node from</param>
		public AppTreeNode(AlbumWithTags album)
		{

			this.ParentViewId = album.parentViewId;
			this.Tags = album.tags;
			this.ChildAlbums = album.ChildAlbums;
			this.Title = album.name;
			this.Id = album.id;
			this.IsSystemDefined = album.isSystemDefined;
			// A node built from an album is always typed as Album, whatever the album holds.
			this.AlbumType = AlbumTypes.Album;
			Initialize();
		}

		/// <summary>
		/// Initializes the node with default properties and commands.
		/// </summary>
		void Initialize()
		{
			var weak = new WeakReference<AppTreeNode>(this);

			// The handler captures only the weak reference and calls the static overload, never
			// this, so the static colour event does not keep the node alive.
			_observerFn = (int n) =>
			{
				BumpColorProperties(weak);
			};
			AppColors.AppColorsIsUpdated += _observerFn;

			ToggleIsExpandedCommand = new Command(obj =>
			{
				IsExpanded = !IsExpanded;
			});
		}

		/// <summary>
		/// Gets a string representation of the node's state for debugging.
		/// </summary>
		/// <returns>A string containing the node's title, expansion state, and indent width</returns>
		public override string ToString()
		{
			return string.Format("TreeNode: Title={3}, IsExpanded={1}, IndentWidth={2} " + base.ToString(), ToggleIsExpandedCommand, IsExpanded, IndentWidth, Title);
		}
	}
}
