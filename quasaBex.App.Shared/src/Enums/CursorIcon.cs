
/*
 * Defines two enums with fixed numeric values. CursorIcon names the cursor shapes and adds two
 * aliases. HelpIds names help topics, and each member carries a Description string equal to its
 * own name. HelpIds starts with implicit values and switches to explicit ones, so changing the
 * order or inserting members changes or collides with the numbers that other code receives.
 */
namespace quasaBex.App.Shared.Enums
{
    /// <summary>
    /// Each member has an explicit value, so declaration order does not set the numbers. For
    /// example, Wait is 1 even though it is declared eleventh.
    /// </summary>
    public enum CursorIcon
    {
        //
        // Summary:
        //     Represents an arrow cursor.
        Arrow = 0,
        //
        // Summary:
        //     Represents an up arrow cursor, typically used to identify an insertion point.
        UpArrow = 12,
        //
        // Summary:
        //     Represents a cross-shaped cursor.
        Cross = 4,
        //
        // Summary:
        //     Represents a "Sizing All" cursor.
        SizeAll = 5,
        //
        // Summary:
        //     Represents a "Sizing Northeast and Southwest" cursor.
        SizeNortheastSouthwest = 8,
        //
        // Summary:
        //     Represents a "Sizing North and South" cursor.
        SizeNorthSouth = 9,
        //
        // Summary:
        //     Represents a "Sizing Northwest and Southeast" cursor.
        SizeNorthwestSoutheast = 11,
        //
        // Summary:
        //     Represents a "Sizing West and East" cursor.
        SizeWestEast = 10,
        //
        // Summary:
        //     Represents an I-Beam cursor, which is used to show where the text cursor will
        //     appear when the mouse is clicked.
        IBeam = 3,
        //
        // Summary:
        //     Represents an icon indicating a wait, often displayed as an hourglass.
        Wait = 1,
        //
        // Summary:
        //     Represents a hand cursor, typically used in Web dragging operations.
        Hand = 2,
        //
        // Summary:
        //     Represents a Help cursor, which is a combination of an arrow and a question mark.
        Help = 7,
        //
        // Summary:
        //     Represents a cursor indicating that a drag and drop operation is not allowed at
        //     that location.
        UniversalNo = 13,
        //
        // Summary:
        //     Represents a custom cursor.
        Custom = 6,
        //
        // Summary:
        //     Names used by the XAML for a link (hand) and the plain pointer (arrow).
        Link = Hand,
        /// <summary>
        /// Link equals Hand (2) and Pointer equals Arrow (0), so two names share each of these
        /// values. Enum.ToString on such a value may return either name, and a switch over these
        /// members cannot list both names of a pair.
        /// </summary>
        Pointer = Arrow
    }

    /// <summary>
    /// Each member carries a Description attribute with text identical to the member name. Either
    /// the name or the attribute text can be read by reflection to get the same key.
    /// </summary>
    public enum HelpIds
    {
        /// <summary>
        /// Implicit numbering starts here at 0. The canvas toolbar actions that follow run from
        /// undo (0) to zoom to selection (16).
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_undo_button")]
        helpid_qul_canvas_undo_button,

        [System.ComponentModel.Description("helpid_qul_canvas_box_select_button")]
        helpid_qul_canvas_box_select_button,

        [System.ComponentModel.Description("helpid_qul_canvas_copy_button")]
        helpid_qul_canvas_copy_button,

        [System.ComponentModel.Description("helpid_qul_canvas_cut_button")]
        helpid_qul_canvas_cut_button,

        [System.ComponentModel.Description("helpid_qul_canvas_delete_button")]
        helpid_qul_canvas_delete_button,

        [System.ComponentModel.Description("helpid_qul_canvas_home_button")]
        helpid_qul_canvas_home_button,

        [System.ComponentModel.Description("helpid_qul_canvas_multiple_select_button")]
        helpid_qul_canvas_multiple_select_button,

        [System.ComponentModel.Description("helpid_qul_canvas_pan_button")]
        helpid_qul_canvas_pan_button,

        [System.ComponentModel.Description("helpid_qul_canvas_paste_button")]
        helpid_qul_canvas_paste_button,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_tab")]
        helpid_qul_canvas_quilt_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_redo_button")]
        helpid_qul_canvas_redo_button,

        [System.ComponentModel.Description("helpid_qul_canvas_select_all_button")]
        helpid_qul_canvas_select_all_button,

        [System.ComponentModel.Description("helpid_qul_canvas_select_none_button")]
        helpid_qul_canvas_select_none_button,

        [System.ComponentModel.Description("helpid_qul_canvas_zoom_in_button")]
        helpid_qul_canvas_zoom_in_button,

        [System.ComponentModel.Description("helpid_qul_canvas_zoom_out_button")]
        helpid_qul_canvas_zoom_out_button,

