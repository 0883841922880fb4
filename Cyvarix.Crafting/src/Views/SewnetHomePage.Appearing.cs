using SewnetHomePageViewModel = Cyvarix.Crafting.ViewModels.SewnetHomePageViewModel;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Models;
using CommunityToolkit.Maui.Layouts;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Helpers;
using quasaBex.App.Shared.Enums;
#if WINDOWS
using SkiaSharp.Views.Windows;
#elif (ANDROID || IOS)
using quasaBex.App.Shared.Models;
#endif


namespace Cyvarix.Crafting.Views;

public partial class SewnetHomePage : ContentPage
{
    #region Fields

    private static readonly Dictionary<int, CoachMarkPointerPosition> LandscapeMappings =
        new Dictionary<int, CoachMarkPointerPosition>
        {
            { 0, CoachMarkPointerPosition.Bottom },
            { 1, CoachMarkPointerPosition.Right },
            { 2, CoachMarkPointerPosition.Right },
            { 3, CoachMarkPointerPosition.Right },
            { 4, CoachMarkPointerPosition.Right }
        };

    private static readonly Dictionary<int, CoachMarkPointerPosition> PortraitMappings =
        new Dictionary<int, CoachMarkPointerPosition>
        {
            { 0, CoachMarkPointerPosition.Bottom },
            { 1, CoachMarkPointerPosition.Bottom },
            { 2, CoachMarkPointerPosition.Bottom },
            { 3, CoachMarkPointerPosition.Bottom },
            { 4, CoachMarkPointerPosition.Top }
        };

    #endregion

    #region OnAppearing

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        await this._viewModel.AddFirstMachine();

        if(_walkthroughPreference.AppTourCoachMarkEnabled)
        {
            welcomeCoachmark.Opacity = 0;
            welcomeCoachmark.IsVisible = true;
            await Task.Delay(1000);
            welcomeCoachmark.FadeIn();
        }
        else if(!_walkthroughPreference.SewnetHomeWalkthrough)
        {
            coachmarkSewnetHome.IndexChanging += coachmark_IndexChanging;
            coachmarkSewnetHome.IndexChanged += coachmarkSewnetHome_IndexChanged;
            machineCollection.ChildAdded += FindMachineListPos;
            ScrollView.SizeChanged += GetCoachMarkPositions;
        }
        else
        {
           if (!_walkthroughPreference.SewnetMyMachineWalkthroug)
            { 
                machineCollection.ChildAdded += FindMachineListPos;
            }
        }

        _viewModel.TriggerSewnetHomeViewEvent();
        if(_viewModel.currentModule != null)
        {
            _viewModel._sessionEndTime = DateTime.Now;
            var timeSpent = _viewModel._sessionEndTime - _viewModel._sessionStartTime;
            _viewModel.TriggerModuleTimeSpentEvent(_viewModel.currentModule, timeSpent.TotalSeconds.ToString());
        }

        var deviceOrientation = new MauiDeviceOrientationService();
        deviceOrientation.SetOrientationPortrait();

        try
        {
            await _viewModel.InitializeAsync();
        }
        catch(Exception ex)
        {
            Console.WriteLine($"Exception in LoadData: {ex.Message}");
        }

        Preferences.Set("IsIntroductionVisible", true);
        this.Loaded += TestPage_Loaded;

        machineCollection.ItemsSource = null;
        machineCollection.ItemsSource = _viewModel.MyMachines;
		if (_viewModel.Subscription.Label == _i18n.GetString2(LanguageKeys.cyvarix_subscription_basic_tile))
		{
			subscriptionImage.IsVisible = false;
		}

    }
    #endregion
}   
