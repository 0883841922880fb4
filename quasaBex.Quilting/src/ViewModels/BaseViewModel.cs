using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.Quilting.ViewModels;

/// <summary>
/// The base of the quilting view models.
/// </summary>
public abstract partial class BaseViewModel : ObservableObject
{
	[ObservableProperty]
	private bool _isNavigated;

	[ObservableProperty]
	private bool _isBusy;

	[ObservableProperty]
	private string _title;

	[ObservableProperty]
	private Color _themeColor;

	[ObservableProperty]
	private bool _isInHelpMode;
}
