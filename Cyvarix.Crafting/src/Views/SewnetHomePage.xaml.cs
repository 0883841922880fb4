/*
 * Code-behind for a home page that shows the user's machines and a grid of spaces, and runs a
 * step-by-step coach mark tour over them. Starting the tour attaches scroll-view size,
 * machine-list child-added and coach-mark index handlers, computes one position per step into the
 * coordinate fields, then shows the mark at step 0. Each index change moves the mark to that
 * step's stored coordinates and then picks a pointer direction. Positions are recomputed when the
 * scroll view resizes or a machine item is added, and scrolling re-places the mark without
 * animation. The constructor also routes machine deletion through a side sheet.
 */
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Views.Controls;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp.Views.Maui;
using CommunityToolkit.Mvvm.Messaging;

namespace Cyvarix.Crafting.Views;

public partial class SewnetHomePage : ContentPage
{
    private readonly SewnetHomePageViewModel _viewModel;
    private readonly IWalkthroughPreference? _walkthroughPreference;
    private readonly II18n? _i18n;

    /// <summary>
    /// Last size handled by OnSizeAllocated, so repeated calls with nearly the same size do
    /// nothing.
    /// </summary>
    private double _previousWidth;
    private double _previousHeight;
    private DisplayOrientation displayOrientation;

    private double machineListPointer = 0.0;
    private double embroideryTilePointer = 0.0;
    /// <summary>
    /// Per-step coach mark coordinates, written by CalculateCoachMarkPositions and read by
    /// ResetCoachMarkPosition and FindMachineListPos.
    /// </summary>
    private double machineListY;
    private double machineListX;
    /// <summary>
    /// True when the machine list is wider than the coach mark content; step 0 then gets a
    /// bottom-right pointer and the list scrolls to its last machine.
    /// </summary>
    private bool isAddMachineCoachMarkRightALigned;
    private double embroideryX;
    private double craftingX;
    private double quiltingX;
    private double sewingX;
    private double spacesY;
    private double myMachineY;
    private double myMachineX;

    public SewnetHomePage(SewnetHomePageViewModel sewnetHomePageViewModel, IWalkthroughPreference walkthroughPreference, II18n i18n)
    {
        InitializeComponent();
        // The machine item template is built in code, and the spaces layout gets its template from
        // a factory method, before the binding context is set.
        machineCollection.ItemTemplate = CreateMachineTemplate();
        BindableLayout.SetItemTemplate(sewnetSpaces, new DataTemplate(LoadSewnetSpaceTemplate));

        _viewModel = sewnetHomePageViewModel;
        BindingContext = sewnetHomePageViewModel;
        _walkthroughPreference = walkthroughPreference;
        _i18n = i18n;

        // Sewnet Machine Deletion
        _viewModel.MachineDeleted += (object? sender, EventArgs args) =>
        {
            // Reset the mymachine list
            machineCollection.ItemsSource = null;
            machineCollection.ItemsSource = _viewModel.MyMachines;
        };

        _viewModel.OpenDeleteSidesheet += (object? sender, EventArgs args) =>
        {
            deleteMachineSidesheet.ShowSideSheet();
        };

        // The side sheet closes only after the awaited deletion finishes; SelectedMachine is
        // expected to be set by the time the delete view raises this event.
        deleteMachineView.DeleteMachine += async (object? _, EventArgs _) =>
        {
            await _viewModel.DeleteMachine(_viewModel.SelectedMachine!);
            deleteMachineSidesheet.DismissSideSheet();
        };
    }

