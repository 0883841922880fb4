namespace Cyvarix.FabricStash.Localization;

/// <summary>
/// The fabric stash UI texts (English).
/// </summary>
public static class AppResources
{
    /// <summary>
    /// These properties return the English texts directly; a language change does not alter them.
    /// </summary>
    public static string add_fabric_option_description => "Choose how to add the fabric";
    public static string capture_from_camera => "Capture from camera";
    public static string choose_default_fabric => "Choose a default fabric";
    public static string composition_title => "Composition";
    /// <summary>
    /// Holds only the words after the count, with no placeholder, so the number of days goes in
    /// front of this text.
    /// </summary>
    public static string fabric_delete_reminder => "days until the fabric is deleted";
    public static string fabric_info_title => "Fabric info";
    public static string fabric_stash_delete_text => "Delete";
    public static string fabric_stash_edit_text => "Edit";
    public static string fabric_stash_select_source_page_title => "Add a fabric";
    public static string fabric_text => "Fabric";
    public static string height_property_text => "Height";
    public static string load_from_device => "Load from device";
    public static string name_property_text => "Name";
    public static string notes_title => "Notes";
    public static string paste_from_clipboard => "Paste from clipboard";
    public static string prewashed_property_text => "Prewashed";
    public static string remove_text => "Remove";
    public static string restore_fabric => "Restore";
    public static string type_property_text => "Type";
    public static string unknown_text => "Unknown";
    public static string width_property_text => "Width";
}
