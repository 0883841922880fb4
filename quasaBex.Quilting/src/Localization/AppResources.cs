namespace quasaBex.Quilting.Localization;

/// <summary>
/// The quilting module's UI texts (English).
/// </summary>
public static class AppResources
{
    /// <summary>
    /// Each member is an expression-bodied property, so every read returns the same English
    /// literal. Member names are used as they stand, mixing snake case and camel case (selectedMat,
    /// totalBatches), so renaming one changes every reference to it.
    /// </summary>
    public static string back => "Back";
    public static string batch_id_prefix => "Batch";
    public static string cancel_button => "Cancel";
    public static string close_button => "Close";
    public static string crafting => "Crafting";
    public static string delete => "Delete";
    public static string download => "Download";
    public static string edit_button => "Edit";
    public static string fabricstash_layout_title => "Fabric stash";
    public static string make_text => "Make";
    public static string mat_size_preview_dropdown => "Mat size";
    /// <summary>
    /// The icon entries hold plain characters rather than an icon glyph or a resource name.
    /// </summary>
    public static string minus_icon => "-";
    public static string next_button => "Next";
    public static string no_pieces => "No pieces";
    public static string no_pieces_fit_on_mat_02 => "No pieces fit on the selected mat";
    public static string note_text => "Note";
    public static string ok_button => "OK";
    public static string open_in_canvas => "Open in canvas";
    /// <summary>
    /// The text holds no count placeholder, so any number shown with it has to be joined to it from
    /// outside.
    /// </summary>
    public static string pieces_selected => "pieces selected";
    public static string plus_icon => "+";
    public static string prequilt_design_info => "Design info";
    public static string prequilt_file_name => "File name";
    public static string prequilt_file_type => "File type";
    public static string prequilt_height => "Height";
    public static string prequilt_modified => "Modified";
    public static string prequilt_project_name => "Project name";
    public static string prequilt_width => "Width";
    public static string quick_help => "Quick help";
    public static string quilt_block_design_title => "Block designs";
    public static string quilt_block_instructions => "Block instructions";
    public static string quilt_design => "Quilt design";
    public static string quilt_elements_to_crafting_app => "Quilt elements to the crafting app";
    public static string quilting => "Quilting";
    public static string returning_to_quilting => "Returning to quilting";
    public static string select_all => "Select all";
    public static string selectedMat => "Selected mat";
    public static string send => "Send";
    public static string send_to_crafting_overview => "Send to crafting";
    public static string send_to_crafting_preview_02 => "Preview of the cut batches";
    public static string sending_to_crafting => "Sending to crafting";
    public static string totalBatches => "Total batches";
}
