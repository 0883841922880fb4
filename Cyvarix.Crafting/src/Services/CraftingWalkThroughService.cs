using System.Collections.Generic;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// The coach marks of the crafting home and canvas pages (the same steps those pages list), made
/// on first request in the current language; a page may replace a list.
/// </summary>
public class CraftingWalkThroughService : ICraftingWalkThroughService
{
    readonly II18n _i18n;

    public CraftingWalkThroughService(II18n i18n)
    {
        _i18n = i18n;
    }

    public List<CoachMarkItem> HomePageCoachmarkItems { get; set; }
    public List<CoachMarkItem> CanvasPageCoachmarkItems { get; set; }

    /// <summary>
    /// Built on the first call in the language current then. A later language change shows only
    /// after the list is set to null or replaced.
    /// </summary>
    public List<CoachMarkItem> GetHomePageCoachMarks() => HomePageCoachmarkItems ??= new List<CoachMarkItem>
    {
        Item(1, LanguageKeys.crafting_coachmark_loading_files_title, LanguageKeys.crafting_coachmark_loading_files_description, "Loading Files", CoachMarkPointerPosition.Right),
        Item(2, LanguageKeys.crafting_coachmark_add_machine_title, LanguageKeys.crafting_coachmark_add_machine_description, "Add Your Cutting Machine", CoachMarkPointerPosition.Right),
        Item(3, LanguageKeys.crafting_coachmark_select_canvas_title, LanguageKeys.crafting_coachmark_select_canvas_description, "Select a Canvas", CoachMarkPointerPosition.Left),
        Item(4, LanguageKeys.crafting_coachmark_recents_title, LanguageKeys.crafting_coachmark_recents_description, "Recent Projects", CoachMarkPointerPosition.Bottom),
    };

    /// <summary>
    /// Same caching as the home page list. Index gives the 1-based order of the steps.
    /// </summary>
    public List<CoachMarkItem> GetCanvasPageCoachMarks() => CanvasPageCoachmarkItems ??= new List<CoachMarkItem>
    {
        Item(1, LanguageKeys.crafting_coachmark_design_canvas_title, LanguageKeys.crafting_coachmark_design_canvas_description, "Design Canvas", CoachMarkPointerPosition.Right),
        Item(2, LanguageKeys.crafting_coachmark_left_toolbar_title, LanguageKeys.crafting_coachmark_left_toolbar_description, "Left Toolbar", CoachMarkPointerPosition.Right),
        Item(3, LanguageKeys.crafting_coachmark_top_toolbar_title, LanguageKeys.crafting_coachmark_top_toolbar_description, "Top Toolbar", CoachMarkPointerPosition.Top),
        Item(4, LanguageKeys.crafting_coachmark_filmstrip_title, LanguageKeys.crafting_coachmark_filmstrip_description, "Filmstrip", CoachMarkPointerPosition.Bottom),
        Item(5, LanguageKeys.crafting_coachmark_right_menu_title, LanguageKeys.crafting_coachmark_right_menu_description, "Right Side Menu Panels", CoachMarkPointerPosition.Left),
        Item(6, LanguageKeys.crafting_coachmark_quick_help_title, LanguageKeys.crafting_coachmark_quick_help_description, "Quick Help", CoachMarkPointerPosition.None),
    };

    /// <summary>
    /// Each key is passed together with its English hint, both for the title and for the
    /// description.
    /// </summary>
    CoachMarkItem Item(int index, LanguageKeys title, LanguageKeys description, string hint, CoachMarkPointerPosition pointer) => new()
    {
        Index = index,
        Title = _i18n.GetString2(title, hint),
        Description = _i18n.GetString2(description, hint),
        PointerPosition = pointer,
    };
}
