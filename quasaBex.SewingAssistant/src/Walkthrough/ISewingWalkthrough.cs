/*
 * Supplies coach-mark items for the app's guided walkthroughs: settable lists for the add-machine,
 * tips-and-tricks and new-user flows, read-only single marks for individual My Machine steps and
 * settings, and read-only lists for the learning center and sewing screens.
 */
using quasaBex.App.Shared.Models;

namespace quasaBex.SewingAssistant.Walkthrough;

public interface ISewingWalkthrough
{
    List<CoachMarkItem> AddMachineWalkthroughItems { get; set; }
    List<CoachMarkItem> TipsAndTricksWalkthroughItems { get; set; } 
    List<CoachMarkItem> NewUserWalkthroughItems { get; set; } 

    CoachMarkItem MyMachineWalkthroughTabPart1 { get; }
    CoachMarkItem MyMachineWalkthroughTabMyMachine { get; }
    CoachMarkItem MyMachineWalkthroughTabPart2 { get; }
    CoachMarkItem MyMachineWalkthroughSwitchMachine { get; }
    CoachMarkItem MyMachineWalkthroughDeleteMachine { get; }
    CoachMarkItem MyMachineWalkthroughLearningCenter { get; }
    CoachMarkItem MyMachineWalkthroughTips { get; }
    CoachMarkItem SewingSettingsWalkthroughItem { get; } 
    CoachMarkItem MyMachineWalkthroughNewUser { get; } 

    List<CoachMarkItem> LearningCenterCoachMarks { get;  }
    List<CoachMarkItem> SewingCoachMarks { get;  }
}
