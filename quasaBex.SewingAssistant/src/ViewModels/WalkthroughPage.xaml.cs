/*
 * Steps through a nine-image walkthrough and then routes onward: back to the caller when the
 * incoming shouldNavigateBack flag is true, to the machine list when no machines are selected, or
 * to the home page otherwise. Skip and finishing on the last image take the same three routes, and
 * OnNavigatedTo must run first for the flag to apply.
 */
namespace quasaBex.SewingAssistant.ViewModels;

public partial class WalkthroughViewModel : ViewModelBase, INavigationParameterReceiver
{
    private readonly IMachineRepository _machineRepository;
    private readonly INavigationService navigationService;
    /// <summary>
    /// Picks the image resource name walkthrough_{imgIndex}_img; values 0 through 8 are shown.
    /// </summary>
    private int imgIndex = 0;

    [ObservableProperty]
    string currentImg;

    private bool shouldNavigateBack;

    public WalkthroughViewModel(IAnalytics analytics, INavigationService nav, IMachineRepository machineRepository) : base(analytics, nav)
    {
        CurrentImg = $"walkthrough_{imgIndex}_img";
        _machineRepository = machineRepository;
        navigationService = nav;
    }

    [RelayCommand]
    async Task SkipAsync()
    {
        var machines = await _machineRepository.GetSelectedMachines();
        if (shouldNavigateBack)
        {
            await navigationService.NavigateAsync("..");
        }
        else if (machines.Count == 0)
        {
            // Passes false on to the machine list page; RemovePreviousPage runs only after that
            // navigation completes.
            var navigationDictionary = new Dictionary<string, dynamic>
            {
                { "shouldNavigateBack", false }
            };

            await navigationService.NavigateAsync("MachineListPage", navigationDictionary);
            navigationService.RemovePreviousPage();
        }
        else
        {
            await Navigation.NavigateAsync("HomePage");
            navigationService.RemovePreviousPage();
        }
    }

    [RelayCommand]
    async Task NextAsync()
    {
        // With imgIndex 8 the pre-increment yields 9, which fails the check and finishes the
        // walkthrough instead of showing a tenth image.
        if (++imgIndex < 9)
        {
            CurrentImg = $"walkthrough_{imgIndex}_img";
        }
        else
        {
            var machines = await _machineRepository.GetSelectedMachines();
            if (shouldNavigateBack)
            {
                await navigationService.NavigateAsync("..");
            }
            else if (machines.Count == 0)
            {
                var navigationDictionary = new Dictionary<string, dynamic>
                {
                    { "shouldNavigateBack", false }
                };

                await navigationService.NavigateAsync("MachineListPage", navigationDictionary);
                navigationService.RemovePreviousPage();
            }
            else
            {
                await navigationService.NavigateAsync("HomePage");
                navigationService.RemovePreviousPage();
            }
        }
    }

    public Task OnNavigatedTo(Dictionary<string, dynamic> parameters)
    {
        if (parameters.ContainsKey("shouldNavigateBack"))
        {
            // The dynamic value is converted to bool at run time, so a non-boolean parameter
            // throws here.
            shouldNavigateBack = parameters["shouldNavigateBack"];
        }
        return Task.CompletedTask;
    }
}
