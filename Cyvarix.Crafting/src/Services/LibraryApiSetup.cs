namespace Cyvarix.Crafting.Services
{
    /// <summary>
    /// Library server addresses, rebuilt on every read like VaultApiSetup, so switching the staging
    /// preference takes effect on the next request. "{sku}" is replaced by the caller.
    /// </summary>
    public class LibraryApiSetup
    {
        private const string QA_LIBRARY_BASE_URL = "https://library-qa.example/api/v1/";
        private const string LIVE_LIBRARY_BASE_URL = "https://library-api.example/api/v1/";

        private readonly IPreferences _preferences;

        public LibraryApiSetup(IPreferences preferences)
        {
            _preferences = preferences;
        }

        private bool UseStagingEnvironment => _preferences.Get("UseStagingEnvironment", false);

        private string LIBRARY_BASE_URL => quasaBex.App.Shared.Utility.ServerAddress.Apply(UseStagingEnvironment ? QA_LIBRARY_BASE_URL : LIVE_LIBRARY_BASE_URL);

        public string CATEGORIES_URL => LIBRARY_BASE_URL + "categories";
        public string DESIGN_SEARCH_URL => LIBRARY_BASE_URL + "designs/search";
        public string DESIGN_INFO_URL => LIBRARY_BASE_URL + "designs/{sku}";
        public string FONTS_SEARCH_URL => LIBRARY_BASE_URL + "fonts/search";
        public string FONTS_INFO_URL => LIBRARY_BASE_URL + "fonts/{sku}";
        public string GET_DRM_FILE_URL => LIBRARY_BASE_URL + "designs/{sku}/file";
        public string BrowseLibraryUrl => "https://library.example";
    }
}
