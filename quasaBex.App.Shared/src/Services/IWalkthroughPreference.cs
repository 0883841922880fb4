/*
 * Declares thirteen read-write boolean walkthrough flags, one per screen or feature, plus an
 * app-tour coach-mark flag among them, alongside Reset, Set and BeginAppTour.
 */
namespace quasaBex.App.Shared.Services
{
    public interface IWalkthroughPreference
    {
        public bool AddMachineWalkthrough { get; set; }
        public bool AddMachineButtonWalkthrough { get; set; }
        public bool MyMachineWalkthrough { get; set; }
        public bool SewnetHomeWalkthrough { get; set; }
        public bool SewnetMyMachineWalkthroug { get; set; }
        public bool TipsAndTricksWalkthrough { get; set; }
        public bool NewUserWalkthrough { get; set; }
        public bool LearningCenterWalkthrough { get; set; }
        public bool SewingWalkthrough { get; set; }
        public bool SewingSettingsWalkthrough { get; set; }
        public bool AppTourCoachMarkEnabled { get; set; }
        void Reset();
        void Set();
        void BeginAppTour();
        /// <summary>
        /// The crafting flags sit apart from the rest, with their own bulk calls
        /// SetCraftingWalkthroughs and ResetCraftingWalkthroughs.
        /// </summary>
        public bool CraftingHomeWalkthrough { get; set; }
        public bool CraftingCanvasWalkthrough { get; set; }
        void SetCraftingWalkthroughs();
        void ResetCraftingWalkthroughs();
    }
}
