/*
 * Drives a success popup shown through the Mopups pre-baked popup service. GenerateVM builds an
 * instance on the service's shared instance. GeneratePopup copies Title, Message and Name out of
 * the caller's parameter dictionary and then pushes the page, returning the dictionary the service
 * hands back for it. GoBackCommand closes the page through SafeCloseModal from the base class.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Mopups.Interfaces;
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels
{
    public class SuccessPopupPageViewModel : ViewModelPopupBase
    {
        private MachineDescription _machine;
        private string _message;
        private string _name;
        private string _title;

        public SuccessPopupPageViewModel(IPreBakedMopupService popupService)
            : base(popupService)
        {
        }

        public MachineDescription Machine
        {
            get => _machine;
            // The setters are private and go through the popup base's SetProperty, so bindings are
            // notified only when a value actually changes.
            private set => SetProperty(ref _machine, value);
        }

        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        public string Name
        {
            get => _name;
            private set => SetProperty(ref _name, value);
        }

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public IRelayCommand GoBackCommand => new RelayCommand(OnGoBackCommand);

        private void OnGoBackCommand()
        {
            SafeCloseModal<SuccessPopupPage>();
        }


        private void Initialize(Dictionary<string, object> parameters)
        {
            Title = parameters.GetValue<string>("Title");
            Message = parameters.GetValue<string>("Message");
            // The name of a "Machine" entry wins. If that lookup yields null, or the machine's
            // name is null, the plain "Name" entry is used instead.
            Name = parameters.GetValue<MachineDescription>("Machine")?.name ?? parameters.GetValue<string>("Name");
        }


        public static SuccessPopupPageViewModel GenerateVM()
        {
            return new SuccessPopupPageViewModel(PreBakedMopupService.GetInstance());
        }

        public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
        {
            return await GeneratePopup<SuccessPopupPage>(propertyDictionary);
        }

        /// <summary>
        /// The generic form lets any popup page with a parameterless constructor that implements
        /// IGenericViewModel for this view model reuse the same logic.
        /// </summary>
        public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(
            Dictionary<string, object> parameters)
            where TPopupPage : PopupPage, IGenericViewModel<SuccessPopupPageViewModel>, new()
        {
            // The properties are filled before the push, so the page binds to values that are
            // already set.
            Initialize(parameters);

            return await PreBakedMopupService.GetInstance().PushAsync<SuccessPopupPageViewModel, TPopupPage, Dictionary<string, object>>(this);
        }
    }
}
