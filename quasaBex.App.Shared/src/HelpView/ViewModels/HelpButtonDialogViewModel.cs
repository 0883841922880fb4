/*
 * Backs a help dialog page reached through navigation. OnNavigatedTo reads an id or an HTML page
 * name from the navigation parameters and builds the URL bound as WebViewSource. It picks the QA
 * or the regular help root from DownloadQAService.DownloadQA. The close command navigates back and
 * hands the previous page a result dictionary that marks the dialog finished. Debug properties
 * raise change notifications through ObservableObject.SetProperty.
 */
using System.Windows.Input;


using System.Globalization;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;
using Command = Microsoft.Maui.Controls.Command;
using quasaBex.App.Shared.Services;


namespace quasaBex.App.Shared.HelpView.ViewModels
{
    public class HelpButtonDialogViewModel : ObservableObject, INavigationParameterReceiver
    {
        private string _webViewSource = string.Empty;
        private readonly Microsoft.Maui.Storage.IPreferences _preferences;
        private readonly INavigationService _navigation;

        public string WebViewSource
        {
            get => _webViewSource;
            set { SetProperty(ref _webViewSource, value); }
        }
        

        public HelpButtonDialogViewModel(INavigationService navigation, Microsoft.Maui.Storage.IPreferences preferences)
        {
            _navigation = navigation;
            _preferences = preferences;
        }

        public ICommand CloseHelpButtonDialog => new Command(() => OnCloseHelpButtonDialog());
        public void OnNavigatedFrom(Dictionary<string, object> parameters)
        {
           
        }

        /// <summary>
        /// The lowercased two-letter ISO code of the current UI culture, read fresh on each access;
        /// for example de-DE gives "de".
        /// </summary>
        public string LangCode
        {
            get
            {
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
            }
        }

        public Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            string RootUrl()
            {
                if (!DownloadQAService.DownloadQA)
                {
                    return "https://softwarehelp.example/App";
                }
                else
                {
                    return "https://softwarehelp.example/qa/App";
                }

            }

            // The id form appends a query string: id "abc" under an en-US UI culture gives root +
            // "/?id=abc&lang=en". A missing or null value leaves the previous source untouched.
            if (parameters.TryGetValue(IdUrlKey, out string idUrl) && idUrl != null)
            {
                WebViewSource = RootUrl() + "/" + $"?id={idUrl}&lang={LangCode}";
            }
            // Runs after the id check, so when both keys are present the HTML page URL wins. For
            // example, "intro" becomes root + "/intro.html", with no language added.
            if (parameters.TryGetValue(HtmlUrlKey, out string htmlUrl) && htmlUrl != null)
            {
                WebViewSource = RootUrl() + $"/{htmlUrl}.html";
            }

            return Task.CompletedTask;
        }

        private static string HelpButtonDialogViewModelIsFinished => "HelpButtonDialogViewModelIsFinished";


        public static readonly string IdUrlKey = "HelpButtonDialogIdUrlKey";
        public static readonly string HtmlUrlKey = "HelpButtonDialogHtmlUrlKey";

        void OnCloseHelpButtonDialog()
        {

            // The back-navigation result uses this view model's type name as its key and the
            // finished marker string as its value.
            _navigation.NavigateBackAsync(new Dictionary<string, object>
            {
                {nameof(HelpButtonDialogViewModel),HelpButtonDialogViewModelIsFinished}
            });

        }


        private bool _isDebugTextVisible;
        public bool IsDebugTextVisible
        {
            get => _isDebugTextVisible;
            set => SetProperty(ref _isDebugTextVisible, value);
        }
        private string _debugText;
        public string DebugText
        {
            get => _debugText;
            set => SetProperty(ref _debugText, value);
        }
        public bool ShowDebugHelpUrl
        {
            get
            {

                // Always true, so nothing here switches off the debug URL display.
                return true;
            }

        }


    }
}
