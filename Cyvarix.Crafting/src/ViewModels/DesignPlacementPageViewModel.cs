/*
 * Holds state for placing a design over a photo of a hoop. It reads the image path and machine
 * from navigation parameters and asks the hoop finder for the hoop's corners in the image. It
 * restores the last chosen hoop from preferences only if the hoop service still lists it for that
 * machine. A new hoop arrives from the select-hoop popup through OnNavigatedTo, where it is stored
 * and saved as JSON. Preview logs an analytics event and passes the hoop, preview path and machine
 * on to the final preview page.
 */
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using quasaBex.App.Shared.Services;
using quasaBex.EmbSupport.Interfaces;

namespace Cyvarix.Crafting.ViewModels;

public class DesignPlacementPageViewModel : ViewModelBase, INavigationParameterReceiver, INavigatedFrom
{
	private readonly IHoopFinder _hoopFinder;
	private readonly INavigationService _navigationService;
	private readonly IPreferences _preferences;
	private readonly quasaBex.DesignPlacement.Services.IHoopService _hoopService;

	private string _imagePath;
	private bool _isActive;
	private Hoop _selectedHoop;

	public DesignPlacementPageViewModel(IAnalytics analytics, INavigationService navigationService, IPreferences preferences, IHoopFinder hoopFinder, quasaBex.DesignPlacement.Services.IHoopService hoopService) : base(analytics)
	{
		_navigationService = navigationService;
		_preferences = preferences;
		_hoopFinder = hoopFinder;
		_hoopService = hoopService;
	}

	/// <summary>
	/// A plain auto-property with no SetProperty, so bindings are not notified when InitializeAsync
	/// assigns it.
	/// </summary>
	public Microsoft.Maui.Graphics.Point[] Corners { get; private set; }

	public string ImagePath
	{
		get => _imagePath;
		private set => SetProperty(ref _imagePath, value);
	}

	public bool IsActive
	{
		get => _isActive;
		private set => SetProperty(ref _isActive, value);
	}

	public MachineDescription Machine { get; private set; }

	public Hoop SelectedHoop
	{
		get => _selectedHoop;
		private set => SetProperty(ref _selectedHoop, value);
	}


	public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
	public IAsyncRelayCommand SelectHoopPopupPageCommand => new AsyncRelayCommand(OnSelectHoopPopupPageCommand);
	public IAsyncRelayCommand GoHomePageCommand => new AsyncRelayCommand(OnGoHomePageCommand);
	private async Task OnGoBackCommand() => await _navigationService.NavigateAsync("..");

	private async Task OnSelectHoopPopupPageCommand() =>
		await _navigationService.NavigateAsync("SelectHoopPopupPage", new Dictionary<string, object>
		{
			{ nameof(MachineDescription), Machine }
		});

	/// <summary>
	/// "../../" goes back two levels in the navigation stack.
	/// </summary>
	private async Task OnGoHomePageCommand() => await _navigationService.NavigateAsync("../../");
	public IAsyncRelayCommand<string> Preview => new AsyncRelayCommand<string>(OnPreview);

	protected override string ScreenName => "design_placement_set_image";

	public async Task InitializeAsync()
	{
		var p = _navigationService.GetParameters();
		p.TryGetValue(nameof(ImagePath), out string imagePath);
		ImagePath = imagePath;
		
		// The corners are found in the same image whose path ImagePath exposes.
		Corners = await _hoopFinder.FindHoopAsync(imagePath);
		p.TryGetValue(nameof(MachineDescription), out MachineDescription md);
		Machine = md;

		// The key "SelectedHoop" must match nameof(SelectedHoop), which OnNavigatedTo uses when
		// saving.
		var selectedHoop = _preferences.Get("SelectedHoop", string.Empty);
		if (!string.IsNullOrEmpty(selectedHoop))
		{
			var hoop = Newtonsoft.Json.JsonConvert.DeserializeObject<Hoop>(selectedHoop);
			// The saved hoop is checked again against the machine's current hoop list. If it is no
			// longer listed, or the lookup fails, the selection is cleared.
			var isAvialable = await IsAvailable(Machine, hoop);
			SelectedHoop = isAvialable ? hoop : null;
		}
		else
		{
			SelectedHoop = null;
		}
	}

	public Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		IsActive = true;
		// The popup's OnSelected returns the chosen hoop under this key when it navigates back.
		if (parameters.TryGetValue(nameof(SelectedHoop), out Hoop selectedHoop))
		{
			SelectedHoop = selectedHoop;
			_preferences.Set(nameof(SelectedHoop), Newtonsoft.Json.JsonConvert.SerializeObject(selectedHoop));
		}

		return Task.CompletedTask;
	}

	private Task OnPreview(string path)
	{
		// Expects both Machine and SelectedHoop to be set, since both are dereferenced here.
		Analytics.TrackEvent("design_placement_editing_complete", new Dictionary<string, object>
		{
			{ "item_id", Machine.productId },
			{ "item_variant", SelectedHoop.Identifier }
		});
		
		return _navigationService.NavigateAsync("DesignPlacementFinalPreviewPage", new Dictionary<string, object>
		{
			{ "Hoop", SelectedHoop },
			{ "PreviewImagePath", path },
			{ nameof(MachineDescription), Machine },
		});
	}

	public Task OnNavigatedFrom(NavigationType navigationType)
	{
		IsActive = false;
		return Task.CompletedTask;
	}

	/// <summary>
	/// Compares hoops by Identifier. Returns false when the service returns null or throws.
	/// </summary>
	private async Task<bool> IsAvailable(MachineDescription md, Hoop hoop)
	{
		try
		{
			var x = await _hoopService.GetHoopsAsync(md.productId);
			if(x == null) return false;
			return x.Where(x => x.Identifier.Equals(hoop.Identifier)).Any();
		}
		catch
		{
		}

		return false;
	}
}
