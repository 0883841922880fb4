/*
 * Swaps the machine list between two item templates from the page resources and styles the two
 * header toggles so that the active one is bold black and the other gray. It also holds event
 * handlers that put strings on the clipboard.
 */
using quasaBex.Monitor.Controls;
using quasaBex.Monitor.ViewModels;

namespace quasaBex.Monitor.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonitorPage : ContentPage
    {
        public MonitorPage()
        {
            InitializeComponent();

            // Runs before the click handlers are attached, so the list has a template and both
            // headers have a matching style from the start.
            SetNormalTemplate();
            ToggleHeaderN.Clicked += (_, _) => SetNormalTemplate();
            ToggleHeaderA.Clicked += (_, _) => SetAdvancedTemplate();
        }

        // ── Template switching ──

        private void SetNormalTemplate()
        {
            MachineList.ItemTemplate = (DataTemplate)Resources["NormalTemplate"];
            ToggleHeaderN.FontAttributes = FontAttributes.Bold;
            ToggleHeaderN.TextColor = Colors.Black;
            ToggleHeaderA.FontAttributes = FontAttributes.None;
            ToggleHeaderA.TextColor = Colors.Gray;
        }

        private void SetAdvancedTemplate()
        {
            // Mirrors SetNormalTemplate with the roles swapped. Both methods set all four header
            // properties, so repeated clicks on the same header leave the same state.
            MachineList.ItemTemplate = (DataTemplate)Resources["AdvancedTemplate"];
            ToggleHeaderA.FontAttributes = FontAttributes.Bold;
            ToggleHeaderA.TextColor = Colors.Black;
            ToggleHeaderN.FontAttributes = FontAttributes.None;
            ToggleHeaderN.TextColor = Colors.Gray;
        }

        // ── Event handlers ──

        private async void OnBuyInkClicked(object sender, EventArgs e)
            => await Clipboard.SetTextAsync("dummyink");

        private async void OnContactSupportClicked(object sender, EventArgs e)
            => await Clipboard.SetTextAsync("dummyph");

        private async void OnSearchTapped(object sender, EventArgs e)
            => await Task.Delay(100);

        /// <summary>
        /// Takes the URL string carried by the event and places it on the clipboard.
        /// </summary>
        private async void OnOpenInBrowserRequested(object sender, string url)
            => await Clipboard.SetTextAsync(url);

        private async void OnCopyToClipboardRequested(object sender, string text)
            => await Clipboard.SetTextAsync(text);
    }
}
