using System.Collections.Specialized;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.App.Shared.ViewModels;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using ZXing.Net.Maui;
using Border = Microsoft.Maui.Controls.Border;
using TextChangedEventArgs = Microsoft.Maui.Controls.TextChangedEventArgs;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.ApplicationModel;
using quasaBex.App.Shared.Helpers;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Models;
using System.Globalization;
using System.Linq;
using Application = Microsoft.Maui.Controls.Application;
using Color = Microsoft.Maui.Graphics.Color;
using Colors = Microsoft.Maui.Graphics.Colors;
using AppTheme = Microsoft.Maui.ApplicationModel.AppTheme;
using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Views.Controls;
using Microsoft.Maui;

namespace quasaBex.SewingAssistant.Views;

/// <summary>
/// Represents the MachineListPage, which provides a user interface to view and manage a list of machines
/// using the MVVM pattern. It integrates with the MachineListViewModel and SearchBarControl to handle
/// data presentation, search functionality, and settings management for the sewing assistant application.
/// </summary>
/// <remarks>
/// This page handles search operations, manages the display for loading and empty states, and supports
/// various gesture interactions like tapping sorting chips or showing walkthrough coach marks.
/// </remarks>
/// <seealso cref="MachineListViewModel"/>
/// <seealso cref="SearchBarControl"/>
/// <seealso cref="ISettingsService"/>
public partial class MachineListPage : BasePage, IDisposable
{
    /// <summary>
    /// This is the fixed vertical offset of the add-machine hint. A negative value places it above
    /// the grid's origin.
    /// </summary>
    private double addMachineY = -60;

    private readonly MachineListViewModel _machineListViewModel;
    private readonly ISettingsService _settingsService;

    private readonly IWalkthroughPreference _walkthroughPreference;

    private SearchBarControl searchBar;

    ObservableRangeCollection<Machine> filteredList = new ObservableRangeCollection<Machine>();
    ObservableRangeCollection<Machine> chipFilteredList = new ObservableRangeCollection<Machine>();
    ObservableRangeCollection<Machine> chipFilterListWithQuery = new ObservableRangeCollection<Machine>();

    private double searchbarY;
    private double searchbarX;
    private double brandsY;
    private double brandsX;
    private bool _disposed = false;

    private readonly SAII18n _sAI18N;

    /// <summary>
    /// Initializes a new instance of the <see cref="MachineListPage"/> class, which sets up the view and data context for the machine list page.
    /// </summary>
    /// <param name="machineListViewModel">The view model that provides data and command logic for managing machines.</param>
    /// <param name="settingsService">The service used to manage application settings related to machine lists.</param>
    /// <param name="walkthroughPreference">The preferences that record which walkthroughs have been completed.</param>
    /// <param name="sAI18N">The localization service of the sewing assistant.</param>
    /// <remarks>
    /// The constructor performs the following steps:
    /// 
    /// - Initializes UI components defined in the XAML for this page
    /// - Assigns the `MachineListViewModel` as the `BindingContext`, enabling data and command binding
    /// - Stores the injected services as local references
    /// - Picks the search bar that matches the current viewport size
    /// - Initializes the observable collections used to store and display the filtered lists of machines
    /// - Subscribes to the events that position the coach marks if the add machine walkthrough has not been completed
    /// </remarks>
    public MachineListPage(MachineListViewModel machineListViewModel, ISettingsService settingsService,
        IWalkthroughPreference walkthroughPreference, SAII18n sAI18N)
    {
        InitializeComponent();
        BindingContext = machineListViewModel;
        _machineListViewModel = machineListViewModel;
        _settingsService = settingsService;
        _sAI18N = sAI18N;
        _walkthroughPreference = walkthroughPreference;
        // The phone layout and the tablet/desktop layout each have their own search bar, and all
        // query reads go through this one field.
        searchBar = (DisplayUtility.ViewportSize == ViewportSize.Compact ? SearchBar : TabSearchBar);
        filteredList = new ObservableRangeCollection<Machine>();
        chipFilteredList = new ObservableRangeCollection<Machine>();
        chipFilterListWithQuery = new ObservableRangeCollection<Machine>();
        // These handlers are attached only while the add-machine walkthrough is unfinished.
        // Otherwise the coach mark positions are never calculated.
        if (!walkthroughPreference.AddMachineWalkthrough)
        {
            machineCollection.SizeChanged += CalculateCoachmarkPositions;
            ChipSinger.SizeChanged += CalculateCoachmarkPositions;
            coachmark.IndexChanging += coachmark_IndexChanging;
            coachmark.IndexChanged += CoachMark_IndexChanged;

        }
    }

