/*
 * Builds the help popup view model from the given preferences and then awaits its GeneratePopup
 * with the caller's parameters.
 */
using quasaBex.App.Shared.HelpView.ViewModels;
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.Services
{
    public class HelpPopupService : IHelpPopupService
    {
        public async Task ShowHelpPopupAsync(IPreferences preferences, Dictionary<string, object> parameters)
        {
            var viewModel = HelpButtonPopupViewModel.GenerateVM(preferences);
            await viewModel.GeneratePopup(parameters);
        }
    }
}
