/*
 * Builds the REST endpoint URLs the app calls, picking a live or a QA host set each time a
 * property is read. The hub, login and DRM bases switch on a boolean preference that is read
 * through IPreferences on every access, so changing that preference changes the URLs without
 * building a new ApiConfig. The reset-password and update-check URLs follow
 * DownloadQAService.DownloadQA instead. Most host strings pass through ServerAddress.Apply before
 * paths are appended to them.
 */
using System.Net.Http.Headers;

namespace Cyvarix.Crafting.Services
{
    public class ApiConfig
    {
        private const string LIVE_QUASABEX_HUB_BASE_URL = "https://service.hub.example/server/rest";
        private const string QA_QUASABEX_HUB_BASE_URL = "https://service.qa.hub.example/server/rest";

        private const string LIVE_LOGIN_API_BASE_URL = "https://login.hub.example/api";
        private const string QA_LOGIN_API_BASE_URL = "https://login.qa.hub.example/api";

        private const string LIVE_RESET_PASSWORD = "https://www.maker.example";
        private const string QA_RESET_PASSWORD = "https://auth-qa.maker.example/authorize?response_type=token&client_id=YOUR_CLIENT_ID&redirect_uri=https://cms.qa.hub.example/&initial_screen=forgotPassword";

        /// <summary>
        /// Unlike the other hosts, this is a public constant with no live/QA switch and no
        /// ServerAddress.Apply step.
        /// </summary>
        public const string TEST_BASE_URL = "http://test-server.example:8080/server/rest";

        /// <summary>
        /// Held only so the staging flag can be re-read on each property access rather than being
        /// fixed at construction.
        /// </summary>
        readonly IPreferences _preferences;

        public ApiConfig(IPreferences preferences)
        {
            this._preferences = preferences;
        }

        /// <summary>
        /// Evaluated on each read. When UseStagingEnvironment is true, the QA hub literal is passed
        /// to Apply; otherwise the live one is.
        /// </summary>
        private string QUASABEX_HUB_BASE_URL => quasaBex.App.Shared.Utility.ServerAddress.Apply(UseStagingEnvironment ? QA_QUASABEX_HUB_BASE_URL : LIVE_QUASABEX_HUB_BASE_URL);
        private string LOGIN_API_BASE_URL => quasaBex.App.Shared.Utility.ServerAddress.Apply(UseStagingEnvironment ? QA_LOGIN_API_BASE_URL : LIVE_LOGIN_API_BASE_URL);

        /// <summary>
        /// Defaults to false when the key is absent, so the live hosts are used until the
        /// preference is explicitly set to true.
        /// </summary>
        internal bool UseStagingEnvironment => _preferences.Get<bool>(EPreferenceKey.UseStagingEnvironment.ToString(), false);

        // used to allow seperate config for DRM apis
        internal bool UseStagingEnvironmentDRM => UseStagingEnvironment;

        /// <summary>
        /// Not passed through ServerAddress.Apply, and driven by DownloadQA rather than by the
        /// staging preference, so the two switches can disagree.
        /// </summary>
        public string RESET_PASSWORD_URL => DownloadQAService.DownloadQA ? QA_RESET_PASSWORD : LIVE_RESET_PASSWORD;

        public string REGISTER_PUSH_URL => $"{QUASABEX_HUB_BASE_URL}/device/registerPushid";
        public string UNREGISTER_PUSH_URL => $"{QUASABEX_HUB_BASE_URL}/device/unregisterPushid";
        /// <summary>
        /// Ends with a slash, unlike the add/modify endpoints, so anything appended must not start
        /// with another slash.
        /// </summary>
        public string MACHINE_STATUS_URLS => $"{QUASABEX_HUB_BASE_URL}/device/machineStatus/";
        public string QUASABEX_CLIENTS => $"{QUASABEX_HUB_BASE_URL}/clients/";
        public string QUASABEX_CLIENT_MESSAGE => $"{QUASABEX_HUB_BASE_URL}/messages/";
        public string ANALYTICS_EVENT_URL => $"{QUASABEX_HUB_BASE_URL}/machine/event";
        public string AVAILABLE_MACHINE_URLS => $"{QUASABEX_HUB_BASE_URL}/device/machines";
        /// <summary>
        /// Already carries the query string online=true, so any further parameters must be joined
        /// with '&amp;', not '?'.
        /// </summary>
        public string AVAILABLE_MACHINE_URLS_NEW_API => $"{QUASABEX_HUB_BASE_URL}/clients?online=true";
        public string FILEAREA_ADD_FILE_URL => $"{QUASABEX_HUB_BASE_URL}/filearea/addFile";
        public string FILEAREA_MODIFY_FILE_URL => $"{QUASABEX_HUB_BASE_URL}/filearea/modifyFile";
        public string FILEAREA_GET_METADATA_URL => $"{QUASABEX_HUB_BASE_URL}/filearea/getMetaData";
        public string FILEAREA_CREATE_FOLDER_URL => $"{QUASABEX_HUB_BASE_URL}/filearea/addFolder";

        public string CURRENT_USER_URL => $"{LOGIN_API_BASE_URL}/User/CurrentUser";
        public string LOGIN_URL => $"{LOGIN_API_BASE_URL}/Account/Login";
        public string REGISTER_URL => $"{LOGIN_API_BASE_URL}/Account/Register";
        public string SET_USER_CULTURE_URL => $"{LOGIN_API_BASE_URL}/Account/SetUserCulture";
        public string RENEW_TOKEN_URL => $"{LOGIN_API_BASE_URL}/account/RenewToken";

        /// <summary>
        /// Plain concatenation that relies on the base ending in a slash, as both literals in
        /// DRM_API_BASE_URL do, giving paths such as .../v1.0/keys/.
        /// </summary>
        public string QUASABEX_DECRYPT_KEYS_BASE => $"{DRM_API_BASE_URL}keys/";
        public string QUASABEX_ENCRYPT_KEY => $"{DRM_API_BASE_URL}keys/encryption-key";


        /// <summary>
        /// Switches on UseStagingEnvironmentDRM, which currently returns the same value as
        /// UseStagingEnvironment.
        /// </summary>
        public string DRM_API_BASE_URL => quasaBex.App.Shared.Utility.ServerAddress.Apply(UseStagingEnvironmentDRM ? "https://drm.qa.hub.example/v1.0/" : "https://drm.hub.example/v1.0/");

        /// <summary>
        /// Chosen by DownloadQA rather than the preference, so the update check can point at QA
        /// while the other APIs stay live, or the reverse.
        /// </summary>
        public string CHECK_APP_VERSION_URL => quasaBex.App.Shared.Utility.ServerAddress.Apply(DownloadQAService.DownloadQA ? "https://download.hub.example/qa/updatecheck/uwp/" : "https://download.hub.example/updatecheck/uwp/");
    }
}
