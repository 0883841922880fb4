using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Services;

/// <summary>
/// Provides extension methods for common navigation scenarios.
/// </summary>
public static class NavigationServiceExtensions
{
    /// <summary>
    /// Navigates asynchronously to the specified page.
    /// </summary>
    /// <param name="nav">The navigation service.</param>
    /// <param name="pageName">The name of the page to navigate to.</param>
    /// <returns>A task that represents the asynchronous navigation operation.</returns>
    public static Task NavigateAsync(this INavigationService nav, string pageName)
    {
        // An empty dictionary rather than null, so receivers can read parameters without a null
        // check.
        return nav.NavigateAsync(pageName, new Dictionary<string, object>());
    }

    /// <summary>
    /// Navigates asynchronously to the specified page with parameters.
    /// </summary>
    /// <param name="nav">The navigation service.</param>
    /// <param name="pageName">The name of the page to navigate to.</param>
    /// <param name="parameters">The parameters to pass to the target page.</param>
    /// <returns>A task that represents the asynchronous navigation operation.</returns>
    public static Task NavigateAsync(this INavigationService nav, string pageName, Dictionary<string, object> parameters)
    {
        return nav.NavigateAsync(pageName, parameters);
    }

    /// <summary>
    /// Navigates asynchronously to the previous page.
    /// </summary>
    /// <param name="nav">The navigation service.</param>
    /// <returns>A task that represents the asynchronous navigation operation.</returns>
    public static Task PopModalAsync(this INavigationService nav)
    {
        // Receivers on the page beneath the modal get an empty parameter set.
        return nav.PopModalAsync(new Dictionary<string, object>());
    }

    /// <summary>
    /// Navigates asynchronously to the specified page as a modal.
    /// </summary>
    /// <param name="nav">The navigation service.</param>
    /// <param name="page">The page to navigate to.</param>
    /// <returns>A task that represents the asynchronous navigation operation.</returns>
    public static Task PushModalAsync(this INavigationService nav, Page page)
    {
        return nav.PushModalAsync(page, new Dictionary<string, object>());
    }

    private static bool _isNavigating; // Shared lock for all instances
    private static DateTime _lastNavigationTime = DateTime.MinValue;
    /// <summary>
    /// Guards against a menu firing twice: a call within 1ms of the last is dropped, and so is any
    /// call while a navigation is still awaiting.
    /// </summary>
    public static async Task SafeNavigateFromMacMenuAsync(this INavigationService nav, string pageName)
    {
        // Prevent duplicate calls within 1ms
        if ((DateTime.Now - _lastNavigationTime) < TimeSpan.FromMilliseconds(1))
            return;

        // The timestamp is taken before the busy check, so even a rejected call pushes the 1ms
        // window forward.
        _lastNavigationTime = DateTime.Now;

        if (_isNavigating)
            return;

        try
        {
            // Set before the await and cleared in finally, so a failed navigation still releases
            // the flag; the flag is static and shared by every service instance.
            _isNavigating = true;
            await nav.NavigateAsync(pageName, new Dictionary<string, object>());
        }
        finally
        {
            _isNavigating = false;
        }
    }
    public static Task NavigateAsyncWithOutAnimation(this INavigationService nav, string pageName)
    {
        return nav.NavigateAsyncWithOutAnimation(pageName, new Dictionary<string, object>());
    }
}
