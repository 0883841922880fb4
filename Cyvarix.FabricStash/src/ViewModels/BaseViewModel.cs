using CommunityToolkit.Mvvm.ComponentModel;

namespace Cyvarix.FabricStash.ViewModels;
/// <summary>
/// This view model represents the base of all view models.
/// </summary>
public abstract partial class BaseViewModel : ObservableObject
{
	#region Observable properties -------------------------------------------------------------------------------------------

	/// <summary>
	/// Gets or sets whether the page must navigate to another page.
	/// </summary>
	[ObservableProperty]
	private bool _isNavigated;

	/// <summary>
	/// Gets or sets whether the application is busy fetching data.
	/// </summary>
	[ObservableProperty]
	private bool _isBusy;

	#endregion

	#region Class constructors ----------------------------------------------------------------------------------------------

	/// <summary>
	/// Instantiate this view model object.
	/// </summary>
	protected BaseViewModel() { }

	#endregion

	#region Class methods ---------------------------------------------------------------------------------------------------

	/// <summary>
	/// Initialize the view model.
	/// </summary>
	public virtual void Initialize() { }

	#endregion
}
