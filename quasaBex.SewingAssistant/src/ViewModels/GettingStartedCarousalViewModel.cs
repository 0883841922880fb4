/*
 * Runs a carousel of learning items for one machine, based on the navigation parameters captured
 * when it is constructed. InitializeProperties loads the items, applies the starting position and
 * marks that item done. The next and previous commands step two separate position properties
 * within the item bounds. Each of their change handlers refreshes the page label, heading, item
 * number and button states, then marks the shown item completed. LearningDoneAsync updates the
 * machine, navigates up two levels and sends a "Completed" message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class GettingStartedCarousalViewModel : ViewModelBase
{
    private readonly ILearningRepository _learningRepository;
    private readonly IMachineRepository _machineRepository;
    private readonly ISettingsService _settingsService;
    private readonly INavigationService _navigationService;

    /// <summary>
    /// Stays null until InitializeProperties reads it, so UpdateCompletionStatus falls back to the
    /// machine held in settings.
    /// </summary>
    private string _machineID;
	/// <summary>
	/// Set in InitializeProperties and used as the total in the page label.
	/// </summary>
	private int carouselCount;
	
	[ObservableProperty]
	private string _carouselHeading;
	
	[ObservableProperty]
	private int? _carouselItemNo;
	
	[ObservableProperty]
	private int _carouselPosition;

	[ObservableProperty]
	private int _carouselPositionIos = -1;

	/// <summary>
	/// Set before the positions change and cleared afterwards, so a call that arrives while a
	/// change is in progress returns at once.
	/// </summary>
	private bool _isCarousalPositionChanging;

	[ObservableProperty]
	private bool _prevLessonEnabled;

	[ObservableProperty]
	private bool _nextButtonVisible = true;

	[ObservableProperty]
	private string _carouselPageNo;
	
	public ObservableRangeCollection<Learning> LearnCarouselItems { get; set; } = new();
	
	private Dictionary<string, object> _navigationparams;


	public GettingStartedCarousalViewModel(INavigationService navigationService, ILearningRepository learningRepository,
		ISettingsService settingsService, IMachineRepository machineRepository, 
		IAnalytics analytics) : base(analytics, navigationService)
	{
		_learningRepository = learningRepository;
		_settingsService = settingsService;
		_machineRepository = machineRepository;
		_navigationService = navigationService;
		// Read only once, here, so InitializeProperties returns without loading anything when no
		// parameters were passed.
		_navigationparams = _navigationService.GetParameters();
	}
	
	/// <summary>
	/// Marks the lesson done for the machine taken from the navigation parameters, falling back to
	/// the machine held in settings when none was given.
	/// </summary>
	private async Task UpdateCompletionStatus(string learnId)
	{
		await _learningRepository.UpdateCompletionStatus(_machineID ?? _settingsService.SelectedMachineId, learnId, true);
	}

	[RelayCommand]
	private void GoToNextLesson()
	{
		if (_isCarousalPositionChanging)
			return;
		_isCarousalPositionChanging = true;
		// The bound keeps the index inside the item list, so at the last item the position stays
		// put.
		if (CarouselPosition < LearnCarouselItems.Count - 1)
		{
			CarouselPosition++;
		}

		if(CarouselPositionIos < LearnCarouselItems.Count - 1)
		{
			CarouselPositionIos++;
		}
		
		_isCarousalPositionChanging = false;
	}

	

	[RelayCommand]
	private void GoToPreviousLesson()
	{
		if (_isCarousalPositionChanging)
			return;
		_isCarousalPositionChanging = true;
		if (CarouselPosition > 0)
		{
			CarouselPosition--;
		}

		if(CarouselPositionIos > 0)
		{
			CarouselPositionIos--;
		}
		
		_isCarousalPositionChanging = false;
	}

	[RelayCommand]
	[Obsolete]
	public async Task LearningDoneAsync()
	{
        if (_machineID != null)
        {
            Machine machine = await _machineRepository.GetMachineByID(_machineID);
            machine.Selected = 2;
            await _machineRepository.UpdateMachineSelectedStatus(machine);
        }
        // The "Completed" message is sent only after the navigation up two levels has finished.
        await _navigationService.NavigateAsync("../..");

        MessagingCenter.Send(this, "Completed");
	}

	[RelayCommand]
	public async Task GoBackAsync()
	{
		await this._navigationService.PopModalAsync();
	}
	
	public async Task InitializeProperties()
	{
		if (_navigationparams == null)
		{
			return 	;	
		}

		// Both parameter keys must be present and hold a string and an int, or the indexer or the
		// cast throws.
		_machineID = (string)_navigationparams["selectedMachineId"];
		// Items are loaded only when the collection is empty, so a repeat call keeps the existing
		// list.
		if(LearnCarouselItems.Count == 0)
			LearnCarouselItems.AddRange(await _learningRepository.GetNewUserLearningByMachineID((string)_navigationparams["selectedMachineId"]));

		int position;
		position = (int)_navigationparams["selectedCarouselPosition"];
		carouselCount = LearnCarouselItems.Count;
		
		
		// For example, position 2 of 12 items gives "03 / 12".
		CarouselPageNo = (position +1).ToString("D2") + " / " + carouselCount.ToString("D2");
		// The position must be a valid index into the loaded items, or this lookup throws.
		CarouselHeading = LearnCarouselItems[position].Name;
		CarouselItemNo = LearnCarouselItems[position].LearnItemNumber;
		CarouselPosition = position;
		CarouselPositionIos = position;

		await _learningRepository.UpdateCompletionStatus(_machineID, LearnCarouselItems.ElementAt(CarouselPosition).ID, true);
		UpdateCompletionStatus(LearnCarouselItems.ElementAt(position).ID);
	}

	partial void OnCarouselPositionIosChanged(int value)
	{
		CarouselPageNo = (value + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
		CarouselHeading = LearnCarouselItems[value].Name;
		CarouselItemNo = LearnCarouselItems[value].LearnItemNumber;
		PrevLessonEnabled = true;
		
		// With 5 items, value 0 disables previous and shows next, while value 4 enables previous
		// and hides next.
		if (value < LearnCarouselItems.Count - 1)
		{
			NextButtonVisible = true;
		}

		if (value == 0)
		{
			PrevLessonEnabled = false;
		}

		if (value == LearnCarouselItems.Count - 1)
		{
			NextButtonVisible = false;
		}

		// Every item that becomes the current position is recorded as completed.
		UpdateCompletionStatus(LearnCarouselItems.ElementAt(value).ID);
	}
	
	/// <summary>
	/// Mirrors OnCarouselPositionIosChanged for the other position property.
	/// </summary>
	partial void OnCarouselPositionChanged(int value)
	{
		CarouselPageNo = (value + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
        CarouselHeading = LearnCarouselItems[value].Name;
		CarouselItemNo = LearnCarouselItems[value].LearnItemNumber;
		PrevLessonEnabled = true;
		if (value < LearnCarouselItems.Count - 1)
		{
			NextButtonVisible = true;
		}

		if (value == 0)
		{
			PrevLessonEnabled = false;
		}

		if (value == LearnCarouselItems.Count - 1)
		{
			NextButtonVisible = false;
		}

		UpdateCompletionStatus(LearnCarouselItems.ElementAt(value).ID);
	}
}
