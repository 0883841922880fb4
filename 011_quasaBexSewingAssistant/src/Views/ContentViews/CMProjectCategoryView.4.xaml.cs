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


    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
		Bottomsheet.Show();
    }
}
