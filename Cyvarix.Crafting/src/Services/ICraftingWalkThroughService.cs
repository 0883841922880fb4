/*
 * Holds the coach mark lists for the home page and the canvas page, with a getter method for each
 * page's list.
 */
using System.Collections.Generic;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Services;

public interface ICraftingWalkThroughService
{
    List<CoachMarkItem> HomePageCoachmarkItems { get; set; }
    List<CoachMarkItem> CanvasPageCoachmarkItems { get; set; }

    List<CoachMarkItem> GetHomePageCoachMarks();
    List<CoachMarkItem> GetCanvasPageCoachMarks();
}
