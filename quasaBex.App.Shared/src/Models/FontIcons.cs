/*
 * Maps readable names to one-character strings whose code points pick glyphs in an icon font, so a
 * caller sets an element's text to a field such as Plus or Search instead of writing a raw escape.
 * There are no methods and no mutable state. Every field is static readonly, and C# runs their
 * initializers in the order they are written, before any of them is first read. Nearly all values
 * are literal codes that rise one per line, while a short run near the end copies earlier fields
 * and so has to come after them. Callers compare or assign whole strings, and nothing here parses,
 * combines or validates them.
 */
namespace quasaBex.App.Shared.Models
{
    /// <summary>
    /// Static holder for icon-font glyph codes. Each field is a one-character string that only
    /// shows the intended icon when the text element drawing it uses the icon font that defines
    /// that code point. In any other font the same string shows that font's glyph for the code
    /// point, or a missing-glyph box.
    /// </summary>
    public class FontIcons
    {
        /// <summary>
        /// Creating an instance has no effect on the fields below. They are static, so callers read
        /// them through the type name and share one copy.
        /// </summary>
        public FontIcons()
        {
        }

        /// <summary>
        /// These first four codes lie outside the Unicode Private Use Area (U+E000 to U+F8FF),
        /// unlike every code from Dropdown on. They are ordinary code points, so text shaping,
        /// trimming or font fallback may treat them as normal characters rather than as icon
        /// glyphs.
        /// </summary>
        public static readonly string Icon2 = "\u0001";
        /// <summary>
        /// This value is a single space character. Code that trims strings or tests them with
        /// IsNullOrWhiteSpace will treat it as blank, and a label may collapse it, so it does not
        /// behave like the other icon codes in string handling.
        /// </summary>
        public static readonly string Rotate_camera = " ";
        /// <summary>
        /// This value is the digit character one. It matches any text "1", so comparing a displayed
        /// string against this field cannot tell this icon apart from ordinary digit text.
        /// </summary>
        public static readonly string Sync = "1";
        public static readonly string Cyvarix_icon_frame_64 = "\u00A9";
        /// <summary>
        /// From here to the end, each code is one UTF-16 unit in the Private Use Area, so each
        /// string's Length is 1 and no surrogate pairs are involved. Codes start at U+E900 and rise
        /// by one per line. For example, Dropdown is U+E900, Flyout_overlay is U+E901 and Plus is
        /// U+E902. A field's code must match the code point the font assigns to that glyph.
        /// Changing a value without changing the font shows a different icon, and renaming a field
        /// breaks every caller that refers to it by name.
        /// </summary>
        public static readonly string Dropdown = "\uE900";
        public static readonly string Flyout_overlay = "\uE901";
        /// <summary>
        /// Plus (U+E902) and Minus (U+E903) are adjacent, yet Plus_32 is U+EADB and Minus_32 is
        /// U+EAD6, five apart and in the opposite order. Because every field is static readonly
        /// rather than const, none of these strings can be a switch case label, an attribute
        /// argument or an optional parameter default. Code that branches on an icon compares
        /// strings with == or string.Equals, which compare the characters ordinally.
        /// </summary>
        public static readonly string Plus = "\uE902";
        public static readonly string Minus = "\uE903";
        /// <summary>
        /// Label_height and Label_width sit on U+E904 and U+E905, but their percent forms are
        /// Label_height_percent at U+E921 and Label_width_percent at U+E92A, nine codes apart.
        /// Height_32 and Width_32 are U+EAD0 and U+EAED. Switching a label between absolute and
        /// percent display means swapping whole fields, since no fixed offset links them.
        /// </summary>
        public static readonly string Label_height = "\uE904";
        public static readonly string Label_width = "\uE905";
        /// <summary>
        /// Cutwork_needle_1 to _4 are consecutive, so needle n maps to U+E905 plus n for n from 1
        /// to 4. For n = 3 that gives U+E905 + 3 = U+E908, which is Cutwork_needle_3. The rule
        /// stops there: n = 5 would give U+E90A, which is Swatches, and n = 0 would give U+E905,
        /// which is Label_width. The unsuffixed Cutwork_needle is U+E90B.
        /// </summary>
        public static readonly string Cutwork_needle_1 = "\uE906";
        public static readonly string Cutwork_needle_2 = "\uE907";
        public static readonly string Cutwork_needle_3 = "\uE908";
        public static readonly string Cutwork_needle_4 = "\uE909";
        public static readonly string Swatches = "\uE90A";
        public static readonly string Cutwork_needle = "\uE90B";
        public static readonly string Dual_thread = "\uE90C";
        public static readonly string Felting_needle = "\uE90D";
        /// <summary>
        /// None holds U+E90E, a non-empty one-character string. It is neither null nor
        /// string.Empty, so a check such as string.IsNullOrEmpty treats it as an icon to draw, and
        /// an element given None shows whatever glyph the font has at that code.
        /// </summary>
        public static readonly string None = "\uE90E";
        public static readonly string Puffy_foam = "\uE90F";
        /// <summary>
        /// Search (U+E910) and Search_16 (U+EAA7) are unrelated codes. Choosing a size variant
        /// means picking a different field, since nothing in the string itself encodes a size.
        /// </summary>
        public static readonly string Search = "\uE910";
        public static readonly string Twin_needle = "\uE911";
        public static readonly string Wing_needle = "\uE912";
        public static readonly string Tab_embroidery_appliqu = "\uE913";
        /// <summary>
        /// Add_point is U+E914 and Remove_point is U+E919, with four applique fields between them,
        /// including Applique_remove_points at U+E918. Remove_point minus Add_point is five, not
        /// one, so code that pairs adding and removing a point has to name both fields.
        /// </summary>
        public static readonly string Add_point = "\uE914";
        public static readonly string Applique_delete_piece = "\uE915";
        public static readonly string Applique_express = "\uE916";
        public static readonly string Applique_outline = "\uE917";
        public static readonly string Applique_remove_points = "\uE918";
        public static readonly string Remove_point = "\uE919";
        public static readonly string Applique_select_piece = "\uE91A";
        public static readonly string Tab_transform = "\uE91B";
        /// <summary>
        /// The two flip icons here are adjacent: U+E91C for horizontal and U+E91D for vertical.
        /// Flip_vertically_32 is U+E989 and Flip_horizontally_32 is U+EB0D, far apart and with the
        /// vertical one first. Neither the base pair nor the _32 pair can be reached from the other
        /// by an offset.
        /// </summary>
        public static readonly string Flip_horizontal = "\uE91C";
        public static readonly string Flip_vertical = "\uE91D";
        /// <summary>
        /// Rotate_45 and Rotate_90 are U+E91E and U+E91F. Rotate_45_32 and Rotate_90_32 repeat that
        /// order at U+EB0E and U+EB0F, and Rotate_180_44 at U+EB26 stands alone. Rotate_camera
        /// shares the prefix but is the space string near the top, unrelated to this run.
        /// </summary>
        public static readonly string Rotate_45 = "\uE91E";
        public static readonly string Rotate_90 = "\uE91F";
        public static readonly string Applique_with_hole = "\uE920";
        public static readonly string Label_height_percent = "\uE921";
        /// <summary>
        /// Label_lock_off comes before Label_lock_on, at U+E922 and then U+E923, so off-then-on is
        /// the order for this pair.
        /// </summary>
        public static readonly string Label_lock_off = "\uE922";
        public static readonly string Label_lock_on = "\uE923";
        public static readonly string Label_resize = "\uE924";
        public static readonly string Label_rotate = "\uE925";
        public static readonly string Label_scale = "\uE926";
        public static readonly string Label_skew_horizontal = "\uE927";
        public static readonly string Label_skew_vertical = "\uE928";
        public static readonly string Tab_embroidery_settings = "\uE929";
        public static readonly string Label_width_percent = "\uE92A";
        public static readonly string Tab_embroidery_info = "\uE92B";
        public static readonly string Label_design_colors = "\uE92C";
        public static readonly string Change_color = "\uE92D";
        public static readonly string Label_design_stitch_count = "\uE92E";
        public static readonly string Merge_color_blocks = "\uE92F";
        /// <summary>
        /// Chevron_left and Chevron_right sit on adjacent codes, U+E930 and U+E931. Nothing in this
        /// class ties the two together, though, so swapping or shifting either one affects only the
        /// field that changes.
        /// </summary>
        public static readonly string Chevron_left = "\uE930";
        public static readonly string Chevron_right = "\uE931";
        public static readonly string Filmstrip = "\uE932";
        /// <summary>
        /// Type_alignment_stitches through Type_yarn_library fill U+E933 to U+E944, eighteen codes
        /// in a row. Other Type_ fields lie outside that range, such as Type_frame at U+E9CD,
        /// Type_attached at U+E9F7, Type_image at U+EA00, Type_path at U+EA17 and the catalog forms
        /// from U+EB87. A range test on U+E933 to U+E944 therefore misses them.
        /// </summary>
        public static readonly string Type_alignment_stitches = "\uE933";
        public static readonly string Type_crosstitich = "\uE934";
        public static readonly string Type_decoration = "\uE935";
        public static readonly string Type_edo = "\uE936";
        public static readonly string Type_embroidery = "\uE937";
        public static readonly string Type_embroidery_with_resize = "\uE938";
        public static readonly string Type_group = "\uE939";
        public static readonly string Type_lettering = "\uE93A";
        public static readonly string Type_library = "\uE93B";
        public static readonly string Type_library_with_resize = "\uE93C";
        public static readonly string Type_monogram = "\uE93D";
        public static readonly string Type_ribbon = "\uE93E";
        public static readonly string Type_ribbon_library = "\uE93F";
        public static readonly string Type_string_beads = "\uE940";
        public static readonly string Type_string_beads_library = "\uE941";
        public static readonly string Type_super_design = "\uE942";
        public static readonly string Type_yarn = "\uE943";
        public static readonly string Type_yarn_library = "\uE944";
        /// <summary>
        /// Tab_edit, Tab_encore, Tab_info, Tab_insert and Tab_view take U+E945 to U+E949 in
        /// alphabetical order. Tab_view_32 is U+EB5B, and other Tab_ fields are spread through the
        /// class, so these five form only one short run.
        /// </summary>
        public static readonly string Tab_edit = "\uE945";
        public static readonly string Tab_encore = "\uE946";
        public static readonly string Tab_info = "\uE947";
        public static readonly string Tab_insert = "\uE948";
        public static readonly string Tab_view = "\uE949";
        /// <summary>
        /// Home (U+E94A), Home_24 (U+EA81) and Home_32 (U+EAD1) are three independent codes. The
        /// same holds for Help, Help_16 and Help_24, and for Settings, Settings_24, Settings_32 and
        /// Settings_flyout.
        /// </summary>
        public static readonly string Home = "\uE94A";
        public static readonly string Help = "\uE94B";
        /// <summary>
        /// Redo is U+E94C and Undo is U+E94F, three apart with Tab_project and Settings between
        /// them. Redo_32 is U+EAE0 and Undo_32 is U+EAEC. An undo and redo pair has to reference
        /// each field directly.
        /// </summary>
        public static readonly string Redo = "\uE94C";
        public static readonly string Tab_project = "\uE94D";
        public static readonly string Settings = "\uE94E";
        public static readonly string Undo = "\uE94F";
        public static readonly string Move_color_down = "\uE950";
        public static readonly string Move_color_up = "\uE951";
        /// <summary>
        /// Select_object, Select, Select_box, Select_freehand and Select_stitches come first, then
        /// Select_all, Select_none and Select_invert, eight codes from U+E952 to U+E959. The _32
        /// forms Select_all_32 and Select_none_32 sit at U+EAE7 and U+EAE8, with
        /// Select_rectangle_32 after them and no _32 invert.
        /// </summary>
        public static readonly string Select_object = "\uE952";
        public static readonly string Select = "\uE953";
        public static readonly string Select_box = "\uE954";
        public static readonly string Select_freehand = "\uE955";
        public static readonly string Select_stitches = "\uE956";
        public static readonly string Select_all = "\uE957";
        public static readonly string Select_none = "\uE958";
        public static readonly string Select_invert = "\uE959";
        public static readonly string Clipboard = "\uE95A";
        /// <summary>
        /// Cut, Copy, Paste and Delete are U+E95B to U+E95E, following Clipboard. Their _32 forms
        /// are Copy_32 at U+EACB, Cut_32 at U+EACC, Delete_32 at U+EACD and Paste_32 at U+EADA.
        /// There Copy precedes Cut and Paste is not next to Delete, so no single offset matches the
        /// two sets.
        /// </summary>
        public static readonly string Cut = "\uE95B";
        public static readonly string Copy = "\uE95C";
        public static readonly string Paste = "\uE95D";
        public static readonly string Delete = "\uE95E";
        /// <summary>
        /// Group (U+E95F) and Groups (U+E960) differ by one letter in name and by one in code, and
        /// Ungroup follows at U+E961. Writing one of the first two in place of the other still
        /// compiles and shows the neighbouring glyph.
        /// </summary>
        public static readonly string Group = "\uE95F";
        public static readonly string Groups = "\uE960";
        public static readonly string Ungroup = "\uE961";
        /// <summary>
        /// Alignments at U+E962 heads eight alignment fields. Horizontal left, center, right and
        /// distribute take U+E963 to U+E966, then vertical top, center, bottom and distribute take
        /// U+E967 to U+E96A. For example, vertical center is U+E963 + 4 + 1 = U+E968, which matches
        /// Align_vertical_center.
        /// </summary>
        public static readonly string Alignments = "\uE962";
        public static readonly string Align_horizontal_left = "\uE963";
        public static readonly string Align_horizontal_center = "\uE964";
        public static readonly string Align_horizontal_right = "\uE965";
        public static readonly string Align_horizontal_distribute = "\uE966";
        public static readonly string Align_vertical_top = "\uE967";
        public static readonly string Align_vertical_center = "\uE968";
        public static readonly string Align_vertical_bottom = "\uE969";
        public static readonly string Align_vertical_distribute = "\uE96A";
        public static readonly string Stitch_operations = "\uE96B";
        /// <summary>
        /// Color_merge_all, Color_sort and Color_merge are U+E96C to U+E96E, with Color_merge after
        /// Color_merge_all. Change_color at U+E92D and Merge_color_blocks at U+E92F are separate
        /// codes, not part of this run.
        /// </summary>
        public static readonly string Color_merge_all = "\uE96C";
        public static readonly string Color_sort = "\uE96D";
        public static readonly string Color_merge = "\uE96E";
        public static readonly string Fix_as_stitches = "\uE96F";
        /// <summary>
        /// Add_design at U+E970 is followed by device, cloud and library loads at U+E971 to U+E973,
        /// while Load_vault is apart at U+E9B1. The _32 forms Load_device_32, Load_library_32 and
        /// Load_vault_32 run from U+EAC2 to U+EAC4, and there is no _32 field for cloud.
        /// </summary>
        public static readonly string Add_design = "\uE970";
        public static readonly string Load_device = "\uE971";
        public static readonly string Load_cloud = "\uE972";
        public static readonly string Load_library = "\uE973";
        public static readonly string Add_element = "\uE974";
        public static readonly string Add_lettering = "\uE975";
        public static readonly string Add_frame = "\uE976";
        public static readonly string Add_super_design = "\uE977";
        /// <summary>
        /// Embellish at U+E978 precedes Ribbon, Yarn, String_of_beads and Decoration at U+E979 to
        /// U+E97C. The related Type_ fields are in a different order and spacing: Type_decoration
        /// is U+E935, Type_ribbon U+E93E, Type_string_beads U+E940 and Type_yarn U+E943. None of
        /// them can be derived from these.
        /// </summary>
        public static readonly string Embellish = "\uE978";
        public static readonly string Ribbon = "\uE979";
        public static readonly string Yarn = "\uE97A";
        public static readonly string String_of_beads = "\uE97B";
        public static readonly string Decoration = "\uE97C";
        public static readonly string Miscellaneous = "\uE97D";
        public static readonly string Color_tone = "\uE97E";
        public static readonly string Endless = "\uE97F";
        public static readonly string Split_project = "\uE980";
        public static readonly string Hoop = "\uE981";
        public static readonly string Custom_size = "\uE982";
        public static readonly string Favourite = "\uE983";
        public static readonly string Close = "\uE984";
        public static readonly string Radio_off = "\uE985";
        /// <summary>
        /// Radio_on (U+E986) follows Radio_off (U+E985). Screens that switch between the two states
        /// pick one field or the other. The pair is only consistent while both codes still point at
        /// matching glyphs in the font.
        /// </summary>
        public static readonly string Radio_on = "\uE986";
        public static readonly string Tab_thread_select = "\uE987";
        public static readonly string Tab_thread_effects = "\uE988";
        public static readonly string Flip_vertically_32 = "\uE989";
        public static readonly string Cross_stitch = "\uE98A";
        public static readonly string Express_design = "\uE98B";
        public static readonly string Wizards = "\uE98C";
        public static readonly string Combine = "\uE98D";
        public static readonly string Remove_overlap = "\uE98E";
        public static readonly string Tab_output_options = "\uE98F";
        public static readonly string Tab_share = "\uE990";
        public static readonly string Tab_canvas_visibility = "\uE991";
        public static readonly string Tab_view_tools = "\uE992";
        public static readonly string Tab_view_background = "\uE993";
        /// <summary>
        /// A C# identifier cannot begin with a digit, which is why this name starts with an
        /// underscore. Callers must include the underscore when they refer to the field.
        /// </summary>
        public static readonly string _3D_view = "\uE994";
        public static readonly string Grid = "\uE995";
        public static readonly string Get_length = "\uE996";
        public static readonly string Design_player = "\uE997";
        public static readonly string Life_view = "\uE998";
        public static readonly string Load_background = "\uE999";
        public static readonly string Move_background = "\uE99A";
        public static readonly string Delete_background = "\uE99B";
        /// <summary>
        /// The multiply fields from U+E99C to U+E9A3 alternate between Tab_ fields and mirror
        /// fields: Tab_multiply_circle, Multiply_circle_mirror, Multiply_horizontal_mirror,
        /// Tab_multiply_vertical, Multiply_horizontal_mirror1, Tab_multiply_horizontal,
        /// Multiply_vertical_mirror and Tab_multiply_grid. Multiply_horizontal_mirror (U+E99E) and
        /// Multiply_horizontal_mirror1 (U+E9A0) are two different codes, two apart.
        /// </summary>
        public static readonly string Tab_multiply_circle = "\uE99C";
        public static readonly string Multiply_circle_mirror = "\uE99D";
        public static readonly string Multiply_horizontal_mirror = "\uE99E";
        public static readonly string Tab_multiply_vertical = "\uE99F";
        public static readonly string Multiply_horizontal_mirror1 = "\uE9A0";
        public static readonly string Tab_multiply_horizontal = "\uE9A1";
        public static readonly string Multiply_vertical_mirror = "\uE9A2";
        public static readonly string Tab_multiply_grid = "\uE9A3";
        public static readonly string Tab_optimizations = "\uE9A4";
        public static readonly string Send_machine = "\uE9A5";
        /// <summary>
        /// Zoom, Zoom_to_canvas and Zoom_to_selection are U+E9A6 to U+E9A8. Zoom_100 is U+E9AD,
        /// Zoom_to_rectangle U+E9F0, and Zoom_in and Zoom_out are U+E9F4 and U+E9F5. The _32 forms
        /// run from Zoom_in_32 at U+EAEE to Zoom_to_rectangle_32 at U+EAF2, plus Zoom_flyout_32 at
        /// U+EB02 and Zoom_to_block_32 at U+EB3E, and they do not mirror this order.
        /// </summary>
        public static readonly string Zoom = "\uE9A6";
        public static readonly string Zoom_to_canvas = "\uE9A7";
        public static readonly string Zoom_to_selection = "\uE9A8";
        public static readonly string Duplicate = "\uE9A9";
        public static readonly string Multiple = "\uE9AA";
        public static readonly string Multiple_select = "\uE9AB";
        public static readonly string Embroidery_app_48 = "\uE9AC";
        public static readonly string Zoom_100 = "\uE9AD";
        /// <summary>
        /// Arrow_left and Arrow_right are U+E9AE and U+E9AF. The sized arrows are separate fields
        /// from Arrow_down_8 at U+EA66 onward, along with the Arrow_light_ and _16_in_32 sets, and
        /// each set lists directions in its own order.
        /// </summary>
        public static readonly string Arrow_left = "\uE9AE";
        public static readonly string Arrow_right = "\uE9AF";
        public static readonly string Empty_canvas = "\uE9B0";
        public static readonly string Load_vault = "\uE9B1";
        public static readonly string Recent = "\uE9B2";
        /// <summary>
        /// Label_chevron_down is U+E9B3 and Label_chevron_up is U+E9CE, twenty-seven codes apart. A
        /// toggle between them cannot step from one to the other.
        /// </summary>
        public static readonly string Label_chevron_down = "\uE9B3";
        public static readonly string Quasabex_logo = "\uE9B4";
        public static readonly string Photo_design_app_48 = "\uE9B5";
        public static readonly string Invert = "\uE9B6";
        public static readonly string Label_brightness = "\uE9B7";
        public static readonly string Cyvarix_icon_frame_16 = "\uE9B8";
        public static readonly string Tab_lettering = "\uE9B9";
        public static readonly string Tab_lettering_settings = "\uE9BA";
        public static readonly string Swap = "\uE9BB";
        public static readonly string Font_size = "\uE9BC";
        public static readonly string Gap_size = "\uE9BD";
        public static readonly string Line_height = "\uE9BE";
        public static readonly string Send = "\uE9BF";
        /// <summary>
        /// Text_align_left, _center and _right are U+E9C0 to U+E9C2, so an alignment index of 0, 1
        /// or 2 added to U+E9C0 gives the matching code. Index 1 gives U+E9C1, which is
        /// Text_align_center. Index 3 would give U+E9C3, which is Trim.
        /// </summary>
        public static readonly string Text_align_left = "\uE9C0";
        public static readonly string Text_align_center = "\uE9C1";
        public static readonly string Text_align_right = "\uE9C2";
        public static readonly string Trim = "\uE9C3";
        public static readonly string Connect = "\uE9C4";
        /// <summary>
        /// Box_checked and Box_unchecked are separate codes, U+E9C5 and U+E9C6. Toggling a checkbox
        /// icon means swapping one whole string for the other, not changing part of a string.
        /// </summary>
        public static readonly string Box_checked = "\uE9C5";
        public static readonly string Box_unchecked = "\uE9C6";
        public static readonly string Edit_image = "\uE9C7";
        public static readonly string Reset = "\uE9C8";
        /// <summary>
        /// Radio_small_off and Radio_small_on are adjacent at U+E9C9 and U+E9CA, in the same
        /// off-then-on order as Radio_off and Radio_on. The small and regular pairs are different
        /// codes, so mixing one field from each pair shows glyphs from two sets.
        /// </summary>
        public static readonly string Radio_small_off = "\uE9C9";
        public static readonly string Radio_small_on = "\uE9CA";
        public static readonly string Send_computer = "\uE9CB";
        public static readonly string Cyvarix_icon_frame_24 = "\uE9CC";
        public static readonly string Type_frame = "\uE9CD";
        public static readonly string Label_chevron_up = "\uE9CE";
        public static readonly string Tab_frame = "\uE9CF";
        public static readonly string Tab_corner = "\uE9D0";
        public static readonly string Tab_side_piece = "\uE9D1";
        public static readonly string Tab_flourish = "\uE9D2";
        public static readonly string Label_with_percent = "\uE9D3";
        /// <summary>
        /// Type_corner, Type_side_piece and Type_flourish at U+E9D4 to U+E9D6 each sit four codes
        /// above Tab_corner, Tab_side_piece and Tab_flourish at U+E9D0 to U+E9D2. For example,
        /// U+E9D0 + 4 = U+E9D4. That offset fails for frames: Tab_frame is U+E9CF and Type_frame is
        /// U+E9CD, which is below it.
        /// </summary>
        public static readonly string Type_corner = "\uE9D4";
        public static readonly string Type_side_piece = "\uE9D5";
        public static readonly string Type_flourish = "\uE9D6";
        /// <summary>
        /// The sort icons are not one run. Sort_alphabetically (U+E9D7), Sort_minimum_size (U+E9D8)
        /// and Sort (U+E9D9) are consecutive, but Tab_frame_settings takes U+E9DA, so Sort_category
        /// lands on U+E9DB.
        /// </summary>
        public static readonly string Sort_alphabetically = "\uE9D7";
        public static readonly string Sort_minimum_size = "\uE9D8";
        public static readonly string Sort = "\uE9D9";
        public static readonly string Tab_frame_settings = "\uE9DA";
        public static readonly string Sort_category = "\uE9DB";
        public static readonly string Camera = "\uE9DC";
        public static readonly string Images = "\uE9DD";
        public static readonly string Filters = "\uE9DE";
        public static readonly string Crop_rotate = "\uE9DF";
        public static readonly string Label_fill = "\uE9E0";
        public static readonly string Label_satin = "\uE9E1";
        public static readonly string Label_cross_size = "\uE9E2";
        /// <summary>
        /// Eraser (U+E9E3), Flood_eraser (U+E9E8) and Eraser_32 (U+EB6B) are three separate codes.
        /// Brush (U+E9E4) and Brush_preview (U+E9E9) likewise differ, so each tool variant is
        /// looked up by its own field.
        /// </summary>
        public static readonly string Eraser = "\uE9E3";
        public static readonly string Brush = "\uE9E4";
        public static readonly string Paint_bucket = "\uE9E5";
        public static readonly string Label_horizontal_crosses = "\uE9E6";
        public static readonly string Color_picker = "\uE9E7";
        public static readonly string Flood_eraser = "\uE9E8";
        public static readonly string Brush_preview = "\uE9E9";
        public static readonly string Insert = "\uE9EA";
        public static readonly string Label_vertical_crosses = "\uE9EB";
        public static readonly string Apps = "\uE9EC";
        public static readonly string Design_aligner_app_48 = "\uE9ED";
        public static readonly string Monitor_app_48 = "\uE9EE";
        public static readonly string Rulers = "\uE9EF";
        public static readonly string Zoom_to_rectangle = "\uE9F0";
        public static readonly string Qr_app_48 = "\uE9F1";
        public static readonly string Vault_app_48 = "\uE9F2";
        public static readonly string Pan = "\uE9F3";
        public static readonly string Zoom_in = "\uE9F4";
        public static readonly string Zoom_out = "\uE9F5";
        public static readonly string Tab_image = "\uE9F6";
        public static readonly string Type_attached = "\uE9F7";
        public static readonly string Tab_image_print = "\uE9F8";
        public static readonly string Convert_to_border = "\uE9F9";
        /// <summary>
        /// No_line is U+E9FA and No_fill is U+E9FC, with Border_offset between them. Round_corners
        /// and Sharp_corners follow at U+E9FD and U+E9FE. None, at U+E90E, is a further unrelated
        /// code.
        /// </summary>
        public static readonly string No_line = "\uE9FA";
        public static readonly string Border_offset = "\uE9FB";
        public static readonly string No_fill = "\uE9FC";
        public static readonly string Round_corners = "\uE9FD";
        public static readonly string Sharp_corners = "\uE9FE";
        /// <summary>
        /// Action_print at U+E9FF is the last code before Type_image continues at U+EA00 with no
        /// gap, so the one-per-line rise carries across that boundary: U+E9FF + 1 = U+EA00. The
        /// same happens later, from Album_32 at U+EAFF to Recent_32 at U+EB00.
        /// </summary>
        public static readonly string Action_print = "\uE9FF";
        public static readonly string Type_image = "\uEA00";
        public static readonly string Tab_image_guide = "\uEA01";
        /// <summary>
        /// Tab_path_pen, _cut, _score, _perforated_cut and _guide take U+EA02 to U+EA06.
        /// Tab_path_print (U+EA15), Tab_path (U+EA28), Tab_path_engrave (U+EA35) and
        /// Tab_path_deboss (U+EA36) share the prefix elsewhere, so the prefix and the code range do
        /// not line up.
        /// </summary>
        public static readonly string Tab_path_pen = "\uEA02";
        public static readonly string Tab_path_cut = "\uEA03";
        public static readonly string Tab_path_score = "\uEA04";
        public static readonly string Tab_path_perforated_cut = "\uEA05";
        public static readonly string Tab_path_guide = "\uEA06";
        public static readonly string Break_holes = "\uEA07";
        /// <summary>
        /// The Action_ fields are scattered. Action_print is U+E9FF, Action_cut U+EA08 and
        /// Action_perforated_cut U+EA0E. Action_pen, Action_score and Action_guide are U+EA0F to
        /// U+EA11, and Action_deboss and Action_engrave are U+EA39 and U+EA3A. Tab_print, Tab_cut
        /// and Tab_perforated_cut at U+EA09 to U+EA0B follow Action_cut but do not pair with the
        /// Action_ codes by any fixed step.
        /// </summary>
        public static readonly string Action_cut = "\uEA08";
        public static readonly string Tab_print = "\uEA09";
        public static readonly string Tab_cut = "\uEA0A";
        public static readonly string Tab_perforated_cut = "\uEA0B";
        public static readonly string Convert_to_cut_paths = "\uEA0C";
        public static readonly string Convert_to_outlines = "\uEA0D";
        public static readonly string Action_perforated_cut = "\uEA0E";
        public static readonly string Action_pen = "\uEA0F";
        public static readonly string Action_score = "\uEA10";
        public static readonly string Action_guide = "\uEA11";
        public static readonly string Convert_to_paths = "\uEA12";
        public static readonly string Tab_pen = "\uEA13";
        public static readonly string Tab_score = "\uEA14";
        public static readonly string Tab_path_print = "\uEA15";
        public static readonly string Tab_guide = "\uEA16";
        public static readonly string Type_path = "\uEA17";
        /// <summary>
        /// Label_mat_12x12, _24x12_ls, _24x12_pt and _24x24 are U+EA18 to U+EA1B. Their _32 forms
        /// at U+EB3F to U+EB42 run in a different order: 24x24, 12x12, 24x12_pt, 24x12_ls. So
        /// Label_mat_24x24 is three codes above the start of its run, while Label_mat_24x24_32 is
        /// the first of its run.
        /// </summary>
        public static readonly string Label_mat_12x12 = "\uEA18";
        public static readonly string Label_mat_24x12_ls = "\uEA19";
        public static readonly string Label_mat_24x12_pt = "\uEA1A";
        public static readonly string Label_mat_24x24 = "\uEA1B";
        /// <summary>
        /// Weld and Attach are adjacent at U+EA1C and U+EA1D, but Detach is at U+EA29. Switching
        /// between Attach and Detach needs both fields by name.
        /// </summary>
        public static readonly string Weld = "\uEA1C";
        public static readonly string Attach = "\uEA1D";
        public static readonly string Make_holes = "\uEA1E";
        /// <summary>
        /// This glyph is for a value that differs across a selection. A caller shows it in place of
        /// a number, so it is an ordinary string and cannot be parsed as a number.
        /// </summary>
        public static readonly string Mixed_values = "\uEA1F";
        public static readonly string Insert_CCMS = "\uEA20";
        public static readonly string Add_element_CCMS = "\uEA21";
        public static readonly string Add_shape = "\uEA22";
        public static readonly string Tab_multiple_selection_CCMS = "\uEA23";
        public static readonly string Crafting_app_48 = "\uEA24";
        /// <summary>
        /// Menu_collapse and Menu_expand are U+EA25 and U+EA26, with collapse first. A two-state
        /// toggle picks between these two adjacent codes.
        /// </summary>
        public static readonly string Menu_collapse = "\uEA25";
        public static readonly string Menu_expand = "\uEA26";
        public static readonly string Open = "\uEA27";
        public static readonly string Tab_path = "\uEA28";
        public static readonly string Detach = "\uEA29";
        public static readonly string Albums = "\uEA2A";
        /// <summary>
        /// Album_arrow_44 (U+EA2B) comes before Album_arrow_32 (U+EA2C), and Album_plus_44 comes
        /// before Album_plus_32 at U+EA2D and U+EA2E. The _24 forms are far away at U+EB52 and
        /// U+EB53, so the suffixes do not map to a fixed offset.
        /// </summary>
        public static readonly string Album_arrow_44 = "\uEA2B";
        public static readonly string Album_arrow_32 = "\uEA2C";
        public static readonly string Album_plus_44 = "\uEA2D";
        public static readonly string Album_plus_32 = "\uEA2E";
        public static readonly string All_designs = "\uEA2F";
        public static readonly string Starred = "\uEA30";
        public static readonly string Pdf = "\uEA31";
        /// <summary>
        /// The Card_label_ fields are split into groups. Crafting_file, image and project are at
        /// U+EA32 to U+EA34, three more are at U+EA59 to U+EA5B, and svg and txt are at U+EA61 and
        /// U+EA62. Txt at U+EA60 is a separate field from Card_label_txt.
        /// </summary>
        public static readonly string Card_label_crafting_file = "\uEA32";
        public static readonly string Card_label_image = "\uEA33";
        public static readonly string Card_label_project = "\uEA34";
        /// <summary>
        /// Tab_path_engrave and Tab_path_deboss list engrave first, and Tab_engrave and Tab_deboss
        /// at U+EA37 and U+EA38 keep that order. Action_deboss and Action_engrave at U+EA39 and
        /// U+EA3A put deboss first.
        /// </summary>
        public static readonly string Tab_path_engrave = "\uEA35";
        public static readonly string Tab_path_deboss = "\uEA36";
        public static readonly string Tab_engrave = "\uEA37";
        public static readonly string Tab_deboss = "\uEA38";
        public static readonly string Action_deboss = "\uEA39";
        public static readonly string Action_engrave = "\uEA3A";
        /// <summary>
        /// Spinning_dots is a single static glyph. Any animation has to come from the element that
        /// displays it, for example by rotating that element.
        /// </summary>
        public static readonly string Spinning_dots = "\uEA3B";
        /// <summary>
        /// Hide_pw (U+EA3C) and Show_pw (U+EA40) are not adjacent codes. Code that toggles between
        /// them must name both fields and must not step from one code to the other by arithmetic.
        /// </summary>
        public static readonly string Hide_pw = "\uEA3C";
        /// <summary>
        /// Add_machine and Manage_machines are U+EA3D and U+EA3E, between Hide_pw and Show_pw.
        /// Manage_machines_32 is U+EAD5 and Send_machine is U+E9A5.
        /// </summary>
        public static readonly string Add_machine = "\uEA3D";
        public static readonly string Manage_machines = "\uEA3E";
        public static readonly string Rename = "\uEA3F";
        public static readonly string Show_pw = "\uEA40";
        public static readonly string Usb = "\uEA41";
        public static readonly string Wifi = "\uEA42";
        public static readonly string Add_vertical_line = "\uEA43";
        public static readonly string Add_horizontal_line = "\uEA44";
        /// <summary>
        /// Filmstrip_show, _hide, _lock, _unlock and _protected are consecutive, U+EA45 to U+EA49.
        /// They are separate from Filmstrip at U+E932 and from Filmstrip_resize_off and _on at
        /// U+EB28 and U+EB29. A state index from 0 to 4 added to U+EA45 follows this order, so
        /// index 3 gives U+EA48, which is Filmstrip_unlock.
        /// </summary>
        public static readonly string Filmstrip_show = "\uEA45";
        public static readonly string Filmstrip_hide = "\uEA46";
        public static readonly string Filmstrip_lock = "\uEA47";
        public static readonly string Filmstrip_unlock = "\uEA48";
        public static readonly string Filmstrip_protected = "\uEA49";
        public static readonly string Remove_background = "\uEA4A";
        public static readonly string Break_apart = "\uEA4B";
        /// <summary>
        /// Download and Upload are adjacent, U+EA4C then U+EA4D. Upload_24 at U+EB51 has no
        /// Download counterpart in this class.
        /// </summary>
        public static readonly string Download = "\uEA4C";
        public static readonly string Upload = "\uEA4D";
        public static readonly string Add_sample_design = "\uEA4E";
        public static readonly string Update_firmware = "\uEA4F";
        public static readonly string Export = "\uEA50";
        /// <summary>
        /// Save (U+EA51) and Save_as (U+EA52) are consecutive, with Save_flyout apart at U+EA5E.
        /// The _32 forms Save_32, Save_as_32 and Save_flyout_32 are consecutive at U+EAE3 to
        /// U+EAE5.
        /// </summary>
        public static readonly string Save = "\uEA51";
        public static readonly string Save_as = "\uEA52";
        /// <summary>
        /// Warning is U+EA53, and Atention_alert_24 near the end copies this value, so editing this
        /// literal changes both fields. Warning_x2 (U+EA58) and Warning_32 (U+EB81) are separate
        /// codes that the copy does not follow.
        /// </summary>
        public static readonly string Warning = "\uEA53";
        /// <summary>
        /// Preset_12x12, 12x24, 24x12 and 24x24 are U+EA54 to U+EA57. Preset_12x24 and Preset_24x12
        /// are different codes one apart, so choosing a preset by width and height has to keep the
        /// two numbers in the order the field names use.
        /// </summary>
        public static readonly string Preset_12x12 = "\uEA54";
        public static readonly string Preset_12x24 = "\uEA55";
        public static readonly string Preset_24x12 = "\uEA56";
        public static readonly string Preset_24x24 = "\uEA57";
        public static readonly string Warning_x2 = "\uEA58";
        public static readonly string Card_label_collecion = "\uEA59";
        public static readonly string Card_label_embroidery = "\uEA5A";
        public static readonly string Card_label_pdf = "\uEA5B";
        /// <summary>
        /// The two synchronization-state fields here, U+EA5C and U+EA5D, put the cannot-synchronize
        /// state first. They share no code with Sync (the digit one), with Sync_16 at U+EAAD, or
        /// with the similarly named _32 state fields at U+EB74 and U+EB82.
        /// </summary>
        public static readonly string Quasabex_cannotsynchronize = "\uEA5C";
        public static readonly string Quasabex_synchronizing = "\uEA5D";
        public static readonly string Save_flyout = "\uEA5E";
        public static readonly string Convert_to_pen_shapes = "\uEA5F";
        public static readonly string Txt = "\uEA60";
        public static readonly string Card_label_svg = "\uEA61";
        public static readonly string Card_label_txt = "\uEA62";
        public static readonly string Tab_edo = "\uEA63";
        public static readonly string Notification_overlay = "\uEA64";
        public static readonly string Accesories_16 = "\uEA65";
        /// <summary>
        /// The small arrows mix sizes and interleave with other glyphs. Arrow_down_8 and _16 are
        /// U+EA66 and U+EA67, Arrow_left_8 and _16 are U+EA68 and U+EA69, and
        /// Edit_existing_quilt_56 takes U+EA6A. Then come Arrow_right_8 and _16, followed by
        /// Arrow_top_16 and Arrow_up_8. No field is named exactly Arrow_up_16, so a name built from
        /// a direction and a size does not find the upward 16 form.
        /// </summary>
        public static readonly string Arrow_down_8 = "\uEA66";
        public static readonly string Arrow_down_16 = "\uEA67";
        public static readonly string Arrow_left_8 = "\uEA68";
        public static readonly string Arrow_left_16 = "\uEA69";
        public static readonly string Edit_existing_quilt_56 = "\uEA6A";
        public static readonly string Arrow_right_8 = "\uEA6B";
        public static readonly string Arrow_right_16 = "\uEA6C";
        public static readonly string Arrow_top_16 = "\uEA6D";
        public static readonly string Arrow_up_8 = "\uEA6E";
        public static readonly string Load_quilt_layout_56 = "\uEA6F";
        public static readonly string Baste_24 = "\uEA70";
        public static readonly string Blind_hem_24 = "\uEA71";
        public static readonly string Buttonhole_24 = "\uEA72";
        /// <summary>
        /// Cancel_8 and Cancel_16 are adjacent at U+EA73 and U+EA74, while Cancel_32 is U+EB10.
        /// Stop_24 near the end copies Cancel_32, so it shows the U+EB10 glyph rather than either
        /// of these. Close, at U+E984, is another separate code.
        /// </summary>
        public static readonly string Cancel_8 = "\uEA73";
        public static readonly string Cancel_16 = "\uEA74";
        public static readonly string Change_16 = "\uEA75";
        public static readonly string Crafting_24 = "\uEA76";
        public static readonly string Creator_cue_24 = "\uEA77";
        public static readonly string Delete_16 = "\uEA78";
        /// <summary>
        /// The fabric weights run heavy, light, medium, which is name order rather than weight
        /// order, for stretch at U+EA79 to U+EA7B and woven at U+EA7C to U+EA7E. The _16 forms
        /// repeat that order at U+EA91 to U+EA96, and the extra-heavy woven forms sit alone at
        /// U+EB03 and U+EB06. A light, medium, heavy scale must map each level by name, since light
        /// is the middle code: U+EA7A for stretch _24.
        /// </summary>
        public static readonly string Fabric_stretch_heavy_24 = "\uEA79";
        public static readonly string Fabric_stretch_light_24 = "\uEA7A";
        public static readonly string Fabric_stretch_medium_24 = "\uEA7B";
        public static readonly string Fabric_woven_heavy_24 = "\uEA7C";
        public static readonly string Fabric_woven_light_24 = "\uEA7D";
        public static readonly string Fabric_woven_medium_24 = "\uEA7E";
        public static readonly string Help_24 = "\uEA7F";
        public static readonly string Hem_24 = "\uEA80";
        public static readonly string Home_24 = "\uEA81";
        public static readonly string Library_24 = "\uEA82";
        public static readonly string More_24 = "\uEA83";
        public static readonly string Needle_position_24 = "\uEA84";
        public static readonly string Overcast_24 = "\uEA85";
        public static readonly string View_colors_32 = "\uEA86";
        public static readonly string Parts_16 = "\uEA87";
        public static readonly string View_fabric_32 = "\uEA88";
        public static readonly string View_wireframe_32 = "\uEA89";
        public static readonly string Settings_flyout = "\uEA8A";
        public static readonly string Language = "\uEA8B";
        public static readonly string Accesories_24 = "\uEA8C";
        public static readonly string Backward_16 = "\uEA8D";
        /// <summary>
        /// Check_circle_24 at U+EA8E is copied by Apply_64 near the end. Editing this literal also
        /// changes Apply_64, and an equality test cannot tell the two fields apart.
        /// </summary>
        public static readonly string Check_circle_24 = "\uEA8E";
        public static readonly string Embroidery_24 = "\uEA8F";
        /// <summary>
        /// Fabric_16 is U+EA90 and Fabric_32 is U+EACF. Fabric_24 near the end copies Fabric_32, so
        /// it shows the U+EACF glyph rather than a third code.
        /// </summary>
        public static readonly string Fabric_16 = "\uEA90";
        public static readonly string Fabric_stretch_heavy_16 = "\uEA91";
        public static readonly string Fabric_stretch_light_16 = "\uEA92";
        public static readonly string Fabric_stretch_medium_16 = "\uEA93";
        public static readonly string Fabric_woven_heavy_16 = "\uEA94";
        public static readonly string Fabric_woven_light_16 = "\uEA95";
        public static readonly string Fabric_woven_medium_16 = "\uEA96";
        public static readonly string Features_24 = "\uEA97";
        public static readonly string Folder_16 = "\uEA98";
        public static readonly string Forward_16 = "\uEA99";
        public static readonly string Getting_started_24 = "\uEA9A";
        public static readonly string Help_16 = "\uEA9B";
        public static readonly string Joyos_24 = "\uEA9C";
        public static readonly string Learn_24 = "\uEA9D";
        public static readonly string Maximze_16 = "\uEA9E";
        public static readonly string Minimize_16 = "\uEA9F";
        public static readonly string Quasabex_logo_square_24 = "\uEAA0";
        public static readonly string Needle_24 = "\uEAA1";
        /// <summary>
        /// Play_16 and Play_24 are adjacent at U+EAA2 and U+EAA3, smaller first. Segment_off_16 and
        /// Segment_on_16 at U+EAA8 and U+EAA9 follow the off-then-on order of the radio pairs.
        /// </summary>
        public static readonly string Play_16 = "\uEAA2";
        public static readonly string Play_24 = "\uEAA3";
        public static readonly string Project_reader_24 = "\uEAA4";
        public static readonly string Quilt_24 = "\uEAA5";
        public static readonly string Repeat_16 = "\uEAA6";
        public static readonly string Search_16 = "\uEAA7";
        public static readonly string Segment_off_16 = "\uEAA8";
        public static readonly string Segment_on_16 = "\uEAA9";
        public static readonly string Send_16 = "\uEAAA";
        public static readonly string Stabilizers_24 = "\uEAAB";
        public static readonly string Stitch_24 = "\uEAAC";
        public static readonly string Sync_16 = "\uEAAD";
        public static readonly string User_manual_24 = "\uEAAE";
        public static readonly string Design_placement_24 = "\uEAAF";
        public static readonly string Monitor_24 = "\uEAB0";
        public static readonly string Photo_designer_24 = "\uEAB1";
        public static readonly string Qr_24 = "\uEAB2";
        /// <summary>
        /// Plus_square_16 and Plus_square_24 are U+EAB3 and U+EAB4. Plus_square_32 is U+EB11, so
        /// only the first two step by one.
        /// </summary>
        public static readonly string Plus_square_16 = "\uEAB3";
        public static readonly string Plus_square_24 = "\uEAB4";
        public static readonly string Seam_24 = "\uEAB5";
        public static readonly string Seam_overcast_24 = "\uEAB6";
        public static readonly string See_detail_24 = "\uEAB7";
        public static readonly string Settings_24 = "\uEAB8";
        public static readonly string Sew_on_button_24 = "\uEAB9";
        public static readonly string Sewing_assistant_24 = "\uEABA";
        /// <summary>
        /// Stitch_16 is U+EABB, which comes after Stitch_24 at U+EAAC, and Stitch_length_24 and
        /// Stitch_width_24 follow at U+EABC and U+EABD. Here the smaller variant does not come
        /// first.
        /// </summary>
        public static readonly string Stitch_16 = "\uEABB";
        public static readonly string Stitch_length_24 = "\uEABC";
        public static readonly string Stitch_width_24 = "\uEABD";
        public static readonly string Studio_24 = "\uEABE";
        public static readonly string Tension_24 = "\uEABF";
        public static readonly string Vault_24 = "\uEAC0";
        public static readonly string Zipper_24 = "\uEAC1";
        /// <summary>
        /// Load_device_32, Load_library_32 and Load_vault_32 are consecutive at U+EAC2 to U+EAC4.
        /// Their base forms are not: Load_device is U+E971, Load_library U+E973 and Load_vault
        /// U+E9B1.
        /// </summary>
        public static readonly string Load_device_32 = "\uEAC2";
        public static readonly string Load_library_32 = "\uEAC3";
        public static readonly string Load_vault_32 = "\uEAC4";
        public static readonly string Multiple_block_selected_64 = "\uEAC5";
        /// <summary>
        /// Move_down_32, Move_to_bottom_32, Move_to_top_32 and Move_up_32 are U+EAC6 to U+EAC9 in
        /// alphabetical order, so a list ordered by movement does not follow code order.
        /// Move_color_down and Move_color_up at U+E950 and U+E951 are separate fields.
        /// </summary>
        public static readonly string Move_down_32 = "\uEAC6";
        public static readonly string Move_to_bottom_32 = "\uEAC7";
        public static readonly string Move_to_top_32 = "\uEAC8";
        public static readonly string Move_up_32 = "\uEAC9";
        public static readonly string Quilt_block_edit_32 = "\uEACA";
        /// <summary>
        /// From Copy_32 at U+EACB to Zoom_to_rectangle_32 at U+EAF2 runs forty consecutive codes
        /// whose names are in alphabetical order. That order holds only inside this run. Unlock_32
        /// (U+EB05), Cancel_32 (U+EB10) and other later _32 fields come after it, so the
        /// alphabetical position of a _32 name does not predict its code.
        /// </summary>
        public static readonly string Copy_32 = "\uEACB";
        public static readonly string Cut_32 = "\uEACC";
        public static readonly string Delete_32 = "\uEACD";
        public static readonly string Edit_fabric_32 = "\uEACE";
        public static readonly string Fabric_32 = "\uEACF";
        public static readonly string Height_32 = "\uEAD0";
        public static readonly string Home_32 = "\uEAD1";
        public static readonly string Info_32 = "\uEAD2";
        public static readonly string Layers_32 = "\uEAD3";
        /// <summary>
        /// Lock_32 is U+EAD4, inside the alphabetical run, while Unlock_32 is U+EB05, forty-nine
        /// codes higher. A lock toggle therefore names both fields.
        /// </summary>
        public static readonly string Lock_32 = "\uEAD4";
        public static readonly string Manage_machines_32 = "\uEAD5";
        public static readonly string Minus_32 = "\uEAD6";
        public static readonly string Multiple_select_32 = "\uEAD7";
        public static readonly string Output_32 = "\uEAD8";
        public static readonly string Pan_32 = "\uEAD9";
        public static readonly string Paste_32 = "\uEADA";
        public static readonly string Plus_32 = "\uEADB";
        public static readonly string Print_32 = "\uEADC";
        public static readonly string Quick_help_32 = "\uEADD";
        public static readonly string Quilt_block_32 = "\uEADE";
        public static readonly string Quilt_design_32 = "\uEADF";
        public static readonly string Redo_32 = "\uEAE0";
        public static readonly string Rename_32 = "\uEAE1";
        public static readonly string Reset_32 = "\uEAE2";
        public static readonly string Save_32 = "\uEAE3";
        public static readonly string Save_as_32 = "\uEAE4";
        public static readonly string Save_flyout_32 = "\uEAE5";
        public static readonly string Seam_allowance_32 = "\uEAE6";
        public static readonly string Select_all_32 = "\uEAE7";
        public static readonly string Select_none_32 = "\uEAE8";
        public static readonly string Select_rectangle_32 = "\uEAE9";
        public static readonly string Settings_32 = "\uEAEA";
        public static readonly string Show_fabric_flyout_32 = "\uEAEB";
        public static readonly string Undo_32 = "\uEAEC";
        public static readonly string Width_32 = "\uEAED";
        public static readonly string Zoom_in_32 = "\uEAEE";
        public static readonly string Zoom_out_32 = "\uEAEF";
        public static readonly string Zoom_to_all_32 = "\uEAF0";
        public static readonly string Zoom_to_canvas_32 = "\uEAF1";
        public static readonly string Zoom_to_rectangle_32 = "\uEAF2";
        /// <summary>
        /// Quilt_app_48 at U+EAF3 is one of several app fields with _32, _44 and _48 forms placed
        /// apart. For example, Quilt_app_32 is U+EB18 and Quilt_app_44 is U+EB1E.
        /// </summary>
        public static readonly string Quilt_app_48 = "\uEAF3";
        /// <summary>
        /// Fabric_leather_16 comes before _24, at U+EAF4 and U+EAF5, but Fabric_vinyl_24 comes
        /// before _16, at U+EAF6 and U+EAF7. Size order within a material is not fixed.
        /// </summary>
        public static readonly string Fabric_leather_16 = "\uEAF4";
        public static readonly string Fabric_leather_24 = "\uEAF5";
        public static readonly string Fabric_vinyl_24 = "\uEAF6";
        public static readonly string Fabric_vinyl_16 = "\uEAF7";
        public static readonly string Apps_32 = "\uEAF8";
        /// <summary>
        /// Arrow_light_down, _left, _right and _up_32 are U+EAF9 to U+EAFC, in alphabetical
        /// direction order. The _16_in_32 arrows at U+EB3A to U+EB3D use right, down, up, left
        /// instead, and the Dpad fields use another order again.
        /// </summary>
        public static readonly string Arrow_light_down_32 = "\uEAF9";
        public static readonly string Arrow_light_left_32 = "\uEAFA";
        public static readonly string Arrow_light_right_32 = "\uEAFB";
        public static readonly string Arrow_light_up_32 = "\uEAFC";
        public static readonly string Folders_32 = "\uEAFD";
        public static readonly string Star_32 = "\uEAFE";
        public static readonly string Album_32 = "\uEAFF";
        public static readonly string Recent_32 = "\uEB00";
        public static readonly string Fill_a_mat = "\uEB01";
        public static readonly string Zoom_flyout_32 = "\uEB02";
        public static readonly string Fabric_woven_extra_heavy_24 = "\uEB03";
        public static readonly string Design_booklet = "\uEB04";
        public static readonly string Unlock_32 = "\uEB05";
        public static readonly string Fabric_woven_extra_heavy_16 = "\uEB06";
        public static readonly string Quilt_overview_32 = "\uEB07";
        /// <summary>
        /// Show_rows_32, Show_blocks_32 and Show_patches_32 are U+EB08 to U+EB0A, and Show_quilt,
        /// with no size suffix, follows at U+EB0B.
        /// </summary>
        public static readonly string Show_rows_32 = "\uEB08";
        public static readonly string Show_blocks_32 = "\uEB09";
        public static readonly string Show_patches_32 = "\uEB0A";
        public static readonly string Show_quilt = "\uEB0B";
        public static readonly string Tag = "\uEB0C";
        public static readonly string Flip_horizontally_32 = "\uEB0D";
        public static readonly string Rotate_45_32 = "\uEB0E";
        public static readonly string Rotate_90_32 = "\uEB0F";
        /// <summary>
        /// Cancel_32 at U+EB10 is copied by Stop_24 near the end. The two fields hold equal
        /// strings, and a change here moves both.
        /// </summary>
        public static readonly string Cancel_32 = "\uEB10";
        public static readonly string Plus_square_32 = "\uEB11";
        public static readonly string Units_32 = "\uEB12";
        /// <summary>
        /// The five smiley fields occupy consecutive codes U+EB13 to U+EB17. Code that builds a
        /// rating scale from them depends on this order only if it computes codes. Referring to
        /// each field by name keeps working even if the font is reordered.
        /// </summary>
        public static readonly string Smiley_grinning_face_smiling_eyes_32x32 = "\uEB13";
        public static readonly string Smiley_smiling_face_smiling_eyes_32x32 = "\uEB14";
        public static readonly string Smiley_neutral_face_32x32 = "\uEB15";
        public static readonly string Smiley_disappointed_face_32x32 = "\uEB16";
        public static readonly string Smiley_angry_face_32x32 = "\uEB17";
        public static readonly string Quilt_app_32 = "\uEB18";
        public static readonly string Crafting_app_32 = "\uEB19";
        public static readonly string Photo_designer_app_32 = "\uEB1A";
        public static readonly string Design_placement_app_32 = "\uEB1B";
        public static readonly string Monitor_app_32 = "\uEB1C";
        /// <summary>
        /// Crafting_app_441 (U+EB1D) and Crafting_app_44 (U+EB4F) are two fields with different
        /// codes. Writing one where the other is meant still compiles and shows the other glyph.
        /// </summary>
        public static readonly string Crafting_app_441 = "\uEB1D";
        public static readonly string Quilt_app_44 = "\uEB1E";
        public static readonly string Qr_app_32 = "\uEB1F";
        public static readonly string Monitor_app_44 = "\uEB20";
        public static readonly string Qr_app_44 = "\uEB21";
        public static readonly string Design_placement_app_44 = "\uEB22";
        public static readonly string Photo_designer_app_44 = "\uEB23";
        public static readonly string Emboidery_app_32 = "\uEB24";
        public static readonly string Embroidery_app_44 = "\uEB25";
        public static readonly string Rotate_180_44 = "\uEB26";
        public static readonly string Disable_resize_44 = "\uEB27";
        public static readonly string Filmstrip_resize_off = "\uEB28";
        public static readonly string Filmstrip_resize_on = "\uEB29";
        public static readonly string Store_24 = "\uEB2A";
        public static readonly string Store_32 = "\uEB2B";
        public static readonly string Test_cut_44 = "\uEB2C";
        /// <summary>
        /// Position_bottom_left, _bottom_right, _center, _top_left and _top_right_44 take U+EB2D to
        /// U+EB31 in alphabetical order, so center falls in the middle at U+EB2F. A position chosen
        /// by index must follow this order, so index 3 gives U+EB30, top left.
        /// </summary>
        public static readonly string Position_bottom_left_44 = "\uEB2D";
        public static readonly string Position_bottom_right_44 = "\uEB2E";
        public static readonly string Position_center_44 = "\uEB2F";
        public static readonly string Position_top_left_44 = "\uEB30";
        public static readonly string Position_top_right_44 = "\uEB31";
        /// <summary>
        /// Edit at U+EB32 is copied by Edit_24 near the end, so the two fields are equal.
        /// Edit_image (U+E9C7) and Edit_fabric_32 (U+EACE) are unrelated codes.
        /// </summary>
        public static readonly string Edit = "\uEB32";
        public static readonly string User_44 = "\uEB33";
        public static readonly string Rocket_44 = "\uEB34";
        public static readonly string Make_quilt_32 = "\uEB35";
        /// <summary>
        /// Checkbox_uncheckable_32, _checked_32 and _unchecked_32 are U+EB36 to U+EB38, with
        /// checked before unchecked, the same order as Box_checked and Box_unchecked at U+E9C5 and
        /// U+E9C6. The uncheckable state has no counterpart without the _32 suffix.
        /// </summary>
        public static readonly string Checkbox_uncheckable_32 = "\uEB36";
        public static readonly string Checkbox_checked_32 = "\uEB37";
        public static readonly string Checkbox_unchecked_32 = "\uEB38";
        public static readonly string Hoop_56 = "\uEB39";
        public static readonly string Arrow_right_16_in_32 = "\uEB3A";
        public static readonly string Arrow_down_16_in_32 = "\uEB3B";
        public static readonly string Arrow_up_16_in_32 = "\uEB3C";
        public static readonly string Arrow_left_16_in_32 = "\uEB3D";
        public static readonly string Zoom_to_block_32 = "\uEB3E";
        public static readonly string Label_mat_24x24_32 = "\uEB3F";
        public static readonly string Label_mat_12x12_32 = "\uEB40";
        public static readonly string Label_mat_24x12_pt_32 = "\uEB41";
        public static readonly string Label_mat_24x12_ls_32 = "\uEB42";
        public static readonly string Quasabex_square_logo_32 = "\uEB43";
        public static readonly string Quasabex_square_logo_44 = "\uEB44";
        public static readonly string Vault_app_44 = "\uEB45";
        public static readonly string Vault_app_32 = "\uEB46";
        /// <summary>
        /// The eight Dpad fields run from U+EB47 to U+EB4E, in the order tl, left, bl, down, br,
        /// right, tr, up. Code that maps a direction to an index must follow this order or use the
        /// names directly.
        /// </summary>
        public static readonly string Dpad_tl_32 = "\uEB47";
        public static readonly string Dpad_left_32 = "\uEB48";
        public static readonly string Dpad_bl_32 = "\uEB49";
        public static readonly string Dpad_down_32 = "\uEB4A";
        public static readonly string Dpad_br_32 = "\uEB4B";
        public static readonly string Dpad_right_32 = "\uEB4C";
        public static readonly string Dpad_tr_32 = "\uEB4D";
        public static readonly string Dpad_up_32 = "\uEB4E";
        public static readonly string Crafting_app_44 = "\uEB4F";
        public static readonly string Seam_allowance_44 = "\uEB50";
        public static readonly string Upload_24 = "\uEB51";
        public static readonly string Album_arrow_24 = "\uEB52";
        public static readonly string Album_plus_24 = "\uEB53";
        public static readonly string All_designs_vault_24 = "\uEB54";
        public static readonly string Album_24 = "\uEB55";
        public static readonly string Recent_24 = "\uEB56";
        public static readonly string All_designs_vault_32 = "\uEB57";
        /// <summary>
        /// Tree_closed, Tree_open and Tree_indent are consecutive codes, U+EB58 to U+EB5A. A tree
        /// row built by concatenating these strings gets one character per glyph, so its Length
        /// equals the number of glyphs it shows.
        /// </summary>
        public static readonly string Tree_closed = "\uEB58";
        public static readonly string Tree_open = "\uEB59";
        public static readonly string Tree_indent = "\uEB5A";
        public static readonly string Tab_view_32 = "\uEB5B";
        public static readonly string Card_quilt = "\uEB5C";
        /// <summary>
        /// Border_cornerpiece_32, Border_miter_32, Border_short_top_32 and Border_long_top_32 take
        /// U+EB5D to U+EB60. Quilt_border_32 follows, then the four sashing fields at U+EB62 to
        /// U+EB65, starting with the corner piece.
        /// </summary>
        public static readonly string Border_cornerpiece_32 = "\uEB5D";
        public static readonly string Border_miter_32 = "\uEB5E";
        public static readonly string Border_short_top_32 = "\uEB5F";
        public static readonly string Border_long_top_32 = "\uEB60";
        public static readonly string Quilt_border_32 = "\uEB61";
        public static readonly string Sashing_corner_piece_32 = "\uEB62";
        public static readonly string Sashing_horizontal_32 = "\uEB63";
        public static readonly string Sashing_vertical_32 = "\uEB64";
        public static readonly string Sashing_32 = "\uEB65";
        public static readonly string Block_size_32 = "\uEB66";
        /// <summary>
        /// Chevron_down_16, _left_16, _right_16 and _up_16 are U+EB67 to U+EB6A in alphabetical
        /// order. Chevron_left and Chevron_right without a suffix are U+E930 and U+E931, so a _16
        /// chevron is not the base code plus a fixed step.
        /// </summary>
        public static readonly string Chevron_down_16 = "\uEB67";
        public static readonly string Chevron_left_16 = "\uEB68";
        public static readonly string Chevron_right_16 = "\uEB69";
        public static readonly string Chevron_up_16 = "\uEB6A";
        public static readonly string Eraser_32 = "\uEB6B";
        public static readonly string Hold_down_stitches_44 = "\uEB6C";
        public static readonly string Overlap_44 = "\uEB6D";
        public static readonly string Columns_44 = "\uEB6E";
        public static readonly string Rows_44 = "\uEB6F";
        public static readonly string Camera_flash_44 = "\uEB70";
        public static readonly string Type_camera_capture_16 = "\uEB71";
        public static readonly string Cyvarix_icon_frame_32 = "\uEB72";
        public static readonly string Cyvarix_brand_logo = "\uEB73";
        public static readonly string Cyvarix_cannotsynchronize_32 = "\uEB74";
        /// <summary>
        /// The _32 pillar and plan fields at U+EB75 to U+EB79 hold inspire, create, elite, enhanced
        /// and essential. The _24 run at U+EB7A to U+EB7F adds learn between inspire and create,
        /// and Pillar_learn_32 comes last at U+EB80. The step from a _32 field to its _24 form
        /// therefore varies: Pillar_inspire moves five codes, from U+EB75 to U+EB7A, but Plan_elite
        /// moves six, from U+EB77 to U+EB7D.
        /// </summary>
        public static readonly string Pillar_inspire_32 = "\uEB75";
        public static readonly string Pillar_create_32 = "\uEB76";
        public static readonly string Plan_elite_32 = "\uEB77";
        public static readonly string Plan_enhanced_32 = "\uEB78";
        public static readonly string Plan_essential_32 = "\uEB79";
        public static readonly string Pillar_inspire_24 = "\uEB7A";
        public static readonly string Pillar_learn_24 = "\uEB7B";
        public static readonly string Pillar_create_24 = "\uEB7C";
        public static readonly string Plan_elite_24 = "\uEB7D";
        public static readonly string Plan_enhanced_24 = "\uEB7E";
        public static readonly string Plan_essential_24 = "\uEB7F";
        public static readonly string Pillar_learn_32 = "\uEB80";
        public static readonly string Warning_32 = "\uEB81";
        public static readonly string Cyvarix_synchronizing_32 = "\uEB82";
        public static readonly string Cyvarix_not_signed_in_32 = "\uEB83";
        public static readonly string Cyvarix_signed_in_32 = "\uEB84";
        /// <summary>
        /// Design_catalog_32, _24, _44 and _16 are U+EB85, U+EB86, U+EB8B and U+EB90, so each size
        /// is picked by its own field.
        /// </summary>
        public static readonly string Design_catalog_32 = "\uEB85";
        public static readonly string Design_catalog_24 = "\uEB86";
        public static readonly string Type_ribbon_catalog = "\uEB87";
        public static readonly string Type_yarn_catalog = "\uEB88";
        public static readonly string Type_string_beads_catalog = "\uEB89";
        public static readonly string Type_catalog_with_resize = "\uEB8A";
        public static readonly string Design_catalog_44 = "\uEB8B";
        public static readonly string Tablet_44 = "\uEB8C";
        public static readonly string Phone_44 = "\uEB8D";
        public static readonly string Fabric_stash_32 = "\uEB8E";
        public static readonly string Type_catalog = "\uEB8F";
        public static readonly string Design_catalog_16 = "\uEB90";
        public static readonly string Capture_fabric_32 = "\uEB91";
        /// <summary>
        /// Icon1 holds the highest code here, U+EB92. Going by the one-per-line pattern, a glyph
        /// appended to the font after it would take U+EB93. Any new field must use whatever code
        /// the font actually assigns, since the value cannot be derived from the field's name.
        /// </summary>
        public static readonly string Icon1 = "\uEB92";

