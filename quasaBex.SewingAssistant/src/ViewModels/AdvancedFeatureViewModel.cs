using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.Views;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.ViewModels
{
    /// <summary>Represents the advanced feature view model is being used on Project Category View and Projects View.
    /// This is inheriting from the ViewModelBase.</summary>
    /// <seealso cref="ViewModelBase" />
    public partial class AdvancedFeatureViewModel : ViewModelBase
    {
        #region VARIABLES
        [ObservableProperty]
        private bool _loadingCollectionEnabled = true;

        [ObservableProperty]
        private bool _collectionEnabled;

        [ObservableProperty]
        private AdvancedFeature _currentAdvancedFeature;

        [ObservableProperty]
        private string _projectHeading = "";

        /// <summary>Occurs when Project Category is Loaded.
        /// Initialise a list of Project Category[] used to Display the List in Project Category View</summary>
        /// <value>The project category list in the ProjectCategoryView.xaml is <see cref="AdvancedFeatureList"/>.
        /// Type is <see cref="ObservableRangeCollection{ProjectCategory}"/>.</value>
        public ObservableRangeCollection<ProjectCategory> ProjectCategories { get; set; } = new ObservableRangeCollection<ProjectCategory>();

        /// <summary>Occurs when Project Category Item is Clicked.
        /// Initialise a list of Project Details[] used to Display the List in Project Details View</summary>
        /// <value>The learning step list in the ProjectCategoryDetailsView.xaml is <see cref="AdvancedDetailsList"/>.
        /// Type is <see cref="ObservableRangeCollection{ProjectDetails}"/>.</value>
        public ObservableRangeCollection<ProjectDetails> LearningSteps { get; set; } = new ObservableRangeCollection<ProjectDetails>();

        [ObservableProperty]
        private int categoryCount = 1;

        [ObservableProperty]
        private string _carouselPageNo;

        [ObservableProperty]
        private bool _prevButtonEnabled;

        [ObservableProperty]
        private bool _nextButtonEnabled;

        [ObservableProperty]
        private bool _isProgressIndicatorVisible;

        [ObservableProperty]
        private int _carouselPosition;

        [ObservableProperty]
        private ProjectDetails _selectedProjectDetails;

        [ObservableProperty]
        private ProjectCategory _selectedProjectCategory;

        private int carouselCount;
        private readonly IAdvancedFeatureRepository _advancedFeatureRepository;
        private bool navigatingBackFromVideo;
        #endregion

        /// <summary>Initializes a new instance of the <see cref="AdvancedFeatureViewModel" /> class.</summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="analytics">The analytics.</param>
        /// <param name="advancedFeatureRepository">The advanced feature repository.</param>
        public AdvancedFeatureViewModel(INavigationService navigationService, ISettingsService settingsService,
            IAnalytics analytics, IAdvancedFeatureRepository advancedFeatureRepository) : base(analytics, navigationService)
        {
            _advancedFeatureRepository = advancedFeatureRepository;
        }

        /// <summary>
        /// Loads the category list for one machine and selects the first category. Returns 1
        /// without reloading while navigatingBackFromVideo is set, 0 when no category qualifies,
        /// otherwise the category count.
        /// </summary>
        public async Task<int> LoadAdvancedFeature(string machineId)
        {
            // navigatingBackFromVideo is set in VideoTapped and cleared here, so only the first
            // call after a video has been opened returns early with the existing list.
            if (navigatingBackFromVideo)
            {
                navigatingBackFromVideo = false;
                return 1;
            }
            LoadingCollectionEnabled = true;
            CollectionEnabled = false;
            // The list is cleared before the fetch, so on the empty result below the screen keeps
            // an empty list.
            ProjectCategories.Clear();
            var response = await _advancedFeatureRepository.GetCategoryListByMachineID(machineId);
            var categoryList = new List<ProjectCategory>();
            foreach (var category in response)
            {
                // Entries without a count or with a null or empty category name are dropped. The
                // category name is used as both the ID and the display name.
                if (category.Count.HasValue && !string.IsNullOrEmpty(category.Category))
                {
                    categoryList.Add(new ProjectCategory()
                    {
                        MachineID = machineId,
                        CategoryID = category.Category,
                        Name = category.Category,
                        FilteredProjectCount = category.Count.Value
                    });
                }
            }
            if (categoryList.Count == 0)
            {
                LoadingCollectionEnabled = false;
                CollectionEnabled = true;
                return 0;
            }
            // Replace the contents in one step rather than adding one at a time, so the bound list
            // is updated in a single pass.
            ProjectCategories.ReplaceRange(categoryList);
            CategoryCount = ProjectCategories.Count;
            // Setting this runs OnSelectedProjectCategoryChanged, which already marks the new
            // category as selected.
            SelectedProjectCategory = ProjectCategories.First();
            SelectedProjectCategory.IsSelected = true;
            LoadingCollectionEnabled = false;
            CollectionEnabled = true;
            return ProjectCategories.Count;
        }

        /// <summary>
        /// Loads one feature's learning steps and resets the carousel to the first page. Returns
        /// the step count, or 0 when the feature is not found.
        /// </summary>
        public async Task<int> LoadProjectDetails(string advancedFeatureID)
        {
            LoadingCollectionEnabled = true;
            var response = await _advancedFeatureRepository.GetAdvancedFeatureByID(advancedFeatureID);
            // When the lookup fails, the previous steps, heading and page number stay as they
            // were.
            if (response == null)
            {
                LoadingCollectionEnabled = false;
                CollectionEnabled = true;
                return 0;
            }
            LearningSteps.Clear();
            CurrentAdvancedFeature = response;
            ProjectHeading = response.Name;
            // Steps holds a JSON array of step objects. A JSON null gives a null list, which is
            // treated as zero steps.
            var learningStepsList = JsonConvert.DeserializeObject<List<ProjectDetails>>(CurrentAdvancedFeature.Steps);
            if (learningStepsList != null && learningStepsList.Count > 0)
            {
                LearningSteps.AddRange(learningStepsList, NotifyCollectionChangedAction.Add);
                SelectedProjectDetails = LearningSteps.First();
            }
            CarouselPosition = 0;
            // Cached so that GoToNext and GoToPrevious can check bounds without reading
            // LearningSteps.
            carouselCount = learningStepsList != null ? learningStepsList.Count : 0;
            // The page label always starts at 01. For example, 3 steps show "01 / 03" and no steps
            // show "01 / 00".
            CarouselPageNo = (1).ToString("D2") + " / " + carouselCount.ToString("D2");
            IsProgressIndicatorVisible = carouselCount > 1;
            // The next button is enabled only when there is a later page. PrevButtonEnabled is not
            // reset here, so it keeps whatever value the last navigation left.
            NextButtonEnabled = carouselCount > 1;
            LoadingCollectionEnabled = false;
            return carouselCount;
        }

        [RelayCommand]
        public void GoToNext()
        {
            // Does nothing on the last page, so repeated taps cannot step past the end of
            // LearningSteps.
            if (CarouselPosition < carouselCount - 1)
            {
                // The position is incremented before it is used as the index, so the step shown
                // and CarouselPosition stay in step.
                SelectedProjectDetails = LearningSteps[++CarouselPosition];
                // The label is 1-based while the position is 0-based. For example, position 1 of 3
                // shows "02 / 03".
                CarouselPageNo = (CarouselPosition + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
                PrevButtonEnabled = true;
                if (CarouselPosition < carouselCount - 1)
                {
                    NextButtonEnabled = true;
                }
                if (CarouselPosition == carouselCount - 1)
                {
                    NextButtonEnabled = false;
                }
            }
        }

        [RelayCommand]
        public void GoToPrevious()
        {
            // Does nothing on the first page, so the index never goes below 0.
            if (CarouselPosition > 0)
            {
                SelectedProjectDetails = LearningSteps[--CarouselPosition];
                CarouselPageNo = (CarouselPosition + 1).ToString("D2") + " / " + carouselCount.ToString("D2");
                PrevButtonEnabled = true;
                if (CarouselPosition < carouselCount - 1)
                {
                    NextButtonEnabled = true;
                }
                // After stepping back to position 0, this turns off the previous button that was
                // enabled just above.
                if (CarouselPosition == 0)
                {
                    PrevButtonEnabled = false;
                }
            }
        }

        [RelayCommand]
        private async Task VideoTapped(string videoUrl)
        {
            if (videoUrl != null)
            {
                // Set before pushing the video page, so that the next LoadAdvancedFeature call
                // keeps the current list instead of reloading.
                navigatingBackFromVideo = true;
                await Shell.Current.Navigation.PushAsync(new MediaView(videoUrl, true, true, false));
            }
        }

        /// <summary>
        /// Keeps IsSelected true only on the currently selected category, clearing it on the one
        /// that was selected before.
        /// </summary>
        partial void OnSelectedProjectCategoryChanged(ProjectCategory oldValue, ProjectCategory newValue)
        {
            if (oldValue != null)
            {
                oldValue.IsSelected = false;
            }
            if (newValue != null)
            {
                newValue.IsSelected = true;
            }
        }
    }
}