    /// <summary>
    /// Runs on each machine-list ChildAdded while the tour is active; the 500 ms wait lets the new
    /// item's layout settle before bounds are read. A single-step coach mark is placed at the
    /// my-machine coordinates; otherwise it is repositioned only while showing step 0.
    /// </summary>
    private async void FindMachineListPos(object? sender, EventArgs e)
    {
        await Task.Delay(500);
        CalculateCoachMarkPositions();
        if (coachmarkSewnetHome.ItemsCount == 1)
        {
            coachmarkSewnetHome.CoachMarkIndex = 0;
            AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, myMachineX, myMachineY);
        }
        else
        {
            if (coachmarkSewnetHome.CoachMarkIndex == 0)
            {
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, machineListX, machineListY);
                ResetCoachMarkPointerPosition(0);
            }
        }
    }

    /// <summary>
    /// The content moves under a shown coach mark: it follows to its step without animation.
    /// </summary>
    private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
    {
        // Passing animate false makes the mark jump with the content and also refreshes its
        // pointer, since ResetCoachMarkPosition only does that on the non-animated path.
        if (coachmarkSewnetHome.IsVisible)
        {
            ResetCoachMarkPosition(coachmarkSewnetHome.CoachMarkIndex, false);
        }
    }

    /// <summary>
    /// Scroll view SizeChanged handler: a visible mark is moved to its current step's new position,
    /// a hidden one is rewound to step 0 for the next showing.
    /// </summary>
    private void GetCoachMarkPositions(object? sender, EventArgs e)
    {
        CalculateCoachMarkPositions();
        if (coachmarkSewnetHome.IsVisible)
        {
            ResetCoachMarkPosition(coachmarkSewnetHome.CoachMarkIndex, false);
        }
        else
        {
            coachmarkSewnetHome.CoachMarkIndex = 0;
        }
    }

    /// <summary>
    /// Y values are offset by the border's Y so they share the coordinate space the coach mark is
    /// translated in.
    /// </summary>
    private void CalculateCoachMarkPositions()
    {
        // Get the Y coord
        machineListY = GridMachineList.Bounds.Bottom + BorderSewnetHome.Bounds.Y;
        myMachineY = GridMachineList.Bounds.Bottom + BorderSewnetHome.Bounds.Y;
        spacesY = SewnetSpaceGrid.Bounds.Bottom + BorderSewnetHome.Bounds.Y;

        // If we're on phones
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            // The myMachineY should be less than the SpacesY
            myMachineY = BorderSewnetHome.Bounds.Y + GridMachineList.Bounds.Top + 70;

            // Check where the next coachmark will fit
            //   - If theres enough space below spaces coachmark, step 2 will be on top of spaces.
            //   - If no, step 2 will be above space grid.
            var spaceRemainingBelowSpaces =  this.ScrollView.Height - SewnetSpaceGrid.Bounds.Bottom;
            // This expression reduces to SewnetSpaceGrid.Bounds.Top. Example: scroll height 800,
            // grid top 500, bottom 700: 100 below is less than 500, so spacesY becomes 500 - 800 =
            // -300 and machineListY its list bottom minus 854.
            var yHeightOfAreaForSewnetSpacesCoachMark = this.ScrollView.Height - (this.ScrollView.Height - SewnetSpaceGrid.Bounds.Top);
            if (spaceRemainingBelowSpaces < yHeightOfAreaForSewnetSpacesCoachMark)
            {
                // A negative spacesY is the signal ResetCoachMarkPointerPosition uses on phones to
                // switch to its placed-above pointer set.
                spacesY = SewnetSpaceGrid.Bounds.Top - this.ScrollView.Height;

                // - 54 give margin for the pointer so that it dont collapse with the coach mark before.
                machineListY = GridMachineList.Bounds.Bottom - this.ScrollView.Height - 54;
            }

            // The CoachMarkHolder in MachineList is inside the CollectionView, 
            // Add a new sewnet experience will actually animate the scroll view making the machine list view start on negative.
            // So we hardcode to 0.
            machineListX = 0;

            embroideryX = 0.0;
            // The compact path returns before any X for sewing, crafting, quilting or my machine
            // is assigned, so those fields keep whatever they held before.
            return;
        }

        // Get the X for MachineList
        displayOrientation = DeviceDisplay.Current.MainDisplayInfo.Orientation;
        machineListX = machineCollection.Width > QuickLinksGrid.Width - CoachMark.ContentWidth - 64
            ? QuickLinksGrid.Width - CoachMark.ContentWidth - 64
            : machineCollection.Width - 64;

        // Both branches reassign machineListX. Example: list width 600, content width 300, quick
        // links 900: right-aligned, X = 600 + 64 - 300 = 364.
        if (machineCollection.Bounds.Width > CoachMark.ContentWidth)
        {
            isAddMachineCoachMarkRightALigned = true;
            if (machineCollection.Bounds.Width > QuickLinksGrid.Bounds.Width)
            {
                this.machineListX = QuickLinksGrid.Bounds.Width - 64;
            }
            else
            {
                this.machineListX = machineCollection.Bounds.Width + 64 - CoachMark.ContentWidth;
            }

        }
        else
        {
            isAddMachineCoachMarkRightALigned = false;
            machineListX = machineCollection.Bounds.Width - 64;
        }

        // Despite its name, this value is added to X: it is the horizontal spacing between
        // successive space tile steps.
        var addCoachMarkYLocation = 0;
        // Get X Coords of Space Grids
        // Check the device size to see where the coachmark x location should be
        if (displayOrientation == DisplayOrientation.Landscape || DeviceInfo.Idiom == DeviceIdiom.Desktop)
        {
            // Example on an extended landscape viewport: embroidery 235, spacing 190, so sewing
            // 425, crafting 615, quilting 805.
            var extendEmbroideryTile = DisplayUtility.ViewportSize == ViewportSize.Extended ? 10 : 0;
            spacesY = BorderSewnetHome.Bounds.Y + 20;
            embroideryX = 225 + extendEmbroideryTile;
            myMachineX = 64;
            addCoachMarkYLocation = 180 + extendEmbroideryTile;
            sewingX = embroideryX + addCoachMarkYLocation;
            craftingX = sewingX + addCoachMarkYLocation;
            quiltingX = craftingX + addCoachMarkYLocation;

            // Get the x pos for the device
            if (quiltingX + CoachMark.ContentWidth + 10 > this.ScrollView.Width)
            {
                quiltingX = SewnetSpaceGrid.Bounds.Right - CoachMark.ContentWidth - addCoachMarkYLocation - (DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 128 : 64);
            }
        }
        else
        {
            if (DisplayUtility.ViewportSize == ViewportSize.Medium)
            {
                // Medium portrait example: embroidery 48, spacing 166, sewing 214, crafting 380;
                // the machine-list mark also shifts 16 left.
                embroideryX = 48;
                addCoachMarkYLocation = 166;
                machineListX = machineListX - 16;
            }
            else
            {
                embroideryX = 64;
                addCoachMarkYLocation = 180;
            }

            sewingX = embroideryX + addCoachMarkYLocation;
            craftingX = sewingX + addCoachMarkYLocation;
            // Quilting shares the crafting X here, so the quilting minus crafting gap checked in
            // ResetCoachMarkPointerPosition is 0.
            quiltingX = craftingX;
            myMachineX = 48;
        }
    }

    private void TestPage_Loaded(object sender, EventArgs e)
    {
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Validate values
        if (width < 1 || height < 1 || (Math.Abs(_previousHeight - height) < 1 && Math.Abs(_previousWidth - width) < 1))
            return;
        _previousHeight = height;
        _previousWidth = width;
        if (DeviceInfo.Platform != DevicePlatform.MacCatalyst && DeviceInfo.Platform != DevicePlatform.WinUI)
        {
            // Outside Mac Catalyst and WinUI the scroll view width is pinned to the page width.
            ScrollView.WidthRequest = Width;
        }
    }

    private void MenuItemSignOut_Clicked(object sender, EventArgs e)
    {
        // Sends a plain string through the default weak-reference messenger; whichever recipients
        // are registered for string messages decide what signing out does.
        CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send("menuItemSignOut");
    }

    private async void MenuItemSettings_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Resolves a different view model from the application's service container; any
            // exception, including a null result dereferenced on the next line, is caught and
            // ignored.
            var x = Application.Current?.Handler.MauiContext?.Services.GetService<Cyvarix.Crafting.ViewModels.CraftingMachineHomePageViewModel>();
            await x!.GoToSettingsAsync();
        }
        catch (Exception ex)
        {
        }
    }

    private void coachmark_IndexChanging(object sender, IndexChangingEventArgs e)
    {
        // Check if we're about to go to the last coachmark on an already cleared machine.
        if (e.NewIndex == 3 && coachmarkSewnetHome.ItemsCount == 4)
        {
            // Hardcoded this method since we already have an ItemsCount and CoachMarkIndex of machines already cleared.
            ResetCoachMarkPosition(5);
        }
        else
        {
            // Any other new index is moved to directly; NewIndex is assumed to have a value.
            ResetCoachMarkPosition(e.NewIndex.Value);
        }
    }

    private void coachmarkSewnetHome_IndexChanged(object sender, IndexChangedEventArgs e)
    {
        // Runs after the index change, so the pointer is updated once the mark has started moving
        // to the new step.
        ResetCoachMarkPointerPosition(e.CurrentIndex);
    }

    private void ResetCoachMarkPosition(int index, bool animate = true)
    {
        // Index 5 has no step of its own and is reached only through the special cases; an index
        // outside 0 to 5 leaves the mark where it is.
        switch (index)
        {
            // Machines
            case 0:
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, machineListX, machineListY, animate);
                break;

            // Embroidery
            case 1:
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, embroideryX, spacesY, animate);
                break;

            // Sewing 
            case 2:
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, sewingX, spacesY, animate);
                break;

            // Crafting
            case 3:
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, craftingX, spacesY, animate);
                break;

            // Quiliting
            case 4:
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, quiltingX, spacesY, animate);
                break;

            // MyMachine
            case 5:
                AnimationUtilities.FadeAndTranslate(coachmarkSewnetHome, myMachineX, myMachineY, animate);
                break;
        }

        // Animated moves leave the pointer to the IndexChanged handler.
        if (!animate)
        {
            // Reset the pointer when scrolling.
            ResetCoachMarkPointerPosition(index);
        }
    }

    private void ResetCoachMarkPointerPosition(int index)
    {
        // The machine count decides the fallback phone pointer: an even count gives TopLeft, an
        // odd count such as 3 gives TopCentered.
        int itemCount = _viewModel.MyMachines.Count;

        // If we're on a phone, just point the coachmark up if theres space for the spaces coach mark
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            // meaning theres no space for the spaces coachmark
            if (spacesY < 0)
            {
                coachmarkSewnetHome.PointerPos = index switch
                {
                    1 => CoachMarkPointerPosition.TopCentered,
                    2 => CoachMarkPointerPosition.TopLeft,
                    3 => CoachMarkPointerPosition.BottomLeft,
                    _ => (itemCount % 2 == 0) ? CoachMarkPointerPosition.TopLeft : CoachMarkPointerPosition.TopCentered,
                };
            }
            // On phones with room below the spaces grid, the pointer is left as it was.
            return;
        }

        // In tablets in landscape, -64 and -48 is not enough for the 48 pointer of the myCardCoachMark and the first index of the myMachineCoachMark
        // We need to push it to the right releative to the coachmark width
        DisplayOrientation displayOrientationVar;
        if (isAddMachineCoachMarkRightALigned && index == 0)
        {
            coachmarkSewnetHome.PointerPos = CoachMarkPointerPosition.BottomRight;
            // Scrolls to the last machine so the right-aligned mark points at the end of the list.
            machineCollection.ScrollTo(itemCount - 1, -1, ScrollToPosition.MakeVisible, true);
        }
        else
        {
            displayOrientationVar = DeviceDisplay.MainDisplayInfo.Orientation;
            // A narrow gap, such as the 0 from portrait layouts or a pulled-back quilting X, gets
            // a right-centered pointer in landscape or on Mac Catalyst, and the machine list is
            // not scrolled.
            if (index == 4 && quiltingX - craftingX < 180)
            {
                if (displayOrientationVar == DisplayOrientation.Landscape || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                {
                    coachmarkSewnetHome.PointerPos = CoachMarkPointerPosition.RightCentered;
                    return;
                }
            }
            ScrollToPosition scrollToPosition = ScrollToPosition.MakeVisible;
            // Every other step scrolls the machine list back to its first item before picking a
            // pointer.
            machineCollection.ScrollTo(0, -1, scrollToPosition, true);

            // Reset the pointer position
            if ((displayOrientationVar == DisplayOrientation.Landscape || DeviceInfo.Idiom == DeviceIdiom.Desktop ? LandscapeMappings : PortraitMappings).TryGetValue(index, out var cmp_position)) coachmarkSewnetHome.PointerPos = cmp_position;
        }
    }

    private void coachmarkSewnetHome_Dismissed(object sender, EventArgs e)
    {
        AnimationUtilities.FadeOut(coachmarkSewnetHome);

        // With the home walkthrough flag set, all four tour handlers are detached; with only the
        // my-machine flag set, just the child-added handler is; otherwise they all stay attached.
        if (_walkthroughPreference!.SewnetHomeWalkthrough)
        {
            ScrollView.SizeChanged -= GetCoachMarkPositions;
            coachmarkSewnetHome.IndexChanging -= coachmark_IndexChanging;
            coachmarkSewnetHome.IndexChanged -= coachmarkSewnetHome_IndexChanged;
            machineCollection.ChildAdded -= FindMachineListPos;
        }
        else
        {
            if (_walkthroughPreference!.SewnetMyMachineWalkthroug)
            {
                machineCollection.ChildAdded -= FindMachineListPos;
            }
        }
    }

    private void SkipAppTour_Clicked(object sender, EventArgs e)
    {
        AnimationUtilities.FadeOut(welcomeCoachmark);
        // Set is called on the preference before the app tour flag is cleared; no tour handlers
        // were attached on this path.
        _walkthroughPreference!.Set();
        _walkthroughPreference.AppTourCoachMarkEnabled = false;
    }

    private void StartAppTour_Clicked(object sender, EventArgs e)
    {
        AnimationUtilities.FadeOut(welcomeCoachmark);
        // Handlers are attached before positions are computed so later layout changes and step
        // moves are tracked.
        coachmarkSewnetHome.IndexChanging += coachmark_IndexChanging;
        coachmarkSewnetHome.IndexChanged += coachmarkSewnetHome_IndexChanged;
        machineCollection.ChildAdded += FindMachineListPos;
        ScrollView.SizeChanged += GetCoachMarkPositions;

        _walkthroughPreference!.AppTourCoachMarkEnabled = false;

        // Positions are computed right away so step 0 has coordinates before the mark becomes
        // visible and its index is set.
        CalculateCoachMarkPositions();
        coachmarkSewnetHome.IsVisible = true;
        coachmarkSewnetHome.CoachMarkIndex = 0;
    }
}
