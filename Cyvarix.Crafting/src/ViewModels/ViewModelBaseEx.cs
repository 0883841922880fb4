/*
 * Gives view models built on BindableBaseEx the same analytics contract as ViewModelBase: a screen
 * name defaulting to the type name, screen-view tracking in Initialize, and a public
 * RaisePropertyChanged. The navigation service goes to BindableBaseEx.
 */
using System.Runtime.CompilerServices;
using quasaBex.App.Shared.Services;


namespace Cyvarix.Crafting.ViewModels;

public abstract class ViewModelBaseEx : BindableBaseEx
{
    protected ViewModelBaseEx(IAnalytics analytics, INavigationService navigationService) : base(navigationService)
    {
        Analytics = analytics;
    }

    protected IAnalytics Analytics { get; }

    protected virtual string ScreenName => GetType().Name;

    public virtual void Initialize()
    {
        Analytics.TrackScreenView(GetType(), ScreenName);
    }

    /// <summary>
    /// When called from a property setter without an argument, CallerMemberName fills in that
    /// property's name.
    /// </summary>
    public void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(propertyName);
    }
}
