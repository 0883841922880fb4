/*
 * Supplies the localized coach-mark steps for the sewing assistant's walkthroughs. Each step is a
 * CoachMarkItem with a title, description, step index, pointer position and sometimes an image
 * name. Every text is fetched from the injected SAII18n by language key, and many pointer
 * positions and images are chosen from DisplayUtility.ViewportSize. The add-machine, new-user and
 * tips lists are built once in the constructor, so they keep the strings and viewport choices of
 * that moment. The learning-center and sewing lists and the single-step properties build new
 * objects on every read, so each read uses the current viewport.
 */
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Services;

namespace quasaBex.SewingAssistant.Walkthrough
{
    /// <summary>
    /// Holds no walkthrough progress; callers pick which list or single step to show and track the
    /// current step themselves.
    /// </summary>
    public class SewingWalkthrough : ISewingWalkthrough
    {
        /// <summary>
        /// Used for every Title and Description below; the computed properties call it again on
        /// each read, so their text is whatever the lookup returns at that time.
        /// </summary>
        private readonly SAII18n _sAI18N;

        /// <summary>
        /// Returns the same list instance each time, so changes a caller makes to it are seen by
        /// every later reader; the setter swaps in a whole new list.
        /// </summary>
        public List<CoachMarkItem> AddMachineWalkthroughItems
        {
            get => _addMachineWalkthroughItems;
            set => _addMachineWalkthroughItems = value;
        }
        /// <summary>
        /// The constructor never fills this one, so it reads as an empty list until a caller
        /// assigns one.
        /// </summary>
        public List<CoachMarkItem> MyMachineWalkthroughItems
        {
            get => _myMachineWalkthroughItems;
            set => _myMachineWalkthroughItems = value;
        }

        /// <summary>
        /// Rebuilt on every get, so two reads return different list instances, and changes made to
        /// a returned list don't persist.
        /// </summary>
        public List<CoachMarkItem> LearningCenterCoachMarks
        {
            get
            {
                return new()
                {
                    new ()
                    {
                        // In a compact viewport this step points TopLeft, otherwise RightCentered;
                        // the next step switches between RightBottom and RightCentered.
                        Index = 0,
                        Title = _sAI18N.GetString(LanguageKeys.learning_center_item_coachmark1_title),
                        Description =  _sAI18N.GetString(LanguageKeys.learning_center_item_coachmark1_desc),
                        PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.TopLeft : CoachMarkPointerPosition.RightCentered
                    },
                    new ()
                    {
                        Index = 1,
                        Title = _sAI18N.GetString(LanguageKeys.learning_center_item_coachmark2_title),
                        Description =  _sAI18N.GetString(LanguageKeys.learning_center_item_coachmark2_desc),
                        PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.RightBottom : CoachMarkPointerPosition.RightCentered
                    }
                };
            }
        }

        /// <summary>
        /// Three sewing-screen steps, indices 0 to 2, also rebuilt on each read.
        /// </summary>
        public List<CoachMarkItem> SewingCoachMarks
        {
            get
            {
                return new()
                {
                    new ()
                    {
                        // Compact viewports point the three steps BottomLeft, BottomLeft, TopLeft;
                        // other viewports use LeftCentered, BottomCentered, LeftCentered.
                        Index = 0,
                        Title = _sAI18N.GetString(LanguageKeys.sewing_coachmark1_title),
                        Description =  _sAI18N.GetString(LanguageKeys.sewing_coachmark1_desc),
                        PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.BottomLeft : CoachMarkPointerPosition.LeftCentered
                    },
                    new ()
                    {
                        Index = 1,
                        Title = _sAI18N.GetString(LanguageKeys.sewing_coachmark2_title),
                        Description =  _sAI18N.GetString(LanguageKeys.sewing_coachmark2_desc),
                        PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.BottomLeft : CoachMarkPointerPosition.BottomCentered
                    },
                    new ()
                    {
                        Index = 2,
                        Title = _sAI18N.GetString(LanguageKeys.sewing_coachmark3_title),
                        Description =  _sAI18N.GetString(LanguageKeys.sewing_coachmark3_desc),
                        PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.TopLeft : CoachMarkPointerPosition.LeftCentered
                    }
                };
            }
        }

