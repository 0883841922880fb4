/*
 * Drives a modal carousel that steps through the learning items of a machine and marks each item
 * it shows as completed. InitializeProperties reads the navigation parameters captured in the
 * constructor, loads the items if the list is empty, and moves to the requested index.
 * CarouselPosition and CarouselPositionIos hold the index separately, and the next and previous
 * commands step both of them. Each index change refreshes the heading, item number, page label and
 * button states, then records completion for the item shown. The done and back commands close the
 * modal.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using CommunityToolkit.Mvvm.DependencyInjection;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant.Services;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class LearnCarouselViewModel : ViewModelBase
    {
        private readonly ILearningRepository _learningRepository;
        private readonly ISettingsService _settingsService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Has one slot, so only one done action can close the modal at a time.
        /// </summary>
        private SemaphoreSlim doneBtnSemaphoreSlim = new SemaphoreSlim(1, 1);
        public ObservableRangeCollection<Learning> LearnCarouselItems { get; set; } = new ObservableRangeCollection<Learning>();
        /// <summary>
        /// Stays null until InitializeProperties runs. Comparisons against null are false, so
        /// before that the next command cannot move either index.
        /// </summary>
        private int? carouselCount;
        [ObservableProperty]
        private string _carouselHeading;
        [ObservableProperty]
        private int _carouselItemNo;
        [ObservableProperty]
        private int _carouselPosition;
        [ObservableProperty]
        private int _carouselPositionIos = -1;
        [ObservableProperty]
        private bool _prevLessonEnabled;
        [ObservableProperty]
        private bool _nextButtonVisible = true;
        [ObservableProperty]
        private string _carouselPageNo;
        private Dictionary<string, object>? _navigationparams;

        public LearnCarouselViewModel(INavigationService navigationService, ILearningRepository learningRepository,
                 ISettingsService settingsService, IAnalytics analytics)
                 : base(analytics, navigationService)
        {
            _learningRepository = learningRepository;
            _settingsService = settingsService;
            _navigationService = navigationService;
            // Taken once at construction, so every later InitializeProperties call uses these same
            // parameters.
            _navigationparams = _navigationService.GetParameters();
        }
        /// <summary>
        /// Setting a position property runs its change handler synchronously. This flag makes a
        /// next or previous request that arrives during that work return without doing anything.
        /// </summary>
        private bool _isCarousalPositionChanging = false;

        private async Task UpdateCompletionStatus(string learnId)
        {
            await _learningRepository.UpdateCompletionStatus(_settingsService.SelectedMachineId, learnId, true);
        }
        #region relaycommands

        [RelayCommand]
        void GoToNextLesson()
        {
            if (_isCarousalPositionChanging)
                return;

            _isCarousalPositionChanging = true;

            // With 5 items, index 3 moves to 4, and index 4 stays put.
            if (CarouselPosition < carouselCount - 1)
            {
                CarouselPosition++;
            }
            if (CarouselPositionIos < carouselCount - 1)
            {
                CarouselPositionIos++;
            }
            _isCarousalPositionChanging = false;
        }

        [RelayCommand]
        void GoToPreviousLesson()
        {
            if (_isCarousalPositionChanging)
                return;

            _isCarousalPositionChanging = true;

            if (CarouselPosition > 0)
                CarouselPosition--;

            if (CarouselPositionIos > 0)
                CarouselPositionIos--;

            _isCarousalPositionChanging = false;
        }

        [RelayCommand]
        async Task LearningDoneAsync()
        {
            // A tap that arrives while the slot is held is dropped rather than queued.
            if (doneBtnSemaphoreSlim.CurrentCount == 0)
                return;
            await doneBtnSemaphoreSlim.WaitAsync();
       
            try
            {
                await _navigationService.PopModalAsync();
            }
            finally
            {
                doneBtnSemaphoreSlim.Release();
            }
        }

        [RelayCommand]
        public async Task GoBackAsync()
        {
            await _navigationService.PopModalAsync();
        }
        #endregion
        public async Task InitializeProperties()
        {
            var parameters = _navigationparams;
            if (parameters == null)
                return;

            int selectedCarouselPosition;
            // The items load only when the list is empty, so calling this again reuses the list
            // already loaded.
            if (LearnCarouselItems.Count == 0)
            {
                LearnCarouselItems.AddRange(await _learningRepository.GetLearningByMachineID((string)parameters["selectedMachineId"]), System.Collections.Specialized.NotifyCollectionChangedAction.Add);
            }
            // Both keys must be present, and this one must hold a boxed int, or the indexer or the
            // cast throws.
            selectedCarouselPosition = (int)parameters["selectedCarouselPosition"];

            carouselCount = LearnCarouselItems.Count;
            // With index 2 and 12 items, this gives "03 / 12".
            CarouselPageNo = (selectedCarouselPosition + 1).ToString("D2") + @" / " + carouselCount?.ToString("D2");
            CarouselHeading = LearnCarouselItems[selectedCarouselPosition].Name;
            CarouselItemNo = LearnCarouselItems[selectedCarouselPosition].LearnItemNumber;
            CarouselPosition = selectedCarouselPosition;
            CarouselPositionIos = selectedCarouselPosition;
            // Not awaited, so this method can finish before the completion update does.
            UpdateCompletionStatus(LearnCarouselItems.ElementAt(selectedCarouselPosition).ID);  
        }

        /// <summary>
        /// Also runs when the view changes the index directly, not only through the commands. The
        /// value must lie within the loaded items, or the indexer throws.
        /// </summary>
        partial void OnCarouselPositionIosChanged(int value)
        {
            CarouselPageNo = (value + 1).ToString("D2") + @" / " + carouselCount?.ToString("D2");
            CarouselHeading = LearnCarouselItems[value].Name;
            CarouselItemNo = LearnCarouselItems[value].LearnItemNumber;
            PrevLessonEnabled = true;

            // With 5 items, index 4 hides next, and index 0 disables previous. Any other index
            // shows next and enables previous.
            if (value < carouselCount - 1)
                NextButtonVisible = true;

            if (value == 0)
                PrevLessonEnabled = false;

            if (value == carouselCount - 1)
                NextButtonVisible = false;

            UpdateCompletionStatus(LearnCarouselItems.ElementAt(value).ID);
        }

        /// <summary>
        /// Applies the same refresh and completion update as the iOS handler, keyed on the other
        /// index property.
        /// </summary>
        partial void OnCarouselPositionChanged(int value)
        {
            CarouselPageNo = (value + 1).ToString("D2") + @" / " + carouselCount?.ToString("D2");
            CarouselHeading = LearnCarouselItems[value].Name;
            CarouselItemNo = LearnCarouselItems[value].LearnItemNumber;
            PrevLessonEnabled = true;

            if (value < carouselCount - 1)
                NextButtonVisible = true;

            if (value == 0)
                PrevLessonEnabled = false;

            if (value == carouselCount - 1)
                NextButtonVisible = false;

            UpdateCompletionStatus(LearnCarouselItems.ElementAt(value).ID);
        }


    }

}
