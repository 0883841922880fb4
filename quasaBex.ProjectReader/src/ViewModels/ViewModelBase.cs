/*
 * Base for view models that records a screen view on Initialize, exposes a navigation command
 * bound to the navigation service, and lets callers raise property-change notifications.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;

namespace quasaBex.ProjectReader.ViewModels;
public abstract class ViewModelBase : ObservableObject
{
	protected ViewModelBase(IAnalytics analytics, INavigationService nav)
	{
		Analytics = analytics;
		Navigation = nav;

		NavigateTo = new AsyncRelayCommand<string>(
			async x => await Navigation.NavigateAsync(x));
	}

	/// <summary>
	/// With this constructor, Navigation and NavigateTo stay null.
	/// </summary>
	protected ViewModelBase(IAnalytics analytics)
	{
		Analytics = analytics;
	}

	protected IAnalytics Analytics { get; }
	protected INavigationService Navigation { get; }

	/// <summary>
	/// Defaults to the runtime class name; override it to report a different screen name.
	/// </summary>
	protected virtual string ScreenName => GetType().Name;

	/// <summary>
	/// Invoked when the view is appearing.
	/// </summary>
	public virtual void Initialize() =>
		Analytics.TrackScreenView(GetType(), ScreenName);

	public IAsyncRelayCommand<string> NavigateTo { get; }

	public void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
		OnPropertyChanged(propertyName);
}
