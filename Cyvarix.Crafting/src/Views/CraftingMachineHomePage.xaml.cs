/*
 * Code-behind for the crafting home page that runs a first-visit walkthrough of coach marks, shows
 * a loading overlay during navigation and can strip handlers from its visual tree. When the page
 * appears and the walkthrough flag is unset, an intro card fades in; pressing next starts a
 * stepped coach mark at index 0. Each step index is broadcast with the messenger, and the left
 * panel and recent-files views answer through index-changed events that move the coach mark beside
 * them. Dismissing either card sets the walkthrough flag and unsubscribes those events, and the
 * view model can restart the tour through its trigger event.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using Enums = quasaBex.App.Shared.Enums;

namespace Cyvarix.Crafting.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CraftingMachineHomePage : ContentPage
    {
        #region Properties ...
        /// <summary>
        /// Assigned in OnBindingContextChanged rather than in the constructor, so it is only set
        /// once BindingContext holds a CraftingMachineHomePageViewModel.
        /// </summary>
        CraftingMachineHomePageViewModel _craftingHomePageViewModel;
        /// <summary>
        /// Kept only so the page can tell it when the page has appeared.
        /// </summary>
        private RecentFilesViewModel recentFilesViewModel;

        #endregion

        #region Constructor ...
        /// <summary>
        /// Holds the CraftingHomeWalkthrough flag that decides whether coach marks are shown on
        /// appearing.
        /// </summary>
        IWalkthroughPreference _walkthroughPreference;
        
        double defaultPositionX;
        /// <summary>
        /// Top of parentGrid, used as the vertical origin added to every PositionY the child views
        /// report.
        /// </summary>
        double defaultpositionY;
        private readonly II18n _i18n;

        public CraftingMachineHomePage(CraftingMachineHomePageViewModel craftingHomePageViewModel, RecentFilesViewModel recentFilesVM, II18n i18n, IWalkthroughPreference walkthroughPreference)
        {
            InitializeComponent();

            // Setting BindingContext runs OnBindingContextChanged, which fills
            // _craftingHomePageViewModel; the subscription below depends on this assignment coming
            // first.
            BindingContext = craftingHomePageViewModel;
            recentFilesViewModel = recentFilesVM;
            _craftingHomePageViewModel.TriggerCoachMarksEvent += _craftingHomePageViewModel_TriggerCoachMarksEvent;

            _walkthroughPreference = walkthroughPreference;
            _i18n = i18n;

            left_panel_view.CraftingHomeLeftPanelCoachMarkIndexChanged += OnLeftPanelCoachMarkIndexChanged;
            recent_files_view.RecentFilesViewCoachMarkIndexChanged += OnRecentFilesCoachMarkIndexChanged;
        }
        /// <summary>
        /// Restarts the tour: it clears the saved walkthrough state and reattaches the child-view
        /// handlers that a dismiss removed. Removing each handler before adding it leaves exactly
        /// one subscription even if none was removed.
        /// </summary>
        private async void _craftingHomePageViewModel_TriggerCoachMarksEvent(object sender, EventArgs e)
        {
            _walkthroughPreference.ResetCraftingWalkthroughs();
            left_panel_view.CraftingHomeLeftPanelCoachMarkIndexChanged -= OnLeftPanelCoachMarkIndexChanged;
            left_panel_view.CraftingHomeLeftPanelCoachMarkIndexChanged += OnLeftPanelCoachMarkIndexChanged;
            recent_files_view.RecentFilesViewCoachMarkIndexChanged -= OnRecentFilesCoachMarkIndexChanged;
            recent_files_view.RecentFilesViewCoachMarkIndexChanged += OnRecentFilesCoachMarkIndexChanged;
            // Gives the page a second before the intro card fades in.
            await Task.Delay(1000);
            LoadDefaultCoachmark();

        }

        private void OnLeftPanelCoachMarkIndexChanged(object sender, CoachMarksIndexChangedEventArgs args)
        {
            try
            {
                // Places the coach mark against the right edge of the left panel, at the reported
                // offset below the grid's top.
                AnimationUtilities.FadeAndTranslate(coachmark, left_panel_view.Bounds.Right, defaultpositionY + args.PositionY);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shifts the coach mark left when it is wider than the reported X. For example, width 300
        /// and X 200 give a difference of 100, so it is placed at X 100.
        /// </summary>
        private void OnRecentFilesCoachMarkIndexChanged(object sender, CoachMarksIndexChangedEventArgs args)
        {
            try
            {
                double coachMarkWidth = coachmark.Width;
                double x = args.PositionX;
                double BalanceWidth = args.PositionX;

                // Ensure positions are within valid range
                if (coachMarkWidth > x)
                {
                    double difference = coachMarkWidth - x;
                    BalanceWidth = args.PositionX - difference;
                }
                AnimationUtilities.FadeAndTranslate(coachmark, BalanceWidth, defaultpositionY + args.PositionY);

            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Methods ...

        /// <summary>
        /// Blocks back navigation (Pop) whose target location ends in "dummyrootpage", compared in
        /// lower case, so a back press cannot land on that page; other navigations pass through.
        /// </summary>
        private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
        {
            try
            {
                var path = e.Target?.Location?.ToString();
                Console.WriteLine($"::==> NAV COUNT {Shell.Current?.Navigation?.NavigationStack?.Count}  Path => {path}");
                // Check if it's a back navigation whose target is the dummy root page
                if (e.Source == ShellNavigationSource.Pop && !string.IsNullOrEmpty(path) && (path.ToLower().EndsWith("dummyrootpage")))
                {
                    // Cancel the navigation
                    e.Cancel();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
            }
        }
        /// <summary>
        /// Coach marks are considered only after the measurement popup has been shown. With the
        /// walkthrough unset, the one-second delay runs before base.OnAppearing and InitializeVM,
        /// so both are held back by it.
        /// </summary>
        protected override async void OnAppearing()
        {
            coachmark.ItemsSource = GetCoachMarksItemSource();
            if (_craftingHomePageViewModel.DoesMeasurementPopShownAlready())
            {
                if (!_walkthroughPreference.CraftingHomeWalkthrough)
                {
                    await Task.Delay(1000);
                    LoadDefaultCoachmark();
                    // Tells the view model to override home navigation while the walkthrough is
                    // active.
                    _craftingHomePageViewModel.IsHomeNavigationOverrideNeeded = true;
                }
                else
                {
                    default_coachmark.IsVisible = false;
                    coachmark.IsVisible = false;
                }
            }
            base.OnAppearing();
            _craftingHomePageViewModel.InitializeVM();
            try
            {
                //Loading loader
                if (!WeakReferenceMessenger.Default.IsRegistered<NavigationMessage>(this))
                {
                    WeakReferenceMessenger.Default.Register<NavigationMessage>(this, async (recipient, message) =>
                    {
                        // Messages can arrive off the UI thread, so the loader toggle is posted to
                        // the main thread.
                        RunOnUIThread(() =>
                        {
                            ToggleLoaderVisibility(message.NavigationInProgress);
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.InnerException);
            }
            finally
            {
                // In finally, so the recent-files view model is notified even if the registration
                // above fails.
                if (recentFilesViewModel != null)
                {
                    recentFilesViewModel.OnCanVasHomePageAppeared();
                }
            }
        }
        private void LoadDefaultCoachmark()
        {
            // The returned list is discarded; ItemsSource is set in OnAppearing.
            GetCoachMarksItemSource();
            AnimationUtilities.FadeIn(default_coachmark, true);
        }
        private void HideDefaultCoachmark()
        {
            default_coachmark.IsVisible = false;
        }

        /// <summary>
        /// Starts the stepped tour: the index is parked at -1, the change handler is attached, and
        /// the increment moves it to step 0, whose position is then broadcast.
        /// </summary>
        private void LoadCoachmarks()
        {
            coachmark.CoachMarkIndex = -1;
            coachmark.IndexChanging += Coachmark_IndexChanging;
            coachmark.CoachMarkIndex++;
            ResetCoachMarkPosition(coachmark.CoachMarkIndex);
        }

        /// <summary>
        /// Broadcasts the index the coach mark is moving to, so the matching child view can report
        /// where the mark should go.
        /// </summary>
        private void Coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
        {
            int previousIndex = e.CurrentIndex;
            int currentIndex = e.NewIndex.Value;
            ResetCoachMarkPosition(currentIndex);
        }

        /// <summary>
        /// Records parentGrid's top-left corner as the origin for coach mark placement and re-sends
        /// the current step so it is placed against the new bounds.
        /// </summary>
        private void CalculateCoachmarkPositions(object sender, EventArgs e)
        {            
            defaultPositionX = parentGrid.Bounds.Left;
            defaultpositionY = parentGrid.Bounds.Top;
            ResetCoachMarkPosition(coachmark.CoachMarkIndex);
        }

        /// <summary>
        /// Marks the walkthrough done and detaches the child-view handlers so later index messages
        /// no longer move the coach mark.
        /// </summary>
        private void coachmark_Dismissed(object sender, EventArgs e)
        {
            _walkthroughPreference.CraftingHomeWalkthrough = true;
            left_panel_view.CraftingHomeLeftPanelCoachMarkIndexChanged -= OnLeftPanelCoachMarkIndexChanged;
            recent_files_view.RecentFilesViewCoachMarkIndexChanged -= OnRecentFilesCoachMarkIndexChanged;
        }

        /// <summary>
        /// Four localized steps; each GetString2 call passes an English fallback. Index runs 1 to
        /// 4, and PointerPosition sets which side of the card the pointer sits on.
        /// </summary>
        private List<CoachMarkItem> GetCoachMarksItemSource()
        {
            return new List<CoachMarkItem>(){
                new CoachMarkItem { Title = _i18n.GetString2(LanguageKeys.crafting_coachmark_loading_files_title, "Loading Files", null), Description = _i18n.GetString2(LanguageKeys.crafting_coachmark_loading_files_description, "Loading Files", null), PointerPosition = Enums.CoachMarkPointerPosition.Right,  Index = 1 },
                new CoachMarkItem { Title = _i18n.GetString2(LanguageKeys.crafting_coachmark_add_machine_title, "Add Your Cutting Machine", null), Description = _i18n.GetString2(LanguageKeys.crafting_coachmark_add_machine_description, "Add Your Cutting Machine", null), PointerPosition = Enums.CoachMarkPointerPosition.Right,  Index = 2 },
                new CoachMarkItem { Title = _i18n.GetString2(LanguageKeys.crafting_coachmark_select_canvas_title, "Select a Canvas", null), Description = _i18n.GetString2(LanguageKeys.crafting_coachmark_select_canvas_description, "Select a Canvas", null), PointerPosition = Enums.CoachMarkPointerPosition.Left,  Index = 3 },
                new CoachMarkItem { Title = _i18n.GetString2(LanguageKeys.crafting_coachmark_recents_title, "Recent Projects", null), Description = _i18n.GetString2(LanguageKeys.crafting_coachmark_recents_description, "Recent Projects", null), PointerPosition = Enums.CoachMarkPointerPosition.Bottom,  Index = 4 }
            };
        }

        private void ResetCoachMarkPosition(int index, bool animate = false)
        {
            // Only indexes 0 through 6 are sent, so the parked -1 from LoadCoachmarks or an idle
            // coach mark produces no message.
            if (index >= 0 && index <= 6)
            {
                WeakReferenceMessenger.Default.Send(new CoachMarksMessenger
                {
                    Index = index,
                });
            }
        }

        private void MenuItemSignOut_Clicked(object sender, EventArgs e)
        {
            //send message to shell to signout
            WeakReferenceMessenger.Default.Send("menuItemSignOut");
        }

        /// <summary>
        /// Exceptions from settings navigation are swallowed so they do not escape this async void
        /// handler.
        /// </summary>
        private async void MenuItemSettings_Clicked(object sender, EventArgs e)
        {
            try
            {
                await _craftingHomePageViewModel.GoToSettingsAsync();
            }
            catch (Exception)
            {

            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as cast yields null when the binding context is any other type.
            _craftingHomePageViewModel = BindingContext as CraftingMachineHomePageViewModel;
        }

        private void RunOnUIThread(Action action)
        {
            // Queues the action and returns at once; the caller does not wait for it to run.
            MainThread.BeginInvokeOnMainThread(() => action());
        }

        private void ToggleLoaderVisibility(bool show)
        {
            try
            {
                // The grid and indicator are kept in step so the spinner only runs while the
                // overlay is visible.
                this.LoaderGrid.IsVisible = show;
                this.LoaderIndicator.IsRunning = show;
                this.LoaderIndicator.IsVisible = show;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Loader Visibility check exception-" + ex.InnerException);
            }
        }

        protected override void OnDisappearing()
        {
            // Both cards are hidden on leaving; OnAppearing decides again whether to show them.
            default_coachmark.IsVisible = false;
            coachmark.IsVisible = false;
            base.OnDisappearing();
        }
        private async void ReleaseMemory()
        {
            try
            {
                foreach (var child in parentGrid.Children)
                {
                    // Task.Run only queues ClearChildContent on the main thread, so the awaited
                    // task ends once the work is queued, not when clearing finishes.
                    await Task.Run(() => MainThread.BeginInvokeOnMainThread(() => ClearChildContent(child as View)));
                }
                // Drops the grid's binding context and the page's reference to the grid after the
                // loop.
                parentGrid.BindingContext = null;
                parentGrid = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in ReleaseMemory: " + ex.Message);
            }
        }
        private void ClearChildContent(View child)
        {
            try
            {
                // Children that are not a View arrive here as null and are skipped.
                if (child == null)
                    return;
                // Detach bindings and handlers (example using reflection)
                DetachBindingsAndHandlers(child);
                // Dispose the child if it implements IDisposable
                if (child is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in ClearChildContent for {child}: {ex.Message}");
            }
        }

        /// <summary>
        /// Walks the view tree depth-first. At each non-ScrollView node it nulls event delegates,
        /// then recurses into layout children or single content.
        /// </summary>
        private void DetachBindingsAndHandlers(View view)
        {
            try
            {
                if (!(view is ScrollView))
                {
                    // Detach event handlers using reflection (if applicable)
                    foreach (var eventInfo in view.GetType().GetEvents(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                    {
                        // A field-like event keeps its delegate in a private field of the same
                        // name, and setting that field to null drops every handler. GetField with
                        // NonPublic returns no private fields declared on base classes, so only
                        // events whose field is declared on the view's own runtime type are
                        // cleared.
                        var eventField = view.GetType().GetField(eventInfo.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.GetField);
                        if (eventField != null)
                        {
                            eventField.SetValue(view, null);
                        }
                    }
                }
                // ScrollView skips the event clearing above but still has its content visited by
                // the branch below.
                if (view is Layout layout)
                {
                    foreach (var child in layout.Children)
                    {
                        DetachBindingsAndHandlers(child as View);
                    }
                }
                else if (view is ContentView contentView && contentView.Content != null)
                {
                    DetachBindingsAndHandlers(contentView.Content);
                }
                else if (view is ScrollView scrollView && scrollView.Content != null)
                {
                    DetachBindingsAndHandlers(scrollView.Content);
                }
                else if (view is Frame frame && frame.Content != null)
                {
                    DetachBindingsAndHandlers(frame.Content);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the walk of this subtree only; siblings handled by the
                // caller's loop continue.
                Console.WriteLine("Error in DetachBindingsAndHandlers: " + ex.Message);
            }
        }

        /// <summary>
        /// Same as coachmark_Dismissed, but also hides the intro card: the walkthrough is marked
        /// done and the child-view handlers are detached.
        /// </summary>
        private void default_coachmark_Dismissed(object sender, EventArgs e)
        {
            HideDefaultCoachmark();
            _walkthroughPreference.CraftingHomeWalkthrough = true;

            left_panel_view.CraftingHomeLeftPanelCoachMarkIndexChanged -= OnLeftPanelCoachMarkIndexChanged;
            recent_files_view.RecentFilesViewCoachMarkIndexChanged -= OnRecentFilesCoachMarkIndexChanged;
        }

        /// <summary>
        /// Replaces the intro card with the stepped coach mark starting at step 0.
        /// </summary>
        private void default_coachmark_NextClicked(object sender, EventArgs e)
        {
            HideDefaultCoachmark();
            LoadCoachmarks();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Every size change re-sends the current step so the child views can report positions
            // for the new layout before the base class lays out.
            ResetCoachMarkPosition(coachmark.CoachMarkIndex);
            base.OnSizeAllocated(width, height);
        }
        #endregion                


    }
}
