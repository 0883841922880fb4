/*
 * View model for a new-user wizard page that is filled in from navigation parameters when the page
 * is shown. OnNavigatedTo passes the parameters to InitializeProperties, which reads a machine,
 * loads its learning entries through the repository and picks the localized button text from how
 * many entries came back. Bound commands either navigate back or send a page-view analytics event
 * for the machine setup view.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.SewingAssistant.Models;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.SewingAssistant.Interfaces;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class NewUserWizardViewModel : ViewModelBase, INavigationParameterReceiver
    {
        private ILearningRepository _learningRepository;
        private readonly ISettingsService _settingsService;
        [ObservableProperty]
        private string machineShortName;
        [ObservableProperty]
        private object machineThumbnail;
        [ObservableProperty]
        private bool isGettingStartedAvailable;
        [ObservableProperty]
        private string getStartedButtonText = "Machine Setup";
        private readonly SAII18n _sAI18N;

        public NewUserWizardViewModel(INavigationService navigationService, IAnalytics analytics, ILearningRepository learningRepository, ISettingsService settingsService, SAII18n sAI18N)
            : base(analytics, navigationService)
        {
            _learningRepository = learningRepository;
            _settingsService = settingsService;
            _sAI18N = sAI18N;
        }
        private Machine currentMachine;
        /// <summary>
        /// Starts as an empty list, so the Count check below works even when no machine ID is
        /// available to load with.
        /// </summary>
        private List<Learning> learn = new();


        [RelayCommand]
        private async Task CloseBtnTappedAsync()
        {
            await Navigation.GoBackAsync();
        }

        async Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {
            await InitializeProperties(parameters);
        }

        public async Task InitializeProperties(Dictionary<string, object> parameters)
        {
            if (parameters.ContainsKey("CurrentMachine"))
            {
                // The as cast yields null for a value that is not a Machine, and the
                // null-conditional reads then leave the name and thumbnail null.
                currentMachine = parameters["CurrentMachine"] as Machine;
                MachineShortName = currentMachine?.Name;
                MachineThumbnail = currentMachine?.ThumbnailPath;
                // Emptied first so a machine without an ID counts zero entries instead of keeping
                // entries from an earlier call.
                learn.Clear();
                if (!string.IsNullOrEmpty(currentMachine?.ID))
                {
                    learn = await _learningRepository.GetLearningByMachineID(currentMachine?.ID);
                }

                // For example, zero loaded entries selects the done title; three entries select
                // the machine setup title.
                IsGettingStartedAvailable = learn.Count != 0;
                if (!IsGettingStartedAvailable)
                {
                    GetStartedButtonText = _sAI18N.GetString2(LanguageKeys.sewing_assistant_done_button_title, "", null);
                }
                else
                {
                    GetStartedButtonText = _sAI18N.GetString2(LanguageKeys.sewing_assistant_newuser_machine_setup_title, "", null);
                }

            }
            
            // Whether or not CurrentMachine was supplied, the flag ends as this parameter when it
            // holds a bool, otherwise true.
            if (parameters.TryGetValue("isGettingStartedAvailable", out var getStart) && getStart is bool isGetStartAvailable)
            {
                IsGettingStartedAvailable = isGetStartAvailable;
            }
            else
            {
                IsGettingStartedAvailable = true;
            }
        }

        [RelayCommand]
        public void TriggerMachineSetupViewEvent(string selectedMachine)
        {
            // Records a page_view event for the machine setup page, tagged with the machine name
            // passed as the command parameter.
            Analytics.TrackEvent("page_view", new Dictionary<string, object>{
                    {"page_name", "new_user_machine_setup"},
                    {"machine_name", selectedMachine}
                });
        }
    }
}
