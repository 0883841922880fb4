/*
 * Base for page view models. It holds analytics and, optionally, a navigation service. It also
 * provides a NavigateTo command, screen-view tracking in Initialize, and a public
 * RaisePropertyChanged. The analytics-only constructor leaves Navigation and NavigateTo null.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Maui.ApplicationModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;


namespace Cyvarix.Crafting.ViewModels;

public abstract class ViewModelBase : ObservableObject
{
    protected ViewModelBase(IAnalytics analytics, INavigationService nav)
    {
        Analytics = analytics;
        Navigation = nav;
        // A web address is opened in the browser; anything else is a page route.
        NavigateTo = new AsyncRelayCommand<string>(async x => await (x.StartsWith("https://") || x.StartsWith("http://") ? Browser.OpenAsync(x) : Navigation.NavigateAsync(x)));
    }

    protected ViewModelBase(IAnalytics analytics)
    {
        Analytics = analytics;
    }

    protected IAnalytics Analytics { get; }

    protected INavigationService Navigation { get; }

    /// <summary>
    /// By default this is the runtime type name, for example "UserSettingsPageViewModel";
    /// subclasses override it.
    /// </summary>
    protected virtual string ScreenName => GetType().Name;

    public virtual void Initialize()
    {
        Analytics.TrackScreenView(GetType(), ScreenName);
    }

    public IAsyncRelayCommand<string> NavigateTo { get; }

    /// <summary>
    /// CallerMemberName supplies the calling property's name when this is called from a setter
    /// without an argument.
    /// </summary>
    public void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        OnPropertyChanged(propertyName);
    }
}
