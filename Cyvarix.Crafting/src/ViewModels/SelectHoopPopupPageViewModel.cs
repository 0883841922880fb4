/*
 * Backs a popup that lists the hoops for the machine passed under "MachineDescription". Selecting
 * one goes back with that hoop under "SelectedHoop", which
 * DesignPlacementPageViewModel.OnNavigatedTo stores and saves.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using quasaBex.DesignPlacement.Services;

namespace Cyvarix.Crafting.ViewModels;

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
		_navigationService.GetParameters().TryGetValue(nameof(MachineDescription), out MachineDescription md);
		// md is dereferenced, so the machine parameter is required. HoopService returns the hoops
		// already filtered and sorted.
		Hoops = await _hoopService.GetHoopsAsync(md.productId);
	}

	private void OnSelected(Hoop hoop)
	{
		// The returned task is not awaited, so OnSelected returns before navigation finishes.
		_navigationService.GoBackAsync(new Dictionary<string, object>
		{
			{ "SelectedHoop", hoop },
		});
	}
}
