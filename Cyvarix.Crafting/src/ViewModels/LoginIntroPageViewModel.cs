/*
 * Offers two actions from the login intro screen, signing in or registering an account, each of
 * which navigates by absolute route to its own page and carries no parameters.
 */
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace Cyvarix.Crafting.ViewModels
{
    public class LoginIntroPageViewModel : ViewModelBase
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// These expression-bodied properties build a new command on every read, so each binding
        /// lookup gets its own instance.
        /// </summary>
        public AsyncRelayCommand Login => new(OnLoginAsync);
        public AsyncRelayCommand RegisterAccount => new(OnRegisterAccountAsync);
        public LoginIntroPageViewModel(INavigationService navigationService, IAnalytics analytics) : base(analytics, navigationService)
        {
            _navigationService = navigationService;
        }

        private async Task OnLoginAsync()
        {
            // Absolute routes replace the navigation stack, so Back cannot return to this intro
            // page.
            await _navigationService.NavigateAsync($"/LoginPage");
        }

        /// <summary>
        /// Like login, this absolute route replaces the stack.
        /// </summary>
        private async Task OnRegisterAccountAsync()
        {
            await _navigationService.NavigateAsync($"/RegisterAccountPage");
        }
    }
}
