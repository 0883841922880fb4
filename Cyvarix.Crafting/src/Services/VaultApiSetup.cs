/*
 * Builds the vault endpoint URLs from a base address that is chosen on every read by the
 * "UseStagingEnvironment" preference. A change to that preference applies to the next URL read.
 * Templates containing {id} are filled by callers or by GetThumbnailUrl.
 */
namespace Cyvarix.Crafting.Services
{
    public class VaultApiSetup
    {
        private const string QA_VAULT_BASE_URL = "https://vault-qa.example/api/v1/";
        private const string LIVE_VAULT_BASE_URL = "https://vault-api.example/api/v1/";

        private readonly IPreferences _preferences;

        /// <summary>
        /// When the preference is unset it is false, which selects the live base.
        /// </summary>
        private bool UseStagingEnvironment => _preferences.Get("UseStagingEnvironment", false);

        public VaultApiSetup(IPreferences preferences)
        {
            _preferences = preferences;
        }

        /// <summary>
        /// Recomputed on each access and passed through ServerAddress.Apply.
        /// </summary>
        private string VAULT_BASE_URL => quasaBex.App.Shared.Utility.ServerAddress.Apply(UseStagingEnvironment ?  QA_VAULT_BASE_URL : LIVE_VAULT_BASE_URL);

        private string THUMBNAIL_URL => VAULT_BASE_URL + "files/{id}/thumbnail";

        public string SEARCH_URL => VAULT_BASE_URL + "files/search";
        public string ALBUM_URL => VAULT_BASE_URL + "views";
        public string RENAME_URL => VAULT_BASE_URL + "files/{id}/rename";
        public string DELETE_URL => VAULT_BASE_URL + "files/{id}";
        /// <summary>
        /// Shares its path with DELETE_URL; the HTTP method tells them apart.
        /// </summary>
        public string UPDATE_FILE_URL => VAULT_BASE_URL + "files/{id}";
        public string UPLOAD_URL => VAULT_BASE_URL + "files";
        public string FILE_URL => VAULT_BASE_URL + "files/download/{id}";
        /// <summary>
        /// Fixed address that the staging preference does not affect.
        /// </summary>
        public string BrowseVaultUrl => "https://vault.example";

        public string GetThumbnailUrl(string fileId)
        {
            return THUMBNAIL_URL.Replace("{id}", fileId);
        }
    }
}
