/*
 * Shows a scanned machine and lets the user make it the selected machine. OnNavigatedTo takes the
 * machine passed under the "QueriedMachine" key. SelectMachineAsync marks that machine selected,
 * hands it to the repository, stores its ID in settings and navigates back twice.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class QRMachineSelectionViewModel : ViewModelBase, INavigationParameterReceiver
{
	private readonly ISettingsService _settingsService;
	private readonly IMachineRepository _machineRepository;
	private readonly INavigationService _navigationService;

	public Machine? QueriedMachine { get; set; }
	public List<MachineTutorial> Tutorials { get; set; }

	public QRMachineSelectionViewModel(INavigationService navigationService, ISettingsService settingsService, IMachineRepository machineRepository, IAnalytics analytics) : base(analytics, navigationService)
	{
		_settingsService = settingsService;
		_machineRepository = machineRepository;
		_navigationService = navigationService;

		// static data for tutorials
		Tutorials = new List<MachineTutorial>
		{
			new MachineTutorial
			{
				ThumbnailUrl = "thumbnail_1_machine_detail",
				Caption = "Lorem ipsum dolor sit amet, consectetur adipiscing elit purus sit amet luctus venanatis"
			},

			new MachineTutorial
			{
				ThumbnailUrl = "thumbnail_2_machine_detail",
				Caption = "Lorem ipsum dolor sit amet, consectetur adipiscing elit purus sit amet luctus venanatis"
			}
		};
	}

	[RelayCommand]
	public async Task SelectMachineAsync()
	{
		var data = new Dictionary<string, object>
		{
		{ "SelectedMachine", QueriedMachine }
		};
		// Selected is set first so the object handed to UpdateMachineSelectedStatus already
		// carries the value 1.
		QueriedMachine.Selected = 1;

		await _machineRepository.UpdateMachineSelectedStatus(QueriedMachine);
		// Save selected machine to settings
		_settingsService.SelectedMachineId = QueriedMachine.ID;
		// Two back navigations are awaited one after the other, leaving this page and the page
		// below it.
		await _navigationService.GoBackAsync();
		await _navigationService.GoBackAsync();

	}

	[RelayCommand]
	private void BackBtnClickedAsync()
	{
		_navigationService.RemoveCurrentPage();
	}
	Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
	{
		// A missing key or a null value clears QueriedMachine instead of keeping a machine from an
		// earlier visit.
		if (parameters.TryGetValue("QueriedMachine", out Machine machineRepo) && machineRepo != null)
		{
			QueriedMachine = machineRepo;
		}
		else
		{
			QueriedMachine = null;
		}
		Console.WriteLine("Machine: " + QueriedMachine?.Name);

		// Raise property changed event to ensure binding updates
		OnPropertyChanged(nameof(QueriedMachine));

		return Task.CompletedTask;
	}
}
