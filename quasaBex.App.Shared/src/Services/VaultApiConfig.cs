/*
 * Builds vault API endpoint strings from a base address picked by the UseStagingEnvironment
 * preference, which defaults to false and so selects the live address, and then passed through
 * Utility.ServerAddress.Apply. Each property is recomputed on every read, so a preference change
 * applies at the next access.
 */
using System;
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.Services
{
	public class VaultApiConfig
	{
		private const string QA_VAULT_BASE_URL = "https://vault.qa.designcloud.example/api/v1/";
		private const string LIVE_VAULT_BASE_URL = "https://vault-api.designcloud.example/api/v1/";
		private readonly IPreferences _preferences;

		private bool UseStagingEnvironment => _preferences.Get("UseStagingEnvironment", false);

		public VaultApiConfig(IPreferences preferences)
		{
			_preferences = preferences;
		}

		string VAULT_BASE_URL => Utility.ServerAddress.Apply(UseStagingEnvironment ? QA_VAULT_BASE_URL : LIVE_VAULT_BASE_URL);

		string THUMBNAIL_URL => VAULT_BASE_URL + "files/{id}/thumbnail";

		public string SEARCH_URL => VAULT_BASE_URL + "files/search";
		public string ALBUM_URL => VAULT_BASE_URL + "views";
		/// <summary>
		/// This and the other templated endpoints keep the literal {id} placeholder for callers to
		/// replace, as GetThumbnailUrl does.
		/// </summary>
		public string RENAME_URL => VAULT_BASE_URL + "files/{id}/rename";
		public string DELETE_URL => VAULT_BASE_URL + "files/{id}";
		public string UPDATE_FILE_URL => VAULT_BASE_URL + "files/{id}";
		public string UPLOAD_URL => VAULT_BASE_URL + "files";

		public string FILE_URL => VAULT_BASE_URL + "files/download/{id}";

		public string BrowseVaultUrl => $"https://vault.designcloud.example";

		public string GetThumbnailUrl(string fileId)
		{
			// Replaces every {id} occurrence with fileId as given, without any encoding.
			return this.THUMBNAIL_URL.Replace("{id}", fileId);
		}



	}
}
