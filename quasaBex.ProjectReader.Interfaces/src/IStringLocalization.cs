/*
 * Defines the keys for translated strings and the service that loads JSON strings per language and
 * looks them up by key.
 */
namespace quasaBex.ProjectReader.Interfaces
{
	/// <summary>
	/// There are no aliases here: every member gets its own value, counting from 0.
	/// pr_list_of_materials and List_Of_Materials are therefore different keys.
	/// </summary>
	public enum LanguageKeys
	{
	// fabric keys
	fabric_popup_choose_fabric_02,
		pr_jos_download_error_title,
		pr_jos_download_error_message_02,
		pr_list_of_materials,
		pr_send_to_machine_title,
		pr_send_to_machine_description_02,
		pr_send_to_machine_detected_devices_02,
		pr_assets_in_the_project_02,
		pr_stitches,
		pr_embroideries_02,
		pr_vault_category_title,
		pr_vault_no_projects_found_02,
		List_Of_Materials,
		Stitches_,
		Embroideries,
		NoProjects,
	}

    public interface IStringLocalization
    {
		/// <summary>
		/// The prepend flag controls where the added strings go relative to those already in the
		/// database.
		/// </summary>
		void AddJsonStringsToTranslationDatabase(string twoCharLanguageCode, System.Reflection.Assembly assembly, string resourceName, bool prepend);
		/// <summary>
		/// Keys are passed as plain strings. An optional hint goes along with the key.
		/// </summary>
		string GetTranslatedStringFromKey(string key, string? hint = null);
	}
}
