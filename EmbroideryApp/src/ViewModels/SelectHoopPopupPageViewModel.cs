/*
 * Loads the hoops available for one machine and hands the hoop the user taps back to the previous
 * page. InitializeAsync reads the machine from the navigation parameters and asks the hoop service
 * for its productId. The chosen hoop goes back under the "SelectedHoop" key.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;
using quasaBex.DesignPlacement.Services;
using System.Windows.Input;
using Command = Microsoft.Maui.Controls.Command;
using EmbroideryApp.Models;
using EmbroideryApp.Services;

namespace EmbroideryApp.ViewModels
{
    public class SelectHoopPopupPageViewModel : ViewModelBase
    {

        private readonly INavigationService _navigationService;
        private readonly IHoopService _hoopService;
        private ICollection<Hoop> _hoops;
        public SelectHoopPopupPageViewModel(IAnalytics analytics, INavigationService navigationService, IHoopService hoopService) : base(analytics)
        {
            _navigationService = navigationService;
            _hoopService = hoopService;
        }
        public ICollection<Hoop> Hoops
        {
            get => _hoops;
            private set => SetProperty(ref _hoops, value);
        }
        public ICommand Selected => new Command<Hoop>(OnSelected);
        protected override string ScreenName => "select_hoop";

        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
        private async Task OnGoBackCommand() => await _navigationService.NavigateAsync("..");
        public async Task InitializeAsync()
        {
            // nameof(MachineDescription) yields "MachineDescription", the same key
            // DesignPlacementPageViewModel passes when it opens this page.
            _navigationService.GetParameters().TryGetValue(nameof(MachineDescription), out MachineDescription md);
            Hoops = await _hoopService.GetHoopsAsync(md.productId);
        }
        private void OnSelected(Hoop hoop)
        {
            // DesignPlacementPageViewModel.OnNavigatedTo picks this hoop up from the parameters
            // and saves it to preferences.
            _navigationService.GoBackAsync(new Dictionary<string, object>() { { "SelectedHoop", hoop } });
        }
    }
}
