using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    /// <summary>
    /// Global navigation hook that runs for every page, separate from the page's own view model
    /// callbacks.
    /// </summary>
    public interface INavigationInterceptor
    {
        /// <summary>
        /// Executes when we navigate to the page in the global navigation, before ViewModel.OnNavigatedTo, but after <see cref="INavigatedTo.OnNavigatedTo(NavigationType)"/>
        /// </summary>
        /// <param name="bindingContext">The page's binding context (the viewmodel)</param>
        /// <param name="navigationType">The nevigation type</param>
        /// <returns></returns>
        Task OnNavigatedTo(object bindingContext, NavigationType navigationType);

        /// <summary>
        /// Executes when we navigate back in the global navigation hardware/software back button.
        /// 
        /// To intercept the back navigation, return a Task.
        /// To you can return a Task.CompletedTask when you don' t want to.
        /// </summary>
        /// <returns></returns>
        Task HandlePopFromBackButton();
    }
}
