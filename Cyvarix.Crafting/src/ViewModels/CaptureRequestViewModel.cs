/*
 * Backs a modal that accepts or dismisses a capture request. OnNavigatedTo stores the requester id
 * passed under "KEY_CAPTURE". Accepting pops the modal with "CaptureAlertPopup" set to "success"
 * and that id under "KEY_CAPTURE", the key CaptureMatViewModel reads its requester id from.
 * Closing pops the modal with a placeholder entry.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Modals;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Services;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels
{
    public class CaptureRequestViewModel : BindableBaseEx, INavigationParameterReceiver
    {
        /// <summary>
        /// Stays empty when no "KEY_CAPTURE" parameter arrived, so accepting then returns an empty
        /// id.
        /// </summary>
        private string _requesterId = "";
        public ICommand ClosePopupCommand => new Command(OnClosePopup);
        public ICommand AcceptRequestCommand => new Command(OnAcceptRequest);
        public CaptureRequestViewModel(INavigationService navigation) : base(navigation)
        {
        }
        private void OnClosePopup()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;
            _navigation.PopModalAsync(new Dictionary<string, object> { { "", "" } });
        }

        private void OnAcceptRequest()
        {
            if (ClickHandler.Instance.IsDoubleClick())
                return;
            _navigation.PopModalAsync(new Dictionary<string, object> {
                { "CaptureAlertPopup", "success" },
                { "KEY_CAPTURE", _requesterId },
            });
        }
        Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string, object> parameters)
        {
            // A null dictionary is allowed here and leaves the id unchanged.
            if (parameters == null)
                return Task.CompletedTask;
            if (parameters.ContainsKey("KEY_CAPTURE"))
            {
                _requesterId = (string)parameters["KEY_CAPTURE"];
            }
            return Task.CompletedTask;
        }
    }
}