        // Names used by App.Shared, Fabric Stash and Crafting callers: size variants of glyphs
        // above where one exists, otherwise the next free code points.
        public static readonly string Apply_64 = Check_circle_24;
        /// <summary>
        /// Atention_alert_24 copies Warning (U+EA53) rather than Warning_32 or Warning_x2, so it
        /// shows the same glyph as Warning wherever it is used.
        /// </summary>
        public static readonly string Atention_alert_24 = Warning;
        /// <summary>
        /// Stop_24 copies Cancel_32 and so holds U+EB10. It does not follow Cancel_8 or Cancel_16.
        /// </summary>
        public static readonly string Stop_24 = Cancel_32;
        /// <summary>
        /// Camera_64 copies Camera at U+E9DC, not Camera_flash_44 (U+EB70) or
        /// Type_camera_capture_16 (U+EB71).
        /// </summary>
        public static readonly string Camera_64 = Camera;
        public static readonly string Edit_24 = Edit;
        /// <summary>
        /// Fabric_24 copies Fabric_32, U+EACF, not Fabric_16 at U+EA90. Choosing among Fabric_16,
        /// Fabric_24 and Fabric_32 therefore yields only two distinct glyph codes, not three.
        /// </summary>
        public static readonly string Fabric_24 = Fabric_32;
        /// <summary>
        /// Thumbs_up_16 starts new literal codes at U+EB93, one above Icon1. The glyph only appears
        /// if the icon font defines U+EB93, and the string itself carries no check that it does.
        /// </summary>
        public static readonly string Thumbs_up_16 = "\uEB93";
        /// <summary>
        /// Thumbs_down_16 is U+EB94, directly after Thumbs_up_16, so the up and down pair is
        /// adjacent.
        /// </summary>
        public static readonly string Thumbs_down_16 = "\uEB94";
        /// <summary>
        /// Machine_wash_24 (U+EB95) and Machine_24 (U+EB96) are the highest codes in the class.
        /// Machine_24 is distinct from Add_machine, Manage_machines and Send_machine, which use
        /// lower codes.
        /// </summary>
        public static readonly string Machine_wash_24 = "\uEB95";
        public static readonly string Machine_24 = "\uEB96";
    }
}
