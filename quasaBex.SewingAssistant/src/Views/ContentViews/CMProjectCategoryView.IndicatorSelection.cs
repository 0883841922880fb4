using System.Collections.ObjectModel;
using System.Collections.Specialized;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>Indicator, der anzeigt welche Produktkategorien angezeigt werden.</summary>
public partial class CMProjectCategoryView
{
	#region CONSTRUCTOR

	/// <summary>Creates a new CMProjectCategoryView.</summary>
	public CMProjectCategoryView()
	{
		this.InitializeComponent();
		this.BindingContext = new ProjectBinding();
		this.IndicatorCollection.CollectionChanged += this.OnIndicatorItems_CollectionChanged;

		// Only a non-empty collection gets a starting selection, its first item; when empty,
		// CurrentSelection stays untouched.
		if (this.IndicatorCollection.Count > 0)
		{
			this.CurrentSelectionBinding.CurrentSelection = this.IndicatorCollection[0];
		}
	}
	#endregion //CONSTRUCTOR

	/// <summary>The indicator items, one per shown product category.</summary>
	private ObservableCollection<object> IndicatorCollection { get; } = new();

	/// <summary>The binding that holds the selected indicator item.</summary>
	private ProjectBinding CurrentSelectionBinding => this.BindingContext as ProjectBinding;

	/// <summary>Keeps the selection on an item of the collection: the first one when the selected item went away.</summary>
	private void OnIndicatorItems_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
	{
		if (this.CurrentSelectionBinding != null && !this.IndicatorCollection.Contains(this.CurrentSelectionBinding.CurrentSelection))
		{
			this.CurrentSelectionBinding.CurrentSelection = this.IndicatorCollection.FirstOrDefault();
		}
	}
}

/// <summary>Binding context of the indicator: the selected item.</summary>
public partial class ProjectBinding : ObservableObject
{
	[ObservableProperty] private object currentSelection;
}
