/*
 * Drives a three-screen onboarding carousel whose button text and label visibility follow the
 * current Position. The view binds Position, and each change runs OnPositionChanged to update the
 * welcome label, button caption and skip button. Next advances one screen until the last. On the
 * last screen it sets the settings start page to "MachineListPage", as Skip does on any screen.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class SewingAssistantOnboardingViewModel : ViewModelBase
{
	private readonly ISettingsService _settingsService;

	[ObservableProperty] private bool _welcomeLabelVisibility = true;
	[ObservableProperty] private string _buttonText = "Getting Started";
	[ObservableProperty] private bool _skipButtonVisibility = true;
	[ObservableProperty] private int _position;

	public ObservableCollection<SewingAssistantOnboardingModel> OnbaordingScreens { get; set; } = new ObservableCollection<SewingAssistantOnboardingModel>();

	public SewingAssistantOnboardingViewModel(ISettingsService settingsService, INavigationService navigationService, IAnalytics analytics) : base(analytics, navigationService)
	{
		_settingsService = settingsService;
		OnbaordingScreens.Add(new SewingAssistantOnboardingModel
		{
			Title = "Your ",
			TitlePrimary = "Creative Space",
			Description = "Looking for knowledge or inspiration? You’ve found it! Discover, create, and ignite your imagination—all in your pocket. \r\nLet’s get started!",
			Image = "ob_1_light"
		});
		OnbaordingScreens.Add(new SewingAssistantOnboardingModel
		{
			Title = "quasaBex ",
			TitlePrimary = "Ecosystem!",
			Description = "Connect with a world of creativity. Access designs, tools, and tutorials to enhance your crafting and sewing experience. Explore, create, and share with quasaBex!",
			Image = "ob_2_light"
		});
		OnbaordingScreens.Add(new SewingAssistantOnboardingModel
		{
			Title = "Level up ",
			TitlePrimary = "with quasaBex!",
			Description = "Discover tutorials, use the sewing assistant, and grow your skills. With quasaBex, you’re supported every step of the way as you build and grow with your brand.",
			Image = "ob_3_light"
		});
	}

	/// <summary>
	/// Called by the generated Position setter when the value changes. With three screens, 0 shows
	/// the welcome label and "Get Started", 2 shows "Add Your Machine" and hides Skip, and 1 shows
	/// "Continue".
	/// </summary>
	partial void OnPositionChanged(int value)
	{
		WelcomeLabelVisibility = false;
		if (value == OnbaordingScreens.Count - 1)
		{
			ButtonText = "Add Your Machine";
			SkipButtonVisibility = false;
		}
		else if (value == 0)
		{
			WelcomeLabelVisibility = true;
			ButtonText = "Get Started";
		}
		else
			ButtonText = "Continue";
	}

	[RelayCommand]
	private async Task Next()
	{

		// Using >= also covers a Position beyond the last index; only StartPage changes here, with
		// no navigation call.
		if (Position >= OnbaordingScreens.Count - 1)
		{
			_settingsService.StartPage = "MachineListPage";
			return;
		}

		// The increment goes through the generated property, so OnPositionChanged updates the
		// captions.
		Position++;
	}

	[RelayCommand]
	private async Task Skip()
	{
		_settingsService.StartPage = "MachineListPage";
	}
}