        [System.ComponentModel.Description("helpid_qul_canvas_zoom_to_quilt_button")]
        helpid_qul_canvas_zoom_to_quilt_button,

        [System.ComponentModel.Description("helpid_qul_canvas_zoom_to_selection_button")]
        helpid_qul_canvas_zoom_to_selection_button,

        /// <summary>
        /// The quilt and block editing topics continue the implicit run: add design is 17, block
        /// tab 19, quilt properties 27.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quilt_add_design")]
        helpid_qul_canvas_quilt_add_design,

        [System.ComponentModel.Description("helpid_qul_canvas_block_design")]
        helpid_qul_canvas_block_design,

        [System.ComponentModel.Description("helpid_qul_canvas_block_tab")]
        helpid_qul_canvas_block_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_edit_fabric_stash")]
        helpid_qul_canvas_edit_fabric_stash,

        [System.ComponentModel.Description("helpid_qul_canvas_edit_quilt_block")]
        helpid_qul_canvas_edit_quilt_block,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_name")]
        helpid_qul_canvas_quilt_name,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_blocks")]
        helpid_qul_canvas_quilt_blocks,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_fabrics")]
        helpid_qul_canvas_quilt_fabrics,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_height_width")]
        helpid_qul_canvas_quilt_height_width,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_lock_proportions")]
        helpid_qul_canvas_quilt_lock_proportions,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_properties")]
        helpid_qul_canvas_quilt_properties,

        /// <summary>
        /// Select all instances is 28 and the two view-mode buttons are 29 and 30.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_select_all_instances")]
        helpid_qul_canvas_select_all_instances,

        [System.ComponentModel.Description("helpid_qul_canvas_viewmodes_colormod_button")]
        helpid_qul_canvas_viewmodes_colormod_button,

        [System.ComponentModel.Description("helpid_qul_canvas_viewmodes_texturemod_button")]
        helpid_qul_canvas_viewmodes_texturemod_button,

        /// <summary>
        /// Save as is 31, save 32, export tab 33 and seam allowance 34.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quilt_save_as_button")]
        helpid_qul_canvas_quilt_save_as_button,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_save_button")]
        helpid_qul_canvas_quilt_save_button,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_export_tab")]
        helpid_qul_canvas_quilt_export_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_export_tab_seam_allowance_value")]
        helpid_qul_canvas_quilt_export_tab_seam_allowance_value,

        /// <summary>
        /// The block-design commands take 35 to 38: remove, rotate, and the horizontal and vertical
        /// flips.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_block_blockdesign_remove_block_design")]
        helpid_qul_canvas_block_blockdesign_remove_block_design,

        [System.ComponentModel.Description("helpid_qul_canvas_block_blockdesign_quilt_rotate")]
        helpid_qul_canvas_block_blockdesign_quilt_rotate,

        [System.ComponentModel.Description("helpid_qul_canvas_block_blockdesign_flip_horizontal")]
        helpid_qul_canvas_block_blockdesign_flip_horizontal,

        [System.ComponentModel.Description("helpid_qul_canvas_block_blockdesign_flip_vertical")]
        helpid_qul_canvas_block_blockdesign_flip_vertical,

        /// <summary>
        /// The two home-screen loading topics are 39 and 40.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_home_load_sample_quilt_project")]
        helpid_qul_home_load_sample_quilt_project,

        [System.ComponentModel.Description("helpid_qul_home_load_preset_quilt_layout")]
        helpid_qul_home_load_preset_quilt_layout,

        /// <summary>
        /// The quilt overview and instructions topics take 41 to 48, ending with assembly
        /// instructions at 48.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_yardage")]
        helpid_qul_canvas_quiltoverview_yardage,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructionstab")]
        helpid_qul_canvas_quiltoverview_instructionstab,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructions_block_instructions")]
        helpid_qul_canvas_quiltoverview_instructions_block_instructions,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_overview_tab")]
        helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_overview_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_patches_view_tab")]
        helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_patches_view_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_rowsview_tab")]
        helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_rowsview_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_blocks_view_tab")]
        helpid_qul_canvas_quiltoverview_instructions_quiltmaptab_blocks_view_tab,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructionstab_assembly_instructions")]
        helpid_qul_canvas_quiltoverview_instructionstab_assembly_instructions,

        /// <summary>
        /// The fabric and block editing screens and buttons run from 49 to 56.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_blockdesign_editblockfabric")]
        helpid_qul_canvas_blockdesign_editblockfabric,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_quiltfabrics_edit_quiltfabrics")]
        helpid_qul_canvas_quilt_quiltfabrics_edit_quiltfabrics,

