/*
 * Loads the product page address for a chosen machine into the bound WebViewSource property and
 * reports whether there is one. The view awaits LoadProductUrl with a machine ID, the repository
 * lookup supplies the URL, and the returned 1 or 0 tells the caller whether there is a page to
 * show.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.ProjectReader.Interfaces;
using System.Threading.Tasks;
using quasaBex.SewingAssistant.Services;
using quasaBex.App.Shared.Helpers;
using Microsoft.Maui.Devices;
using quasaBex.SewingAssistant.Models;
using Microsoft.Maui.ApplicationModel;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class ProductPageViewModel : ViewModelBase
    {
        private readonly IMachineRepository _machineRepository;

        [ObservableProperty] private string webViewSource;
        public ProductPageViewModel( 
                                 INavigationService navigationService, IAnalytics analytics,
                                 IMachineRepository machineRepository) : base(analytics, navigationService)
        {
            _machineRepository = machineRepository;
        }

        public async Task<int> LoadProductUrl(string selectedMachineId)
        {
            WebViewSource = (await _machineRepository.GetMachineByID(selectedMachineId)).ProductPageURL;

            // Null and empty URLs both count as having no page, so the method returns 0 for
            // either.
            if (string.IsNullOrEmpty(WebViewSource))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
