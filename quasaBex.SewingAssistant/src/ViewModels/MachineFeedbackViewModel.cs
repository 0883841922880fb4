/*
 * Collects a sewing machine brand and model from a form and sends them, with the stored user's
 * details, as a support request asking for that machine to be added. SubmitRequest clears the
 * three error properties and runs Validate. It then reads the user from the settings service and
 * posts the request through the API service. On success it shows a green snackbar and navigates
 * back; otherwise it puts a message in Error. The Close command only navigates back.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using CancellationToken = System.Threading.CancellationToken;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class MachineFeedbackViewModel : ViewModelBase
    {
        /// <summary>
        /// ObservableProperty generates the public Brand, Model and error properties with change
        /// notification, so the form fields and error labels bind to them.
        /// </summary>
        [ObservableProperty] private string brand = string.Empty;
        [ObservableProperty] private string model = string.Empty;
        /// <summary>
        /// A non-empty value is the message shown for the form or for one field; submitting resets
        /// all three to empty.
        /// </summary>
        [ObservableProperty] private string error = null!;
        [ObservableProperty] private string brandError = null!;
        [ObservableProperty] private string modelError = null!;

        private readonly INavigationService _navigationService;
        private readonly ISettingsService _settingsService;
        private readonly IZalvavikApiServices _sewnetApiServices;
        public ICommand Submit => new AsyncRelayCommand(SubmitRequest);
        public ICommand Close => new AsyncRelayCommand(CloseSheet);
        public MachineFeedbackViewModel(IAnalytics analytics, INavigationService navigationService, ISettingsService settingsService, IZalvavikApiServices sewnetApiServices) : base(analytics, navigationService)
        {
            _navigationService = navigationService;
            _settingsService = settingsService;
            _sewnetApiServices = sewnetApiServices;
        }

        public async Task SubmitRequest()
        {
            // Errors from an earlier attempt are cleared first, so a field that is now filled no
            // longer shows "Required".
            BrandError = string.Empty;
            ModelError = string.Empty;
            Error = string.Empty;
            // For example, Brand "X" with an empty Model sets ModelError to "Required" and returns
            // false, so only the summary error is set and nothing is read or sent.
            bool isValid = Validate();
            if (!isValid)
            {
                Error = "Please review the required fields before continuing";
                return;
            }
            // Without a stored user there is no email or name to send, so the request is skipped
            // and the generic error is shown.
            var userData = _settingsService.GetUserModel();

            if (userData != null)
            {
                // The brand and model are joined by a hyphen in the message, so "A" and "B" give
                // "A-B"; a missing phone number becomes an empty string.
                var Support = new SupportRequest
                {
                    SupportEmail = "appfeedback@support.example",
                    Email = userData?.Email ?? string.Empty,
                    Message = $"I hope this message finds you well. My name is {userData?.FirstName}, and I would like to request the addition of the {Brand}-{Model} machine to the quasaBex application for my use. \n Thank you for considering my request. I look forward to your response.",
                    Name = userData?.FirstName + " " + userData?.LastName,
                    Phone = userData?.PhoneNumber?.ToString() ?? string.Empty,
                };
                // Only a true result counts as success; the snackbar is started before navigating
                // back and is not awaited.
                if (await _sewnetApiServices.SendSupportRequestAsync(Support))
                {
                    ShowSuccessSnackbar();
                    await _navigationService.GoBackAsync();
                }
                else
                {
                    Error = "Something went wrong.Please try again later";
                }
            }
            else
            {
                Error = "Something went wrong.Please try again later";
            }
        }
        bool Validate()
        {
            bool isValid = true;
            // Only null and empty are rejected, so a value of spaces passes.
            if (Brand == null || Brand == string.Empty)
            {
                BrandError = "Required";
                isValid = false;
            }
            if (Model == null || Model == string.Empty)
            {
                ModelError = "Required";
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// The snackbar has no action button and shows for three seconds; its token is not
        /// cancelled here, so the duration alone ends it.
        /// </summary>
        private static async void ShowSuccessSnackbar()
        {
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            var snackbarOptions = new SnackbarOptions
            {
                BackgroundColor = Colors.Green,
                TextColor = Colors.White,
                CornerRadius = new CornerRadius(10),
            };

            string requestMessageText = "Request Registered Successfully ";
            TimeSpan duration = TimeSpan.FromSeconds(3);
            var snackbar = Snackbar.Make(requestMessageText, actionButtonText: string.Empty, duration: duration, visualOptions: snackbarOptions);
            await snackbar.Show(cancellationTokenSource.Token);
        }

        public async Task CloseSheet()
        {
            // Leaves the sheet without validating or sending anything.
            await _navigationService.GoBackAsync();
        }
    }
}