        [System.ComponentModel.Description("helpid_qul_canvas_outputtab_quiltoverview_quiltmaptab")]
        helpid_qul_canvas_outputtab_quiltoverview_quiltmaptab,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_quiltfabrics_edit_editfabricstash_screen")]
        helpid_qul_canvas_quilt_quiltfabrics_edit_editfabricstash_screen,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_blocks_editblock_quiltblockdesign_screen")]
        helpid_qul_canvas_quilt_blocks_editblock_quiltblockdesign_screen,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_blocks_blockdesign_blockbutton")]
        helpid_qul_canvas_quilt_blocks_blockdesign_blockbutton,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_blocks_multipledesigns_button")]
        helpid_qul_canvas_quilt_blocks_multipledesigns_button,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_blocks_samedesigns_button")]
        helpid_qul_canvas_quilt_blocks_samedesigns_button,

        /// <summary>
        /// Print instructions is the last implicit member, at 57.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_instructions_printinstructions")]
        helpid_qul_canvas_quiltoverview_instructions_printinstructions,


        /// <summary>
        /// Explicit numbering starts here at 58, which is the next implicit value anyway. A member
        /// inserted anywhere above this line would shift every later implicit value by one and take
        /// 58 itself, giving two names for 58.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quiltarea")]
        helpid_qul_canvas_quiltarea = 58,

        /// <summary>
        /// The print-instructions topics take 59 to 66; the name here has "quiltmapimag" just as
        /// written.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_quiltmapimag_quiltoverview")]
        helpid_qul_canvas_quilt_printinstructions_quiltmapimag_quiltoverview = 59,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_quiltmapimag_blocksview")]
        helpid_qul_canvas_quilt_printinstructions_quiltmapimag_blocksview = 60,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_quiltmapimag_patchesview")]
        helpid_qul_canvas_quilt_printinstructions_quiltmapimag_patchesview = 61,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_quiltmapimag_rowsview")]
        helpid_qul_canvas_quilt_printinstructions_quiltmapimag_rowsview = 62,

        /// <summary>
        /// The double underscore in both the name and the Description is part of the key and must
        /// match wherever the key is looked up.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions__block_design_instructions")]
        helpid_qul_canvas_quilt_printinstructions__block_design_instructions = 63,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_instructions_quiltassembly")]
        helpid_qul_canvas_quilt_printinstructions_instructions_quiltassembly = 64,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_fabric_measures")]
        helpid_qul_canvas_quilt_printinstructions_fabric_measures = 65,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_printinstructions_print_print")]
        helpid_qul_canvas_quilt_printinstructions_print_print = 66,

        /// <summary>
        /// Block selection is 67, and the quilt map zoom buttons are 68 to 70.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_block_tab_quiltblocks_block_selection")]
        helpid_qul_canvas_block_tab_quiltblocks_block_selection = 67,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_quiltmap_zoom_in_button")]
        helpid_qul_canvas_quiltoverview_quiltmap_zoom_in_button = 68,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_quiltmap_zoom_out_button")]
        helpid_qul_canvas_quiltoverview_quiltmap_zoom_out_button = 69,

        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_quiltmap_zoom_to_quilt_button")]
        helpid_qul_canvas_quiltoverview_quiltmap_zoom_to_quilt_button = 70,

        /// <summary>
        /// Zoom to rectangle is 71, and make the quilt on the export tab is 72.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_zoom_to_rect_button")]
        helpid_qul_canvas_zoom_to_rect_button = 71,

        [System.ComponentModel.Description("helpid_qul_canvas_quilt_export_tab_make_the_quilt")]
        helpid_qul_canvas_quilt_export_tab_make_the_quilt = 72,

        /// <summary>
        /// The send-to-crafting flow takes 73 to 79, from the overview button to the final send.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_quiltoverview_send_to_crafting_button")]
        helpid_qul_canvas_quiltoverview_send_to_crafting_button = 73,

        [System.ComponentModel.Description("helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview")]
        helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview = 74,

        /// <summary>
        /// The mixed-case "selectAll" is part of both the member name and the Description text.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview_selectAll")]
        helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview_selectAll = 75,

        [System.ComponentModel.Description("helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview_selectblock")]
        helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview_selectblock = 76,

        [System.ComponentModel.Description("helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview_selectpieces")]
        helpid_qul_canvas_send_to_crafting_overview_select_matsize_preview_selectpieces = 77,

        [System.ComponentModel.Description("helpid_qul_canvas_send_to_crafting_send_to_crafting_preview_batches")]
        helpid_qul_canvas_send_to_crafting_send_to_crafting_preview_batches = 78,

        [System.ComponentModel.Description("helpid_qul_canvas_send_to_crafting_send_to_crafting_preview_send")]
        helpid_qul_canvas_send_to_crafting_send_to_crafting_preview_send = 79,

        /// <summary>
        /// The view options tab is 80, and units at 81 is the highest value.
        /// </summary>
        [System.ComponentModel.Description("helpid_qul_canvas_view_options_tab")]
        helpid_qul_canvas_view_options_tab = 80,

        [System.ComponentModel.Description("helpid_qul_canvas_viewtab_units")]
        helpid_qul_canvas_viewtab_units = 81

    }
}
