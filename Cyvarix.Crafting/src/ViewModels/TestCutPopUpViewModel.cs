/*
 * Runs a popup where the user picks one of four corners for a test cut. ButtonState pairs a corner
 * name with an observable active flag. SetButtonActive marks the matching corner active and clears
 * the others. OK closes the popup and returns selectedLabel under "SelectedCell", while the other
 * close paths return no dictionary. GenerateVM gets navigation from the running app's service
 * container. GeneratePopup applies the optional properties before pushing the page.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Cyvarix.Crafting.Views.SendToCutter;
using Mopups.Interfaces;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.Logging;
using System.Windows.Input;
using Mopups.Services;


namespace Cyvarix.Crafting.ViewModels
{
    /// <summary>
    /// IsActive raises change notification so the view can restyle a corner when it toggles. Name
    /// is a plain property and does not notify.
    /// </summary>
    public class ButtonState : ObservableObject
    {
        private bool _isActive = false;

        public string? Name { get; set; }

        public bool IsActive
        {
            get => _isActive;
            set =>
                SetProperty(ref _isActive, value);
        }
    }

    public class TestCutPopUpViewModel : ViewModelPopupBase
    {
        private readonly INavigationService _navigation;
        /// <summary>
        /// The four names set here are what SetButtonActive matches its argument against.
        /// </summary>
        public ObservableCollection<ButtonState> Buttons { get; set; }

        public string selectedLabel = "";
        public TestCutPopUpViewModel(INavigationService navigation, IPreBakedMopupService popupService) : base(popupService)
        {
            _navigation = navigation;
            Buttons = new ObservableCollection<ButtonState>
            {
                new ButtonState() { Name = "TopLeft", IsActive = false },
                new ButtonState() { Name = "TopRight", IsActive = false },
                new ButtonState() { Name = "BottomLeft", IsActive = false },
                new ButtonState() { Name = "BottomRight", IsActive = false }
            };
            var parameters = navigation.GetParameters();
            CloseCommand = new AsyncRelayCommand(ClosePopup);
            ApplyCommand = new AsyncRelayCommand(ApplyTestCut);
            // The corner name arrives as the command parameter and is passed straight to
            // SetButtonActive.
            SetButtonActiveCommand = new RelayCommand<string>(SetButtonActive);
        }

        public AsyncRelayCommand CloseCommand { get; }
        public AsyncRelayCommand ApplyCommand { get; }
        public RelayCommand<string> SetButtonActiveCommand { get; }

        /// <summary>
        /// Each read of these properties builds a new Command.
        /// </summary>
        public ICommand? BtnCancel => new Command(OnCancel); // close popup
        public ICommand? BtnOk => new Command(OnOkAction);

        void OnCancel()
        {
            SafeCloseModal<TestCutPopUp>();
        }

        void OnOkAction()
        {
            // OnOkAction is the only close path here that passes a result dictionary.
            // selectedLabel starts as an empty string.
            SafeCloseModal<TestCutPopUp>(new Dictionary<string, object>
            {
                { "SelectedCell", selectedLabel },
            });
        }

        /// <summary>
        /// Every button is reassigned, so at most one stays active. For example, "topleft" matches
        /// "TopLeft" because both sides are lowercased. A name that matches no corner leaves all
        /// four inactive, and a null argument throws.
        /// </summary>
        public void SetButtonActive(string buttonName)
        {

            foreach (var button in Buttons)
            {

                button.IsActive = button.Name.ToLower() == buttonName.ToLower();
            }
        }

        /// <summary>
        /// ClosePopup and ApplyTestCut both close through SafeCloseModal without a result
        /// dictionary.
        /// </summary>
        private async Task ClosePopup()
        {
            SafeCloseModal<TestCutPopUp>();
        }
        private async Task ApplyTestCut()
        {
            SafeCloseModal<TestCutPopUp>();
        }

        // Usage is : TestCutPopUpViewModel.GenerateVM().GeneratePopup(propertyDictionary);
        public static TestCutPopUpViewModel GenerateVM()
        {
            // This needs Application.Current and its handler's MAUI context to exist, so it only
            // works once the app is running.
            return new TestCutPopUpViewModel(Application.Current.Handler.MauiContext.Services.GetService<INavigationService>(), PreBakedMopupService.GetInstance());
        }

        // This should be the default method used in most cases
        public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
        {
            return await GeneratePopup<TestCutPopUp>(propertyDictionary);
        }

        // This method can be used with other views
        public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : PopupPage, IGenericViewModel<TestCutPopUpViewModel>, new()
        {
            // The base class applies the optional properties before the page is pushed, so the
            // page sees them when it binds.
            InitialiseOptionalProperties(optionalProperties);

            return await PreBakedMopupService.GetInstance().PushAsync<TestCutPopUpViewModel, TPopupPage, Dictionary<string, object>>(this);
        }
    }
}
