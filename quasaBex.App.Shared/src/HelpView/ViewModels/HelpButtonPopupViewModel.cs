/*
 * Drives a Mopups help popup that shows a help web page with a configurable close button. A caller
 * builds the view model with GenerateVM and then calls GeneratePopup. GeneratePopup first runs
 * Initialize on the option dictionary to set WebViewSource, ButtonText and ButtonBackgroundColor.
 * Only then does it push the popup page through the shared PreBakedMopupService instance and
 * return the dictionary that the push yields. URL building matches the dialog view model: a QA or
 * regular help root, then an id query or an HTML page. The close command dismisses the
 * HelpButtonPopup modal.
 */
using Mopups.PreBaked.Services;
using System.Windows.Input;


using System.Globalization;
using System.Threading.Tasks;

using CommunityToolkit.Mvvm.ComponentModel;
using System.Runtime.CompilerServices;
using Command = Microsoft.Maui.Controls.Command;
using quasaBex.App.Shared.Services;

using quasaBex.App.Shared.HelpView.Views.Modals;
using Mopups.PreBaked.Interfaces;
using Mopups.Interfaces;


using Mopups.Pages;
using Microsoft.Maui.Graphics;

namespace quasaBex.App.Shared.HelpView.ViewModels
{
    public class HelpButtonPopupViewModel : ViewModelPopupBase
    {

        /// <summary>
        /// These key strings equal the dialog view model's keys, so the same parameter dictionary
        /// can feed either the dialog or the popup.
        /// </summary>
        public static readonly string IdUrlKey = "HelpButtonDialogIdUrlKey";
        public static readonly string HtmlUrlKey = "HelpButtonDialogHtmlUrlKey";
        public static readonly string ButtonTextKey = "ButtonText";
        public static readonly string ButtonColorKey = "ButtonColor";
        private string _webViewSource = string.Empty;
        private readonly Microsoft.Maui.Storage.IPreferences _preferences;

        public string WebViewSource
        {
            get => _webViewSource;
            set { SetProperty(ref _webViewSource, value); }
        }

        /// <summary>
        /// These defaults stay in place unless Initialize finds a non-null override under
        /// ButtonTextKey or ButtonColorKey.
        /// </summary>
        private string _buttonText = "OK";
        public string ButtonText
        {
            get => _buttonText;
            set { SetProperty(ref _buttonText, value); }
        }

        private Microsoft.Maui.Graphics.Color _buttonBackgroundColor = Color.FromArgb("#397297");
        public Microsoft.Maui.Graphics.Color ButtonBackgroundColor
        {
            get => _buttonBackgroundColor;
            set { SetProperty(ref _buttonBackgroundColor, value); }
        }

        public HelpButtonPopupViewModel(IPreBakedMopupService popupService, Microsoft.Maui.Storage.IPreferences preferences) : base(popupService)
        {
            _preferences = preferences;
        }

        public ICommand CloseHelpButtonDialog => new Command(() => OnCloseHelpButtonDialog());

        public string LangCode
        {
            get
            {
                return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
            }
        }

        public void Initialize(Dictionary<string, object> parameters)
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

            // An id "abc" under an English UI culture produces root + "/?id=abc&lang=en". A later
            // HTML key overwrites this URL.
            if (parameters.TryGetValue(IdUrlKey, out string? idUrl) && idUrl != null)
            {
                WebViewSource = RootUrl() + "/" + $"?id={idUrl}&lang={LangCode}";
            }
            if (parameters.TryGetValue(HtmlUrlKey, out string? htmlUrl) && htmlUrl != null)
            {
                WebViewSource = RootUrl() + $"/{htmlUrl}.html";
            }
            if (parameters.TryGetValue(ButtonTextKey, out string? buttonText) && buttonText != null)
            {
                ButtonText = buttonText;
            }
            // The color is applied last and does not depend on the URL keys. A missing or null
            // entry keeps the default color.
            if (parameters.TryGetValue(ButtonColorKey, out Color? buttonColor) && buttonColor != null)
            {
                ButtonBackgroundColor = buttonColor;
            }
        }






        void OnCloseHelpButtonDialog()
        {

            this.SafeCloseModal<HelpButtonPopup>();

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

                // Constant true, as in the dialog view model.
                return true;
            }

        }

        /// <summary>
        /// Uses the PreBakedMopupService singleton rather than an injected service and takes only
        /// the preferences from the caller.
        /// </summary>
        public static HelpButtonPopupViewModel GenerateVM(Microsoft.Maui.Storage.IPreferences preferences)
        {
            return new HelpButtonPopupViewModel(PreBakedMopupService.GetInstance(), preferences);
        }

        public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object> propertyDictionary)
        {

            // Fixes the page type to HelpButtonPopup and returns the generic overload's result
            // unchanged.
            return await this.GeneratePopup<HelpButtonPopup>(propertyDictionary);
        }

        public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object> optionalProperties) where TPopupPage : PopupPage, IGenericViewModel<HelpButtonPopupViewModel>, new()
        {
            // Initialize must run before the push so the page binds to the final URL, text and
            // color. The awaited push result is passed straight back to the caller.
            Initialize(optionalProperties);
            return await PreBakedMopupService.GetInstance().PushAsync<HelpButtonPopupViewModel, TPopupPage, Dictionary<string, object>>(this);

        }
    }
}