    /// <summary>
    /// This runs on every size change of machineCollection or ChipSinger. The first call reveals
    /// the coach mark at hint 0. Later calls move it to the current hint's position without
    /// animation.
    /// </summary>
    private void CalculateCoachmarkPositions(object? sender, EventArgs e)
    {
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            // On phone only the Y values are set. The X values keep their default of 0, so the
            // coach mark sits at the left edge. For example, introFrame.Y 100 and searchBar.Bottom
            // 48 give 100 + 16 + 48 = 164.
            searchbarY = introFrame.Bounds.Y + 16 + searchBar.Bounds.Bottom;
            brandsY = chipStack.Bounds.Bottom + machineCollectionBorder.Bounds.Y;
        }
        else
        {
            // This right-aligns the hint with the search bar. For example, Right 700 with
            // ContentWidth 300 gives X 400.
            searchbarX = TabSearchBar.Bounds.Right - CoachMark.ContentWidth;
            searchbarY = TabSearchBar.Bounds.Bottom;
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait &&
                DeviceInfo.Idiom != DeviceIdiom.Desktop)
            {
                brandsY = chipStack.Bounds.Bottom + machineCollectionBorder.Bounds.Y;
                // This centers the hint under the chip row. For example, Center.X 400 with
                // ContentWidth 300 gives X 250.
                brandsX = chipStack.Bounds.Center.X - CoachMark.ContentWidth / 2;
            }
            else
            {
                // In landscape or on desktop, the hint sits beside the ChipSinger chip, moved 20
                // up and 20 left.
                brandsY = chipStack.Bounds.Y +
                          machineCollectionBorder.Bounds.Y - 20;
                brandsX = machineCollectionGrid.Bounds.Left + chipStack.Bounds.Left +
                          ChipSinger.Bounds.Right;
                brandsX -= 20;
            }
        }

        if (coachmark.IsVisible)
        {
            ResetCoachMarkPositions(coachmark.CoachMarkIndex);
        }
        else
        {
            coachmark.IsVisible = true;
            coachmark.CoachMarkIndex = 0;
        }
    }

    /// <summary>
    /// Only hints 0 and 1 have positions, so any other index leaves the coach mark where it is.
    /// When animating, the pointer is not placed here. CoachMark_IndexChanged places it once the
    /// index has changed.
    /// </summary>
    private void ResetCoachMarkPositions(int index, bool animate = false)
    {
        switch (index)
        {
            case 0:
                AnimationUtilities.FadeAndTranslate(coachmark, searchbarX, searchbarY, animate);
                break;
            case 1:
                AnimationUtilities.FadeAndTranslate(coachmark, brandsX, brandsY, animate);
                break;
        }

        if (!animate)
        {
            ResetCoachMarkPointerPosition(index);
        }
    }


    /// <summary>
    /// Overrides the OnAppearing method to handle actions that should occur when the associated UI element becomes visible.
    /// </summary>
    /// <remarks>
    /// This method performs the following steps:
    /// - Calls the base class's OnAppearing method to ensure any inherited behavior is executed.
    /// - Logs the page view and locks the orientation to portrait.
    /// - Sets <see cref="machineCollection.IsVisible"/> to <c>true</c> and awaits a 3-second delay to allow time for a loading bar to be displayed,
    ///   in case the underlying services are experiencing latency.
    /// - Adjusts the margin of the brands label for the current language, platform and idiom.
    /// - If there are no machines in the collection, updates the "All Machines Selected" message.
    /// </remarks>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _machineListViewModel.TriggerMachineListPageViewEvent();

        var deviceOrientationService = new MauiDeviceOrientationService();
        deviceOrientationService.SetOrientationPortrait();
        machineCollection.IsVisible = true;
        // The margin and empty-state checks below run only after 3000 ms, so they see whatever the
        // user has typed or tapped by then.
        await Task.Delay(3000);
        // German on iOS takes precedence over the phone branches. Any other combination keeps the
        // margin from XAML.
        if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            lblBrands.Margin = new Thickness(0, 8, 0, 0);
        }
        else if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                lblBrands.Margin = new Thickness(0, 24, 0, 0);
            }
            else if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                lblBrands.Margin = new Thickness(0, 24, 0, 4);
            }
        }

        var query = searchBar.SearchQuery;
        // The message is shown only when the list is empty. The helper also hides it again
        // whenever a query is present.
        if (_machineListViewModel.MachineData.Count == 0)
        {
            ShowOrHideAllMachineSelectedMsg(_machineListViewModel.MachineData.Count,
                !string.IsNullOrWhiteSpace(query));
        }
    }
    /// <summary>
    /// Handles the scrolling event of the Machine ScrollView, performing specific actions if the vertical scroll position exceeds a certain threshold.
    /// </summary>
    /// <param name="sender">The source of the event, typically the ScrollView.</param>
    /// <param name="e">Event data containing information about the scroll position.</param>
    /// <remarks>
    /// The method performs the following steps if the vertical scroll position is greater than 0:
    /// - Unfocuses the search bar to prevent unintended focus.
    /// - Introduces a delay of 1 second.
    /// - Hides the loading indicator to signal that the user's interaction has been recognized.
    /// </remarks>
    private async void OnMachineScrollViewScrolled(object? sender, ScrolledEventArgs e)
    {
        // Any downward offset dismisses the keyboard, and the loading view is hidden 1000 ms
        // later.
        if (e.ScrollY > 0)
        {
            searchBar.Unfocus();
            await Task.Delay(1000);
            loadingCollection.IsVisible = false;
        }
    }

    /// <summary>
    /// Handles the TextChanged event of the search bar to update the displayed machine list based on search criteria.
    /// </summary>
    /// <param name="sender">The source of the event, typically the search bar.</param>
    /// <param name="e">Event data containing the updated text value from the search bar.</param>
    /// <remarks>
    /// The method performs the following steps:
    /// 1. Triggers an event to log the search action.
    /// 2. If the search query is empty, resets the UI to display all machines, hides messages that no machines are found, and updates the chip visual states to indicate the default filter.
    /// 3. If the search query is not empty, clears the current selection and filters the list of machines based on whether the query matches their name or manufacturer.
    /// 4. Updates the UI to display the filtered machines or shows a message if no machines are found.
    /// </remarks>
    private void SearchBar_TextChanged(object? sender, TextChangedEventArgs e)
    {
        _machineListViewModel.TriggerMachineSearchEvent();
        // Whitespace-only text counts as empty and restores the full list in machineCollection.
        if (string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            machineCollection.ItemsSource = _machineListViewModel.MachineData;
            noItemsHeader.IsVisible = false;
            noItemsDesc.IsVisible = false;
            machineCollectionAfterSearch.IsVisible = false;
            machineCollection.IsVisible = true;
            // This test reads the header before the empty check below can make it visible. So with
            // no machines, the button state depends on the header's earlier visibility.
            if (!noMoreMachineHeader.IsVisible)
            {
                reqMachineButton.IsVisible = false;
            }

            if (_machineListViewModel.MachineData.Count == 0)
            {
                noMoreMachineHeader.IsVisible = true;
                noMoreMachineDesc.IsVisible = true;
            }

            // Clearing the search shows the full list, so the chip selection goes back to "All".
            UpdateChipVisualStates("All");

            return;
        }

        // Any non-empty query drops the current selection and hides the add button, so a selection
        // never carries into search results.
        loadingCollection.IsVisible = false;
        if (_machineListViewModel.SelectedMachine != null)
        {
            _machineListViewModel.SelectedMachine.IsActive = false;
        }

        _machineListViewModel.SelectedMachine = null;
        _machineListViewModel.AddButtonVisibility = false;
        // Text search always runs over the full MachineList and ignores the selected chip.
        // Manufacturers listed in customOrder come first by their rank, and all others share
        // int.MaxValue and follow, each group sorted by name. For example, with {A:0, B:1}, a
        // machine from C sorts after every A and B machine.
        var search = _machineListViewModel.MachineList.Where(machine =>
                machine.Name.Contains(e.NewTextValue, StringComparison.OrdinalIgnoreCase) ||
                (machine.Manufacturer?.Contains(e.NewTextValue, StringComparison.OrdinalIgnoreCase) ?? false))
            .OrderBy(m => _machineListViewModel.customOrder.ContainsKey(m.Manufacturer)
                ? _machineListViewModel.customOrder[m.Manufacturer]
                : int.MaxValue)
            .ThenBy(m => m.Name)
            .ToList();

        // Each keystroke builds a new collection, shown in machineCollectionAfterSearch while
        // machineCollection is hidden.
        ObservableRangeCollection<Machine> filteredMachines = new ObservableRangeCollection<Machine>();
        if (search.Any())
        {
            filteredMachines.AddRange(search, NotifyCollectionChangedAction.Add);
            noItemsHeader.IsVisible = false;
            noItemsDesc.IsVisible = false;
            reqMachineButton.IsVisible = false;
        }
        else
        {
            noItemsHeader.IsVisible = true;
            // When nothing matches, the request button's visibility is left unchanged.
            noItemsDesc.IsVisible = true;
        }
        machineCollectionAfterSearch.IsVisible = true;
        machineCollection.IsVisible = false;
        machineCollectionAfterSearch.ItemsSource = filteredMachines;
    }

    /// <summary>
    /// Updates the visual states of all chip controls within the chip stack so that only the "All" chip is selected.
    /// </summary>
    /// <param name="filter">The filter name of the chip to be shown as selected.</param>
    /// <remarks>
    /// The method performs the following steps:
    /// 
    /// - Iterates through all child elements in the chip stack.
    /// - Deselects every element of type <see cref="ChipControl"/> that is currently selected.
    /// - Marks the "All" chip as selected.
    /// </remarks>
    private void UpdateChipVisualStates(string filter)
    {
        foreach (var child in chipStack.Children)
        {
            if (child is ChipControl { IsSelected: true } chip)
            {
                chip.IsSelected = false;
            }
        }

        ChipAll.IsSelected = true;
    }


    /// <summary>
    /// Handles the chip clicked event, filters and displays machines based on queries.
    /// </summary>
    /// <param name="sender">The source of the event, typically a chip in a chip stack.</param>
    /// <param name="e">Event data containing information about the tap action.</param>
    /// <remarks>
    /// The method performs the following steps:
    /// 
    /// - Ignores the tap if the chip is disabled or the list is still loading.
    /// - Clears the current list of machines and resets the state of all chips in the chip stack to unselected.
    /// - Determines the machines to display based on the manufacturer of the tapped chip.
    /// - If a search query is present, filters the machines by matching their name or manufacturer.
    /// - If no machines are found, displays appropriate messages and clears the machine list.
    /// - Marks the tapped chip as selected and updates the machine list with the filtered results.
    /// - Clears any previously selected machines and selects the machine if it is in the filtered list.
    /// </remarks>
    private void Chip_Clicked(object sender, TappedEventArgs e)
    {
        var clickedChip = sender as Grid;
        if (clickedChip == null)
        {
            return;
        }

        if (clickedChip is not { IsEnabled: true })
        {
            return;
        }
        
        // Taps are ignored while the loading view is visible.
        if (loadingCollection.IsVisible)
        {
            return;
        }

        // The filter runs as a queued main-thread callback, so it happens after this handler
        // returns. IsLoading is set and cleared within that same callback.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            _machineListViewModel.IsLoading = true;
            // The source is detached while the chips and lists are rebuilt, and reassigned below.
            machineCollection.ItemsSource = null;
            // Chips show selection through the "selected"/"unselected" visual states of a Grid's
            // children, not through ChipControl.IsSelected.
            foreach (var child in chipStack.Children)
            {
                if (child is Grid chip)
                {
                    foreach (var vsmState in chip.Children)
                    {
                        VisualStateManager.GoToState(vsmState as VisualElement, "unselected");
                    }
                }
            }

            // A tap without a string parameter is treated as "All", compared case-insensitively.
            var manufacturer = e.Parameter as string ?? "All";
            IEnumerable<Machine> search;
            if (string.IsNullOrWhiteSpace(manufacturer) || manufacturer.Equals("All", StringComparison.OrdinalIgnoreCase))
            {
                // "All" sorts manufacturers alphabetically, not by customOrder as the text search
                // does, so the same machines can appear in a different order.
                search = _machineListViewModel.MachineList.OrderBy(m => m.Manufacturer).ThenBy(m => m.Name);
            }
            else
            {
                // The match is a case-insensitive substring, so a chip parameter matches every
                // manufacturer whose name contains it. Machines with a null manufacturer are left
                // out here.
                search = _machineListViewModel.MachineList
                    .Where(m => m.Manufacturer != null && m.Manufacturer.Contains(manufacturer, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(m => m.Name);
            }
    


            // search is a deferred query, so Any and ReplaceRange each enumerate MachineList.
            // ReplaceRange keeps the same collection instance, so anything already bound to
            // chipFilteredList sees the new items.
            if (search.Any())
            {
                chipFilteredList.ReplaceRange(search);
            }
            else
            {
                chipFilteredList.Clear();
            }
            
            // Here the query is trimmed before matching. The text-changed handler matches the raw
            // NewTextValue.
            var query = searchBar.SearchQuery?.Trim();
            // The count passed is the chip result before the text filter, so the "no more
            // machines" message reflects the chip alone.
            ShowOrHideAllMachineSelectedMsg(chipFilteredList.Count, !string.IsNullOrWhiteSpace(query));
            if (!string.IsNullOrWhiteSpace(query))
            {
            
                var searchQuery = chipFilteredList
                    .Where(m => (m.Name.Contains(query, StringComparison.OrdinalIgnoreCase) ||
                                 (m.Manufacturer?.Contains(query, StringComparison.OrdinalIgnoreCase) ?? false)))
                    .ToList();

        
                if (searchQuery.Any())
                {
                    noItemsHeader.IsVisible = false;
                    noItemsDesc.IsVisible = false;
                    reqMachineButton.IsVisible = false;
                    chipFilterListWithQuery.ReplaceRange(searchQuery);
                    // filteredList now refers to chipFilterListWithQuery itself rather than a
                    // copy, so a later ReplaceRange or Clear on either name changes what the
                    // collection view shows.
                    filteredList = chipFilterListWithQuery;
                }
                else
                {
                    noItemsHeader.IsVisible = true;
                    noItemsDesc.IsVisible = true;
                    machineCollection.ItemsSource = null;
                    // After an earlier chip tap, filteredList refers to chipFilteredList or
                    // chipFilterListWithQuery, so clearing it also empties whichever of those it
                    // currently points at.
                    filteredList.Clear();
                    chipFilterListWithQuery.Clear();
                }

            }
            else
            {
                noItemsHeader.IsVisible = false;
                noItemsDesc.IsVisible = false;
                reqMachineButton.IsVisible = false;
                // filteredList refers to chipFilteredList itself, so the next tap's ReplaceRange
                // on chipFilteredList changes this list in place.
                filteredList = chipFilteredList;
            }

            foreach (var vsmState in clickedChip.Children)
            {
                VisualStateManager.GoToState(vsmState as VisualElement, "selected");
            }

            machineCollection.ItemsSource = filteredList;
            // The old selection is cleared first and restored only if that machine is still in the
            // filtered list.
            machineCollection.SelectedItems.Clear();
            if (filteredList.Contains(_machineListViewModel.SelectedMachine))
            {
                machineCollection.SelectedItem = _machineListViewModel.SelectedMachine;
            }

            _machineListViewModel.IsLoading = false;
        });
    }


    /// <summary>
    /// Controls the visibility of messages indicating the presence of available or selected machines in search results.
    /// </summary>
    /// <param name="count">The number of machines found in the search results.</param>
    /// <param name="hasQuery">Indicates whether the user has entered a search query.</param>
    /// <remarks>
    /// The method performs the following steps:
    /// 
    /// - If there is no search query and no machines, it displays a "No More Machines" message and hides the loading indicator.
    /// - Otherwise it hides the "No More Machines" messages.
    /// - In that case, if the "no items" message is not shown, it also hides the request machine button.
    /// </remarks>
    private void ShowOrHideAllMachineSelectedMsg(int count, Boolean hasQuery)
    {
        // Any query hides the "no more machines" message, whatever the count.
        if (!hasQuery)
        {
            if (count == 0)
            {
                noMoreMachineHeader.IsVisible = true;
                noMoreMachineDesc.IsVisible = true;
                loadingCollection.IsVisible = false;
            }
            else
            {
                noMoreMachineHeader.IsVisible = false;
                noMoreMachineDesc.IsVisible = false;
                // While the "no items" message is showing, the request button keeps its current
                // state.
                if (!noItemsHeader.IsVisible)
                {
                    reqMachineButton.IsVisible = false;
                }
            }
        }
        else
        {
            noMoreMachineHeader.IsVisible = false;
            noMoreMachineDesc.IsVisible = false;
            if (!noItemsHeader.IsVisible)
            {
                reqMachineButton.IsVisible = false;
            }
        }
    }


    /// <summary>
    /// Handles the event triggered when a user taps on a machine, adjusting the layout margin of the machine collection.
    /// </summary>
    /// <param name="sender">The source of the event, typically the UI element that detected the tap gesture.</param>
    /// <param name="e">Event data related to the tap gesture, such as the coordinates and the number of taps.</param>
    /// <remarks>
    /// This method is specifically designed to increase the bottom margin of the machine list UI element to ensure that additional UI elements, such as popup dialogs or pickers, appear without overlap. The increased margin can improve overall user experience by preventing visual conflicts and ensuring that controls remain clearly visible and accessible.
    /// </remarks>
    private void machineItemGesture_Tapped(object sender, TappedEventArgs e)
    {
        // The 70-unit bottom margin is applied on every tap.
        machineCollection.Margin = new Thickness(0, 0, 0, 70);
    }

    private void ModelsSearchEntry_Focused(object sender, FocusEventArgs e)
    {
    }

    private void machineCollection_Scrolled(object sender, ItemsViewScrolledEventArgs e)
    {
    }

    /// <summary>
    /// Handles the event triggered when the grid is loaded, hiding the loading indicator.
    /// </summary>
    /// <param name="sender">The object that raised the event, typically the grid control.</param>
    /// <param name="e">Event data associated with the loaded event.</param>
    private void Grid_Loaded(object sender, EventArgs e)
    {
        loadingCollection.IsVisible = false;
    }


    /// <summary>
    /// Handles the event triggered when the machine item card is tapped to display the add machine coach mark.
    /// </summary>
    /// <param name="sender">The source of the event, typically the UI element that detected the tap gesture.</param>
    /// <param name="e">Provides data for the tap gesture event.</param>
    /// <remarks>
    /// This method performs the following steps if the add machine button walkthrough has not been completed:
    /// 
    /// - Subscribes the page to the machine collection grid's size change event, which will trigger a repositioning of the coach mark based on the new grid bounds.
    /// - Sets the coach mark's items source to the list of coach mark items defined in the view model for the add machine button.
    /// - Resets the coach mark index to the first item to ensure the walkthrough starts at the beginning.
    /// - Animates the coach mark into view above the machine collection.
    /// </remarks>
    private void MachineItemCard_Tapped(object sender, TappedEventArgs e)
    {
        // This uses a separate flag from AddMachineWalkthrough, so this hint can still show after
        // the first walkthrough is done.
        if (_walkthroughPreference.AddMachineButtonWalkthrough)
        {
            return;
        }

        machineCollectionGrid.SizeChanged += PositionAddMachineCoachMark;

        coachmark.ItemsSource = _machineListViewModel.CoachMarkItems;
        coachmark.CoachMarkIndex = 0;

        // On phone the hint starts at X 0. Otherwise it is right-aligned to the grid, for example
        // Right 800 with ContentWidth 300 gives X 500.
        var positionX = DisplayUtility.ViewportSize == ViewportSize.Compact
            ? 0
            : machineCollectionGrid.Bounds.Right - CoachMark.ContentWidth;
        AnimationUtilities.FadeAndTranslate(coachmark, positionX, addMachineY, true);
    }

    /// <summary>
    /// Repositions the "Add Machine" coach mark to align with the machine collection grid.
    /// </summary>
    /// <param name="sender">The source of the event, typically the machine collection grid that has changed size.</param>
    /// <param name="e">Event data associated with the size change.</param>
    private void PositionAddMachineCoachMark(object? sender, EventArgs e)
    {
        // This realigns without animation whenever the grid is resized.
        AnimationUtilities.FadeAndTranslate(coachmark,
            machineCollectionGrid.Bounds.Right - CoachMark.ContentWidth, addMachineY, false);
    }

    private void coachmark_IndexChanging(object? sender, IndexChangingEventArgs e)
    {
        // This moves to the new hint's position while the index is changing. The pointer follows
        // in CoachMark_IndexChanged.
        ResetCoachMarkPositions((int)e.NewIndex, true);
    }

    private void CoachMark_IndexChanged(object? sender, IndexChangedEventArgs e)
    {
        ResetCoachMarkPointerPosition(e.CurrentIndex);
    }
}
