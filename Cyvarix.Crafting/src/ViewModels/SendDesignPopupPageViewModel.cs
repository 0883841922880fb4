/*
 * Backs a modal popup for choosing a machine to send a design to. Initialize starts loading
 * machines from the API. Only machines that accept a design-load message with base64 VP3 data are
 * kept, and any failure leaves an empty list. Picking a machine closes the modal and returns it
 * under the key "Machine". GoBackCommand closes the modal without a result.
 */
using Cyvarix.Crafting.Services;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
namespace Cyvarix.Crafting.ViewModels
{
    public class SendDesignPopupPageViewModel : ViewModelBase
    {
        private readonly IApi _api;
        private readonly INavigationService _navigation;
        private ICollection<MachineDescription> _machines;

        public SendDesignPopupPageViewModel(IAnalytics analytics, INavigationService navigation, IApi api) : base(analytics)
        {
            _navigation = navigation;
            _api = api;
        }

        public override void Initialize()
        {
            // Not awaited, so Initialize returns before the list arrives; the Machines setter
            // raises a change notification once it does.
            RefreshMachinesAsync();
        }

        public ICollection<MachineDescription> Machines
        {
            get => _machines;
            private set => SetProperty(ref _machines, value);
        }

        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

        /// <summary>
        /// Lets the view reload the list, using the same filtering and failure handling.
        /// </summary>
        public IAsyncRelayCommand RefreshMachines => new AsyncRelayCommand(async () => await RefreshMachinesAsync());

        public IRelayCommand SelectMachine => new RelayCommand<MachineDescription>(OnSelectMachine);

        protected override string ScreenName => "send_design";

        private async Task OnGoBackCommand()
        {
            
            
            try
            {
                await _navigation.PopModalAsync();

            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
            }
        }

        private void OnSelectMachine(MachineDescription machine)
        {
            _navigation.PopModalAsync(new Dictionary<string, object>
            {
                { "Machine", machine }
            });
        }

        private async Task RefreshMachinesAsync()
        {
            try
            {
                var machines = await _api.GetMachinesAsync();
                
                // ToArray fixes the filtered result. A null API result would throw here and end up
                // as the empty list below.
                Machines = machines.Where(m => HasVp3LoadMessage(m.AcceptedMessages)).ToArray();

            }
            catch
            {
                // Any exception leaves an empty array rather than null, so bindings never see a
                // missing collection.
                Machines = Array.Empty<MachineDescription>();
            }
        }
        /// <summary>
        /// Returns false for a null list. The id match ignores case through ToLower, while the
        /// parameter string must match exactly.
        /// </summary>
        internal static bool HasVp3LoadMessage(List<AcceptedMachineMessage> message)
        {
           if (message != null)
           {
               return message.Any(x =>
                 x.Id.ToLower() == "load-embedded-design"
                 && x.Parameters != null
                 && x.Parameters.Contains("vp3-data-in-base64"));
           }
           return false;
        }
    }
}
