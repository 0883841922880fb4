/*
 * View model for the "can't find machine" popup, whose only action is to navigate back one level.
 */
using System;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels
{
    public class CantFindMachinePopupPageViewModel : ViewModelBase
    {
        private readonly INavigationService _navigation;

        /// <summary>
        /// The base receives only analytics, so navigation is kept in this class's own field.
        /// </summary>
        public CantFindMachinePopupPageViewModel(IAnalytics analytics, INavigationService navigation) : base(analytics)
        {
            _navigation = navigation;
        }

        public CommunityToolkit.Mvvm.Input.IAsyncRelayCommand GoBackCommand => new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(OnGoBackCommand);

        private async System.Threading.Tasks.Task OnGoBackCommand()
        {
            try
            {
                // Any exception from navigating back is logged to the console and swallowed, so
                // the command always completes normally.
                await _navigation.NavigateAsync("..");
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
            }
        }
    }
}
