/*
 * Common base for view models: stores analytics and navigation, exposes a route-string navigation
 * command, and reports a screen view named after the runtime type when Initialize is called.
 */
using System.Runtime.CompilerServices;

namespace quasaBex.SewingAssistant.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
    protected ViewModelBase(IAnalytics analytics, INavigationService nav)
    {
        Analytics = analytics;
        Navigation = nav;
        NavigateTo = new AsyncRelayCommand<string?>(async x => await Navigation.NavigateAsync(x));
    }

    /// <summary>
    /// Leaves Navigation and NavigateTo null, so subclasses built through this constructor cannot
    /// use them.
    /// </summary>
    protected ViewModelBase(IAnalytics analytics)
    {
        Analytics = analytics;
    }

    protected IAnalytics Analytics { get; }

    protected INavigationService Navigation { get; }

    /// <summary>
    /// Gets the available page navigation commands
    /// </summary>
    public IAsyncRelayCommand<string?> NavigateTo { get; }

    protected virtual string ScreenName
    {
        get { return GetType().Name; }
    }

    public virtual void Initialize()
    {
        Analytics.TrackScreenView(GetType(), ScreenName);
    }

    /// <summary>
    /// CallerMemberName fills in the calling member, so a property setter can call this with no
    /// argument.
    /// </summary>
    public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(propertyName);
    }
}
