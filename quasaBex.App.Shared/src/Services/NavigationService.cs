/*
 * Drives page navigation through the current Shell and hands a parameter dictionary to the binding
 * context of the page that ends up current. Route strings with one or two leading slashes are
 * rewritten under DummyRootPage, and other routes are passed through unchanged. Back navigation
 * reuses the same path with "..". The interceptor side tracks the last binding context that wants
 * OnNavigatedFrom, so each navigation first tells the old context it was left and then tells the
 * new one it was reached. Failures inside the Shell routing calls are written to the console
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace quasaBex.App.Shared.Services;

/// <summary>
/// Provides navigation functionality and manages navigation parameters.
/// </summary>
public class NavigationService : INavigationService, INavigationInterceptor
{
    /// <summary>
    /// Holds the dictionary from the latest SetParameters or NavigateAsync call; NavigateAsync
    /// stores it before routing, so GetParameters returns it even when that navigation fails.
    /// </summary>
    private Dictionary<string, object> _parameters;
	/// <summary>
	/// Weak, so this service alone does not keep a left page's view model alive; a collected target
	/// is simply skipped.
	/// </summary>
	private WeakReference<INavigatedFrom> previousFrom;

    private object CurrentBindingContext
    {
        get
        {
            // Yields null when there is no shell, no current page or no binding context, so the
            // pattern checks below just fail.
            object NoBindingContext() => null;
            return Shell.Current?.CurrentPage?.BindingContext ?? NoBindingContext();
        }
    }

	/// <summary>
	/// With no shell the count falls back to zero, which counts as root; a stack of two or fewer
	/// pages also counts as root, so GoBackAsync does nothing there.
	/// </summary>
	bool INavigationService.IsAtRoot => (Shell.Current?.Navigation?.NavigationStack?.Count ?? 0) <= 2;
    /// <summary>
    /// Sets the navigation parameters.
    /// </summary>
    /// <param name="parameters">The navigation parameters.</param>
    public void SetParameters(Dictionary<string, object> parameters)
    {
        _parameters = parameters;
    }

    /// <summary>
    /// Gets the navigation parameters.
    /// </summary>
    /// <returns>The navigation parameters.</returns>
    public Dictionary<string, object> GetParameters()
    {
        return _parameters;
    }

    /// <summary>
    /// Navigates asynchronously to the specified page with parameters.
    /// </summary>
    /// <param name="pageName">The name of the page to navigate to.</param>
    /// <param name="parameters">The parameters to pass to the target page.</param>
    /// <returns>A task that represents the asynchronous navigation operation.</returns>
    async Task INavigationService.NavigateAsync(string pageName, Dictionary<string, object> parameters)
    {
        try
        {
            _parameters = parameters;
            var dummyRootPageName = "DummyRootPage";
            // The key is the index of the first character that isn't '/': "/Home" gives 1,
            // "//Home" gives 2, "Home" or ".." gives 0 and goes to default. An empty or all-slash
            // name makes First throw, and a null name makes Select throw; both are caught below.
            switch (pageName.Select((x, ix) => (x, ix)).First(t => t.x != '/').ix)
            {
                case 1:
                    // "/Settings" becomes "//DummyRootPage/Settings".
                    await Shell.Current.GoToAsync($"//{dummyRootPageName}/{pageName.Substring(1)}");
                    break;
                case 2:
                    // "//Settings" also becomes "//DummyRootPage/Settings", so one and two leading
                    // slashes reach the same route.
                    await Shell.Current.GoToAsync($"//{dummyRootPageName}/{pageName.Substring(2)}");
                    break;
                default:
                    // Relative routes such as "..", and names with three or more leading slashes,
                    // go to Shell as given.
                    await Shell.Current.GoToAsync(pageName);
                    break;
            }
        }
        catch (Exception e)
        {
            System.Console.WriteLine(e.Message);
            // Returning here means no receiver is told about this navigation, though _parameters
            // already holds the new dictionary.
            return;
        }

        ((INavigationService)this).DebugNavigationStack();

        // The caller's dictionary is passed as given; it is not checked for null.
        if (CurrentBindingContext is INavigationParameterReceiver receiver)
        {
            await receiver.OnNavigatedTo(parameters);
        }
    }

    async Task INavigationInterceptor.HandlePopFromBackButton()
    {
        if (CurrentBindingContext is INavigationParameterReceiver target)
        {
            // Receivers reached this way get an empty dictionary rather than null.
            await target.OnNavigatedTo(new Dictionary<string, object>());
        }
    }

    async Task INavigationService.GoBackAsync()
    {
        // Both GoBackAsync overloads return without navigating at root. This overload's "..", sent
        // through the one-argument extension, carries an empty dictionary to the receiver.
        if (((INavigationService)this).IsAtRoot) {
            return;
        }
        await this.NavigateAsync("..");
    }

    public async Task GoBackAsync(Dictionary<string, object> parameters)
    {
        if (((INavigationService)this).IsAtRoot) {
            return;
        }
        await this.NavigateAsync("..", parameters);
    }

    async Task INavigationService.NavigateBackAsync()
    {
        // No root check here, unlike GoBackAsync, so ".." is sent to Shell even at root.
        await this.NavigateAsync("..");
    }

    public async Task NavigateBackAsync(Dictionary<string, object> parameters)
    {
        await this.NavigateAsync("..", parameters);
    }
    async Task INavigationInterceptor.OnNavigatedTo(object bindingContext, NavigationType navigationType)
    {
		// Order matters: the old context hears OnNavigatedFrom before the new one hears
		// OnNavigatedTo, and only then is the new context remembered.
		if (previousFrom != null && previousFrom.TryGetTarget(out var previous))
		{
			await previous.OnNavigatedFrom(navigationType);
		}

        if (bindingContext is INavigatedTo navigatedTo)
		{
			await navigatedTo.OnNavigatedTo(navigationType);
		}

		if (bindingContext is INavigatedFrom navigatedFrom)
		{
			previousFrom = new WeakReference<INavigatedFrom>(navigatedFrom);
		}
		else
		{
			// Cleared so a later navigation does not notify a context that was already left.
			previousFrom = null;
		}
	}

    async Task INavigationService.PopModalAsync()
    {
        // Unlike the overload below, no receiver is notified after this pop.
        await Shell.Current.Navigation.PopModalAsync();
    }

    async Task INavigationService.PopModalAsync(Dictionary<string, object> parameters)
    {
        await Shell.Current.Navigation.PopModalAsync();
        ((INavigationService)this).DebugNavigationStack();
        // Whatever page Shell reports as current after the pop receives the parameters.
        if (CurrentBindingContext is INavigationParameterReceiver receiver)
        {
            await receiver.OnNavigatedTo(parameters);
        }
    }

    async Task INavigationService.PushModalAsync(Page page, Dictionary<string, object> parameters)
    {
        await Shell.Current.Navigation.PushModalAsync(page);
        ((INavigationService)this).DebugNavigationStack();
        if (CurrentBindingContext is INavigationParameterReceiver receiver)
        {
            await receiver.OnNavigatedTo(parameters);
        }
    }

    public void RemoveCurrentPage()
    {
        // An empty stack makes Last throw.
        var navigationStack = Shell.Current.Navigation.NavigationStack;
        // Remove the last page from the navigation stack
        Shell.Current.Navigation.RemovePage(navigationStack.Last());
    }
    void INavigationService.DebugNavigationStack() { }

    public string GetCurrentPage()
    {
        // Takes the last path segment: "//DummyRootPage/Settings" gives "Settings", and a trailing
        // slash gives an empty string.
        return Shell.Current.CurrentState.Location.OriginalString.Split('/').LastOrDefault();
    }

    public void RemovePreviousPage()
    {
        // For a stack [A, B, C] this removes B, leaving [A, C]; with one page or none it only
        // logs.
        var navigationStack = Shell.Current.Navigation.NavigationStack;

        // Ensure there's at least 2 pages in the stack before trying to remove the second to last
        if (navigationStack.Count > 1)
        {
            // Get the second to last page
            var pageToRemove = navigationStack[navigationStack.Count - 2];

            // Remove the second to last page from the navigation stack after
            Shell.Current.Navigation.RemovePage(pageToRemove);
        }
        else
        {
            Console.WriteLine("Not enough pages in the navigation stack to remove the previous page.");
        }
    }

    public IReadOnlyList<Page> GetNavigationStack()
    {
       return  Shell.Current.Navigation.NavigationStack;
    }

    /// <summary>
    /// Reversed so index 0 is the topmost modal; ToList returns a separate list.
    /// </summary>
    public IReadOnlyList<Page> GetModalStack() => Shell.Current.Navigation.ModalStack.Reverse().ToList();

    /// <summary>
    /// Same route rewriting as NavigateAsync but with animation off, and no receiver is notified
    /// afterwards.
    /// </summary>
    async Task INavigationService.NavigateAsyncWithOutAnimation(string pageName, Dictionary<string, object> parameters)
    {
        try
        {
            _parameters = parameters;
            var dummyRootPageName = "DummyRootPage";
            switch (pageName.Select((x, ix) => (x, ix)).First(t => t.x != '/').ix)
            {
                case 1:
                    await Shell.Current.GoToAsync($"//{dummyRootPageName}/{pageName.Substring(1)}", false);
                    break;
                case 2:
                    await Shell.Current.GoToAsync($"//{dummyRootPageName}/{pageName.Substring(2)}", false);
                    break;
                default:
                    await Shell.Current.GoToAsync(pageName, false);

                    break;
            }
        }
            
        catch (Exception ex)
        {
            System.Console.WriteLine(ex.Message);
        }
    }
}