        /// <summary>
        /// Filled in the constructor; the setter replaces the whole list.
        /// </summary>
        public List<CoachMarkItem> TipsAndTricksWalkthroughItems
        {
            get => _tipsAndTricksWalkthroughItems;
            set => _tipsAndTricksWalkthroughItems = value;
        }

        /// <summary>
        /// Backed by _newuserItemsWalkthroughItems, which the constructor fills with two steps.
        /// </summary>
        public List<CoachMarkItem> NewUserWalkthroughItems
        {
            get => _newuserItemsWalkthroughItems;
            set => _newuserItemsWalkthroughItems = value;
        }

        /// <summary>
        /// The my-machine single steps form one sequence by Index: switch machine 0, tab 1, tab
        /// part two 2, delete 3, learning center 4, tips 5, new user 6. This step sets no
        /// PointerPosition, so it keeps CoachMarkItem's default.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughTabPart2 => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark3_title_v2),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark3_desc_v2),
            Index = 2
        };

        /// <summary>
        /// Shares index 1 and the same language keys with MyMachineWalkthroughTabMyMachine; the
        /// only difference is that this one always points TopLeft.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughTabPart1 => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark2_title),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark2_desc_v2),
            PointerPosition = CoachMarkPointerPosition.TopLeft,
            Index = 1
        };

        /// <summary>
        /// Points BottomLeft in a compact viewport and TopLeft otherwise.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughTabMyMachine => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark2_title),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark2_desc_v2),
            PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.BottomLeft : CoachMarkPointerPosition.TopLeft,
            Index = 1
        };

        /// <summary>
        /// A compact viewport gives BottomLeft; any other viewport gives RightBottom.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughSwitchMachine => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark1_title_v2),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark1_desc_v2),
            Index = 0,
            PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.BottomLeft : CoachMarkPointerPosition.RightBottom
        };

        /// <summary>
        /// Points RightBottom in every viewport.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughDeleteMachine => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark4_title_v2),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark4_desc_v2),
            PointerPosition = CoachMarkPointerPosition.RightBottom,
            Index = 3
        };

        /// <summary>
        /// Only non-compact viewports get an image name; compact ones get an empty ImgUrl, and the
        /// pointer changes from BottomLeft to LeftBottom.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughLearningCenter => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark6_title_v2),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark6_desc_v2),
            PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.LeftBottom : CoachMarkPointerPosition.BottomLeft,
            ImgUrl = DisplayUtility.ViewportSize == ViewportSize.Compact ? "" : "wt_5_sahome",
            Index = 4
        };

        /// <summary>
        /// Follows the same viewport rules as the learning-center step, with its own image name and
        /// index 5.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughTips => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark7_title),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark7_desc_v2),
            PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.LeftBottom : CoachMarkPointerPosition.BottomLeft,
            ImgUrl = DisplayUtility.ViewportSize == ViewportSize.Compact ? "" : "wt_6_sahome",
            Index = 5
        };

        /// <summary>
        /// A single step rather than a list: index 0, pointing TopLeft in compact viewports and
        /// LeftCentered otherwise.
        /// </summary>
        public CoachMarkItem SewingSettingsWalkthroughItem => new()
        {
            Index = 0,
            Title = _sAI18N.GetString(LanguageKeys.sewing_seting_coachmark1_title),
            Description = _sAI18N.GetString(LanguageKeys.sewing_settings_coachmark1_desc),
            PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.TopLeft : CoachMarkPointerPosition.LeftCentered
        };

        /// <summary>
        /// The pointer stays LeftBottom in every viewport; only the image depends on the viewport.
        /// </summary>
        public CoachMarkItem MyMachineWalkthroughNewUser => new()
        {
            Title = _sAI18N.GetString(LanguageKeys.myMachine_coachmark5_title),
            Description = _sAI18N.GetString(LanguageKeys.myMachine_coachmark5_desc),
            PointerPosition = CoachMarkPointerPosition.LeftBottom,
            ImgUrl = DisplayUtility.ViewportSize == ViewportSize.Compact ? "" : "wt_4_sahome",
            Index = 6
        };

        /// <summary>
        /// Field initializers run before the constructor body, which then replaces the add-machine,
        /// new-user and tips lists; the my-machine list keeps its initial empty list.
        /// </summary>
        List<CoachMarkItem> _addMachineWalkthroughItems = new();
        List<CoachMarkItem> _myMachineWalkthroughItems = new();
        List<CoachMarkItem> _quasaBexHomeWalkthroughItems = new();
        List<CoachMarkItem> _tipsAndTricksWalkthroughItems = new();
        List<CoachMarkItem> _newuserItemsWalkthroughItems = new();
        /// <summary>
        /// For the stored lists, the viewport is read only here, so their pointers and images keep
        /// the placement chosen at construction.
        /// </summary>
        public SewingWalkthrough(SAII18n sAI18N)
        {
            // Must be assigned before the lists below are built, because every item initializer
            // calls it.
            _sAI18N = sAI18N;
            // Three add-machine steps, indices 0 to 2; the middle step gets an image and a
            // RightCentered pointer only outside compact viewports.
            _addMachineWalkthroughItems = new()
            {
                new CoachMarkItem{
                    // The first step sets neither PointerPosition nor ImgUrl, so both keep
                    // CoachMarkItem's defaults.
                    Title = _sAI18N.GetString(LanguageKeys.addmachine_coachmark1_title),
                    Description = _sAI18N.GetString(LanguageKeys.addmachine_coachmark1_desc),
                    Index = 0
                },
                new CoachMarkItem{
                    Title = _sAI18N.GetString(LanguageKeys.addmachine_coachmark2_title_v2),
                    Description = _sAI18N.GetString(LanguageKeys.addmachine_coachmark2_desc),
                    Index = 1,
                    ImgUrl = DisplayUtility.ViewportSize == ViewportSize.Compact ? "" : "wt_1_addmachine",
                    PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.BottomLeft : CoachMarkPointerPosition.RightCentered
                },
                new CoachMarkItem{
                    Title = _sAI18N.GetString(LanguageKeys.addmachine_coachmark3_title),
                    Description = _sAI18N.GetString(LanguageKeys.addmachine_coachmark3_desc_v2),
                    PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.LeftBottom : CoachMarkPointerPosition.BottomRight,
                    Index = 2
                }
            };

            // The first new-user step always points TopLeft; the second points RightBottom in
            // compact viewports and RightCentered otherwise.
            _newuserItemsWalkthroughItems = new()
            {
                new CoachMarkItem
                {
                    Title = _sAI18N.GetString(LanguageKeys.newuser_coachmark1_title),
                    Description = _sAI18N.GetString(LanguageKeys.newuser_coachmark1_desc),
                    PointerPosition = CoachMarkPointerPosition.TopLeft,
                    Index = 0
                },
                new CoachMarkItem
                {
                    Title = _sAI18N.GetString(LanguageKeys.newuser_coachmark2_title),
                    Description = _sAI18N.GetString(LanguageKeys.newuser_coachmark2_desc),
                    PointerPosition = DisplayUtility.ViewportSize == ViewportSize.Compact ? CoachMarkPointerPosition.RightBottom : CoachMarkPointerPosition.RightCentered,
                    Index = 1
                }
            };

            // A single step at index 0 with a fixed BottomLeft pointer and no image.
            _tipsAndTricksWalkthroughItems = new()
            {
                new CoachMarkItem
                {
                    Title = _sAI18N.GetString(LanguageKeys.tipsandtricks_coachmark1_title),
                    Description = _sAI18N.GetString(LanguageKeys.tipsandtricks_coachmark1_desc),
                    PointerPosition = CoachMarkPointerPosition.BottomLeft,
                    Index = 0
                }
            };


        }

    }
}
