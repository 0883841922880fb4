/*
 * Backs a modal popup that asks for a design name. The view binds Name; SelectName closes the
 * modal and hands back the current name under the key "name". GoBackCommand closes the modal
 * without returning anything.
 */
using Cyvarix.Crafting.Services;
using System;
using System.Collections.Generic;

namespace Cyvarix.Crafting.ViewModels
{
    using CommunityToolkit.Mvvm.Input;
    using quasaBex.App.Shared.Services;
    using System.Threading.Tasks;

    public class SaveDesignPopupPageViewModel : ViewModelBase
    {
        private readonly INavigationService _navigation;
        private string _name;

        public SaveDesignPopupPageViewModel(IAnalytics analytics, INavigationService navigation) : base(analytics)
        {
            _navigation = navigation;
        }


        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// A new command object is created on every read of this property.
        /// </summary>
        public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);

        public IRelayCommand SelectName => new RelayCommand(OnSelectName);

        protected override string ScreenName => "save_design";

        private async Task OnGoBackCommand()
        {
            try
            {
                // Closes the modal without passing a result.
                await _navigation.PopModalAsync();
            }
            catch (Exception e)
            {
                // Any error while closing is written to the console and not rethrown.
                Console.WriteLine("Exception in OnNavigatedTo " + e.Message);
            }
        }

        private void OnSelectName()
        {
            // The pop is started but not awaited. The result dictionary takes the backing field's
            // value at the moment of selection.
            _navigation.PopModalAsync(new Dictionary<string, object>
            {
                { "name", _name }
            });
        }
    }
}
