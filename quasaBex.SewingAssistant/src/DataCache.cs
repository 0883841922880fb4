/*
 * Holds two shared definitions: a fixed enumeration of text-key names and a static class with one
 * process-wide flag. TechniqueStepToHTMLConverter.Convert reads that flag on every call to choose
 * between remote image addresses and embedded base64 images.
 */
namespace quasaBex.SewingAssistant
{

	/// <summary>
	/// Members take implicit integer values in declaration order starting at 0, so inserting,
	/// removing or reordering a member shifts the value of every member after it, and any integer
	/// stored or compared elsewhere would then map to a different name.
	/// </summary>
	public enum LanguageKeys
	{
		/// <summary>
		/// Value 0; the list runs to user_manual_open_in_pdf_reader at value 125, across 126
		/// members.
		/// </summary>
		addmachine_coachmark1_desc,
		addmachine_coachmark1_title,
		addmachine_coachmark2_desc,
		addmachine_coachmark2_title_v2,
		addmachine_coachmark3_desc_v2,
		addmachine_coachmark3_title,
		fabric_popup_choose_fabric,
		learning_center_item_coachmark1_desc,
		learning_center_item_coachmark1_title,
		learning_center_item_coachmark2_desc,
		learning_center_item_coachmark2_title,
		myMachine_coachmark1_desc_v2,
		myMachine_coachmark1_title_v2,
		myMachine_coachmark2_desc_v2,
		myMachine_coachmark2_title,
		myMachine_coachmark3_desc_v2,
		myMachine_coachmark3_title_v2,
		myMachine_coachmark4_desc_v2,
		myMachine_coachmark4_title_v2,
		myMachine_coachmark5_desc,
		myMachine_coachmark5_title,
		myMachine_coachmark6_desc_v2,
		myMachine_coachmark6_title_v2,
		myMachine_coachmark7_desc_v2,
		myMachine_coachmark7_title,
		newuser_coachmark1_desc,
		newuser_coachmark1_title,
		newuser_coachmark2_desc,
		newuser_coachmark2_title,
		newuser_done_bottom_sheet_title,
		newuser_done_bottomsheet_desc,
		/// <summary>
		/// ToString returns each member name exactly as written, so changing any spelling here
		/// changes the string produced for that member.
		/// </summary>
		sewing_assisatant_basic_sewing,
		sewing_assistant_accessories_and_technique_title,
		sewing_assistant_accessories_tab_title,
		sewing_assistant_advanced_feature_tab_title,
		sewing_assistant_brands_desc,
		sewing_assistant_brands_title,
		sewing_assistant_choose_fabric_title,
		sewing_assistant_creatercue_tile,
		sewing_assistant_design_booklet,
		sewing_assistant_design_booklet_download_progress_alert,
		sewing_assistant_done_button_title,
		sewing_assistant_empty_fabric_techinque_title,
		sewing_assistant_empty_fabric_technique_desc,
		sewing_assistant_empty_faq_title,
		sewing_assistant_fabric_title,
		sewing_assistant_faq_desc,
		sewing_assistant_faq_empty_faq_desc,
		sewing_assistant_faq_greetings,
		sewing_assistant_faq_search_placeholder,
		sewing_assistant_faq_title,
		sewing_assistant_get_started_button_title,
		sewing_assistant_getstarted_tab_title,
		sewing_assistant_got_it,
		sewing_assistant_greetings,
		sewing_assistant_greetings_desc,
		sewing_assistant_help_faq_title,
		sewing_assistant_help_product_page_title,
		sewing_assistant_help_session_title,
		sewing_assistant_help_tips_and_tricks_title,
		sewing_assistant_help_user_manual_title,
		sewing_assistant_how_to_setup_machine_title,
		sewing_assistant_how_to_title,
		sewing_assistant_joyos_tile,
		sewing_assistant_learning_center_tile,
		sewing_assistant_machine_add_bottomsheet_button_title,
		sewing_assistant_machine_add_button_title,
		sewing_assistant_machine_all_selected_desc,
		sewing_assistant_machine_all_selected_title,
		sewing_assistant_machine_delete_button_title,
		sewing_assistant_machine_delete_desc,
		sewing_assistant_machine_empty_desc,
		/// <summary>
		/// Suffixed members such as this one and sewing_assistant_machine_empty_desc are separate
		/// members with separate values; neither replaces the other.
		/// </summary>
		sewing_assistant_machine_empty_desc_v3,
		sewing_assistant_machine_empty_title,
		sewing_assistant_machine_empty_title_v2,
		sewing_assistant_machine_filter_all_tilte,
		sewing_assistant_machine_filter_pfaff_tilte,
		sewing_assistant_machine_filter_singer_tilte,
		sewing_assistant_machine_filter_viking_tilte,
		sewing_assistant_machine_list_beta_info_desc,
		sewing_assistant_machine_list_beta_info_title,
		sewing_assistant_machine_search_placeholder_v2,
		sewing_assistant_manual_download_internet_alert_cancel_button,
		sewing_assistant_manual_download_internet_alert_desc,
		sewing_assistant_manual_download_internet_alert_ok_button,
		sewing_assistant_manual_download_internet_alert_retry_button,
		sewing_assistant_manual_download_internet_alert_title,
		sewing_assistant_manual_download_progress_alert,
		sewing_assistant_new_user_button_title,
		sewing_assistant_new_user_desc,
		sewing_assistant_new_user_title,
		sewing_assistant_newuser_machine_setup_title,
		sewing_assistant_no_internet_connection,
		sewing_assistant_parts_button_title,
		sewing_assistant_parts_embroidery_unit,
		sewing_assistant_parts_front,
		sewing_assistant_parts_hoop,
		sewing_assistant_parts_left,
		sewing_assistant_parts_needle_area,
		sewing_assistant_parts_rear,
		sewing_assistant_parts_right,
		sewing_assistant_parts_tab_title,
		sewing_assistant_parts_top,
		sewing_assistant_sewing_assistant_tab_title,
		sewing_assistant_step1_title,
		sewing_assistant_step2_title,
		sewing_assistant_stitches_tab_title,
		sewing_assistant_technique_title,
		sewing_assistant_tips_and_trick_search_placeholder,
		sewing_assistant_tips_and_tricks_title,
		sewing_assistant_utility_stitches_tab_title,
		sewing_coachmark1_desc,
		sewing_coachmark1_title,
		sewing_coachmark2_desc,
		sewing_coachmark2_title,
		sewing_coachmark3_desc,
		sewing_coachmark3_title,
		sewing_seting_coachmark1_title,
		sewing_settings_coachmark1_desc,
		subscription_popup_button,
		subscription_popup_descriptions_v2,
		subscription_popup_title_v2,
		tipsandtricks_coachmark1_desc,
		tipsandtricks_coachmark1_title,
		user_manual_open_button,
		/// <summary>
		/// Last member, value 125; appending new members after it leaves every existing value
		/// unchanged.
		/// </summary>
		user_manual_open_in_pdf_reader
	}
	/// <summary>
	/// The class is static, so there is no instance to create and the one flag is shared across the
	/// whole process; it has no constructor or reset, so the flag keeps whatever was last assigned
	/// for the life of the process.
	/// </summary>
	public static class DataCache
    {
        /// <summary>
        /// This is a plain public static field that is false until assigned, so by default the
        /// converter embeds local images. Setting it affects only conversions that run afterwards,
        /// and HTML already produced keeps the image source it was built with.
        /// </summary>
        public static bool IsImageUpdateNeeded;
    }
}
