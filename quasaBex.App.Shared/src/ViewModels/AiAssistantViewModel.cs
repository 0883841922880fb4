/*
 * Backs the AI assistant chat page. It loads the session token at construction and takes the
 * machine id, name and image from navigation parameters. On each send it posts the user's text and
 * the machine id to the AI API service, then appends both the user message and the reply to an
 * observable list for the view. Feedback on a reply is sent by its interaction id. Failures show
 * as toasts, which are suppressed while the app is flagged as in the background, and that flag
 * only changes on Windows through lifecycle strings from the weak reference messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using quasaBex.App.Shared.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Views.Toast;

namespace quasaBex.App.Shared.ViewModels
{
    /// <summary>
    /// One chat bubble. Identifier holds the interaction id of AI replies and stays null for user
    /// messages, and Date is the local short time string from when the message was added.
    /// </summary>
    public class ChatMessage
    {
        public string Text { get; set; }
        public bool IsUser { get; set; }
    public string Date { get; set; }
    public string Identifier {get; set; }
    }

    public partial class AiAssistantViewModel : ObservableObject, INavigationParameterReceiver
    {
        // The incoming messages (user and AI manually shown)
        public ObservableCollection<ChatMessage> Messages { get; } = new ObservableCollection<ChatMessage>();

        // Property for new user input
        [ObservableProperty]
        private string newMessage;
        public ICommand SendMessageCommand { get; }

    public readonly IAiApiService _aiApiService; // API service reference
        private readonly ISecureStorage _secureStorage;
        private IDataStorageService _dataStorageService;

         /// <summary>
         /// Starts empty and is filled asynchronously by InitConfigurations, which the constructor
         /// starts without awaiting.
         /// </summary>
         public string SessionToken = "";
         public string MachineID = "";
           private bool isWaitingForResponse;
        public bool IsWaitingForResponse
        {
            get => isWaitingForResponse;
            set => SetProperty(ref isWaitingForResponse, value);
        }

        [ObservableProperty]
        private int aiMessage = 1;

        private string _ToastMessage;

        public string ToastMessage
        {
            get => _ToastMessage;
            set => SetProperty(ref _ToastMessage, value);
        }
        private ToastType toastType;
        public ToastType ToastType
        {
            get => toastType;
            set => SetProperty(ref toastType, value);
        }

        //Machine-Specific Properties

        [ObservableProperty]
        public string machineName;

           [ObservableProperty]
        public string machineImage;


        public AiAssistantViewModel(IAiApiService aiApiService, ISecureStorage secureStorage, IDataStorageService dataStorageService)
        {
            _aiApiService = aiApiService;
             _secureStorage = secureStorage;
            _dataStorageService = dataStorageService;
            InitConfigurations();

            SendMessageCommand = new RelayCommand(SendMessageAsync);

        }

        public async Task SendFeedbackAsync(string type, string interactionID)
        {
              try{
                    // The raw response is parsed as JSON and its 'message' property is shown as a
                    // success toast; a parse failure or a missing property lands in the catch and
                    // shows the generic error toast.
                    string feedbackResponse = await _aiApiService.SendFeedbackAsync(interactionID, type, SessionToken);
                  Console.WriteLine(feedbackResponse);
                  using JsonDocument doc = JsonDocument.Parse(feedbackResponse);
                      string feedback = doc.RootElement.GetProperty("message").GetString();
                   ShowToast(feedback, ToastType.Success);


                 }catch(Exception ex){
                  Console.WriteLine("Feedback failed: " + ex.Message);
                  ShowToast("Request failed. Please try again later.", ToastType.Error);
                 }
        }

        /// <summary>
        /// On Mac Catalyst and iOS the token comes from the data storage service, and elsewhere
        /// from secure storage; an empty result leaves the current token unchanged.
        /// </summary>
        private async void InitConfigurations()
        {
            string tempToken;
            if(DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.iOS) ){
             tempToken = _dataStorageService.GetData("SessionToken");
            }else{
             tempToken = await _secureStorage.GetAsync("SessionToken");
            }

             if (!string.IsNullOrEmpty(tempToken)) {
                SessionToken = tempToken;
             }

        }

        public async void SendMessageAsync()
        {

             // Without internet access the input is kept and nothing is added to the list.
             if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
                ShowToast("No Internet Access", ToastType.Error);
                return;
             }

            // The input field is cleared before the whitespace check, so whitespace-only input is
            // discarded without sending anything.
            var messageToSend = NewMessage;
            NewMessage = string.Empty;  // Text-Eingabe zurücksetzen

            if (!string.IsNullOrWhiteSpace(messageToSend))
            {
                IsWaitingForResponse = true;

                // Add user message
                Messages.Add(new ChatMessage { Text = messageToSend, IsUser = true, Date = DateTime.Now.ToShortTimeString()  });
                AiMessage += 1;

                 try
                    {
                        var request = new AiRequest { 
                        Query = messageToSend,
                        MachineId = MachineID
                        };

                        // The reply's interaction_id is stored on the message so that
                        // SendFeedbackAsync can later reference it.
                        var response = await _aiApiService.GetAiResponseAsync(request, SessionToken);
                        Messages.Add(new ChatMessage { Text = response.Response, IsUser = false, Date = DateTime.Now.ToShortTimeString(), Identifier = response.interaction_id });
                        Console.WriteLine("Out is " + response.Response);
                        AiMessage += 1;

                    }catch (Exception ex)
                    {
                        IsWaitingForResponse = false;
                         ShowToast("Request failed. Please try again later.", ToastType.Error);
                         Console.WriteLine("Unexpected error: " + ex.Message);

                    }
                    finally
                    {
                        // Clearing the waiting flag here covers both the success path and the
                        // failure path.
                        IsWaitingForResponse = false;

                    }
            }
        }

        public void ShowToast(string message, ToastType toastType){
                // Toasts are dropped, not queued, while IsInBackground is true.
                if(!IsInBackground)
               ToastService.ShowToastMessage(message, toastType);
        }

        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {

          // Each key is optional, and a missing key leaves the previous value, so a reused
          // instance can keep values from an earlier navigation.
          if (parameters.TryGetValue<string>("MachineID", out var machineID))
                    {
                        MachineID = machineID;
                    }

                 if (parameters.TryGetValue<string>("MachineName", out var machineName))
          {
                MachineName = machineName;
          }

            if (parameters.TryGetValue<string>("MachineImage", out var machineImage))
                {
                MachineImage = machineImage;
            }


           await Task.CompletedTask;
        }

          public bool IsInBackground = false;

         public void RegisterAppForOnResumeOnpauseEvents()
        {
            try
            {
                // This instance is registered as a recipient with the messenger's weak references;
                // only the 'AppResumed' and 'AppOnSleep' strings are handled, and any other string
                // is ignored.
                WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
                {
                    switch (message)
                    {
                        case "AppResumed":

                           // On resume the flag is cleared after a 50 ms delay, and only on
                           // Windows; on other platforms IsInBackground keeps its value.
                           if(DeviceInfo.Platform == DevicePlatform.WinUI){
                               await Task.Delay(50);
                               IsInBackground = false;
                           }

                            break;
                        case "AppOnSleep":

                           if(DeviceInfo.Platform == DevicePlatform.WinUI){
                              IsInBackground = true;
                           }
                            break;

                    }
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
}
}
