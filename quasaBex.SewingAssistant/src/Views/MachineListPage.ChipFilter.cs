/*
 * Handles the machine list page's manufacturer chip filter, coach mark pointer placement and
 * teardown. Tapping a chip rebuilds chipFilteredList from the view model's machine list. If the
 * search bar has a query, it narrows that list into chipFilterListWithQuery. filteredList then
 * points at whichever list applies, and the collection view is rebound to it. Unload and Dispose
 * detach the collection's items source, behaviors and handler, and Dispose returns early once
 * _disposed is set.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Helpers;
using quasaBex.App.Shared.Views.Controls;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views.Controls;
using SkiaSharp.Extended.UI.Controls;
namespace quasaBex.SewingAssistant.Views;

public partial class MachineListPage : BasePage, IDisposable
{
	void ResetCoachMarkPointerPosition(int index)
	{
		// Only the second coach mark step (index 1) changes its pointer: portrait on a non-desktop
		// device points from the top, anything else from the left.
		if (index == 1)
		{
			var displayOrientation = DeviceDisplay.MainDisplayInfo.Orientation;
			var deviceIdiom = DeviceInfo.Idiom;

			if (displayOrientation == DisplayOrientation.Portrait && deviceIdiom != DeviceIdiom.Desktop)
				coachmark.PointerPos = CoachMarkPointerPosition.TopCentered;
			else
				coachmark.PointerPos = CoachMarkPointerPosition.LeftCentered;
		}
	}

	void Coachmark_Dismissed(object? sender, EventArgs e)
	{
		// Two coach mark items means the machine-collection tour was shown, so its size and index
		// handlers are detached; any other count detaches the add-machine grid handler instead.
		if (coachmark.ItemsCount == 2)
		{
			machineCollection.SizeChanged -= CalculateCoachmarkPositions;

			coachmark.IndexChanging -= coachmark_IndexChanging;
			coachmark.IndexChanged -= CoachMark_IndexChanged;

			ChipSinger.SizeChanged -= CalculateCoachmarkPositions;
		}
		else
		{
			machineCollectionGrid.SizeChanged -= PositionAddMachineCoachMark;
		}
	}

	async void ChipControl_ChipTapped(object? sender, ChipTappedEventArgs e)
	{
		// All chips are deselected first so only the tapped chip ends up selected.
		foreach (var child in chipStack.Children)
		{
			if (child is ChipControl chip && chip.IsSelected)
				chip.IsSelected = false;
		}

		if (sender is ChipControl chip1)
			chip1.IsSelected = true;

		_machineListViewModel.IsLoading = true;

		var selectedChip = e.SelectedChip;

		// Maps trademarked chip labels to the plain names matched against Manufacturer, e.g.
		// "PFAFF®" becomes "Pfaff".
		string manufacturer = SimplifyBrandName(selectedChip);

		// An empty label or the localized "all" title keeps every machine, sorted by manufacturer
		// then name; otherwise machines whose Manufacturer contains the name, ignoring case, are
		// kept and sorted by name.
		var filtered = (string.IsNullOrWhiteSpace(manufacturer) ||
			manufacturer.Equals(SAII18nExtensions.GetString2(_sAI18N, LanguageKeys.sewing_assistant_machine_filter_all_tilte), StringComparison.OrdinalIgnoreCase))
			? _machineListViewModel.MachineList.OrderBy(m => m.Manufacturer).ThenBy(m => m.Name)
			: _machineListViewModel.MachineList.Where(m => m.Manufacturer != null && m.Manufacturer.Contains(manufacturer, StringComparison.OrdinalIgnoreCase)).OrderBy(m => m.Name);

		if (filtered.Any())
			chipFilteredList.ReplaceRange(filtered);
		else
			chipFilteredList.Clear();

		string query = searchBar.SearchQuery?.Trim()!;
		// The result count and whether a query is present decide the "all machines selected"
		// message.
		ShowOrHideAllMachineSelectedMsg(chipFilteredList.Count, !string.IsNullOrWhiteSpace(query));

		if (!string.IsNullOrWhiteSpace(query))
		{
			// The query is matched against name or manufacturer, ignoring case, within the chip's
			// results only.
			var matches = chipFilteredList
				.Where(m => (m.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || (m.Manufacturer != null && m.Manufacturer.Contains(query, StringComparison.OrdinalIgnoreCase))))
				.ToList();

			if (matches.Any())
			{
				noItemsHeader.IsVisible = false;
				noItemsDesc.IsVisible = false;
				reqMachineButton.IsVisible = false;
				chipFilterListWithQuery.ReplaceRange(matches);
				filteredList = chipFilterListWithQuery;
			}
			else
			{
				noItemsHeader.IsVisible = true;
				noItemsDesc.IsVisible = true;
				machineCollection.ItemsSource = null;
				filteredList.Clear();
				chipFilterListWithQuery.Clear();
			}
		}
		else
		{
			noItemsHeader.IsVisible = false;
			noItemsDesc.IsVisible = false;
			reqMachineButton.IsVisible = false;
			filteredList = chipFilteredList;
		}

		// Clearing ItemsSource and waiting 100 ms before reassigning forces a rebind even when
		// filteredList is the same instance as before.
		machineCollection.ItemsSource = null;
		await Task.Delay(100);
		machineCollection.ItemsSource = filteredList;

		machineCollection.SelectedItems.Clear();
		// The view model's selected machine is reselected only if it is still in the filtered
		// results.
		if (filteredList.Contains(_machineListViewModel.SelectedMachine))
		{
			machineCollection.SelectedItem = _machineListViewModel.SelectedMachine;
		}

		_machineListViewModel.IsLoading = false;
	}

	public string SimplifyBrandName(string? brandName)
	{
		// Unrecognized labels pass through unchanged.
		return brandName switch
		{
			"SINGER®" => "Singer",
			"HUSQVARNA® VIKING®" => "Husqvarna Viking",
			"PFAFF®" => "Pfaff",
			_ => brandName!,
		};
	}

	void MachinePage_Unloaded(object? sender, EventArgs e)
	{
		if (sender is MachineListPage listView)
		{
			machineCollection.ItemsSource = null;
			machineCollection.Behaviors.Clear();
			machineCollection.Handler?.DisconnectHandler();

			filteredList.Clear();
			chipFilteredList.Clear();
			chipFilterListWithQuery.Clear();
		}
	}

	public void Dispose()
	{
		if (_disposed) return;

		LayoutChanged -= CalculateCoachmarkPositions;

		coachmark.IndexChanging -= coachmark_IndexChanging;

		machineCollection.ItemsSource = null;
		// Behaviors that implement IDisposable are disposed before the collection is cleared.
		foreach (var behavior in machineCollection.Behaviors)
			if (behavior is IDisposable disposable)
				disposable.Dispose();
		machineCollection.Behaviors.Clear();

		machineCollection.Handler?.DisconnectHandler();

		Resources.Clear();
		Resources.Clear();
		Behaviors.Clear();

		_disposed = true;
		GC.SuppressFinalize(this);
	}
}
