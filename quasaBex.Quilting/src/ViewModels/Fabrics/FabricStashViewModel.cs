using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mopups.Interfaces;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.ViewModels.Fabrics;

/// <summary>The fabric stash popup of the canvas: pick a fabric, OK assigns it.</summary>
public partial class FabricStashViewModel : BaseViewModel
{
	private readonly IFabricStashService _fabricStashService;
	private readonly IPopupNavigation _popupNavigation;

	public FabricStashViewModel(IFabricStashService fabricStashService, IPopupNavigation popupNavigation)
	{
		_fabricStashService = fabricStashService;
		_popupNavigation = popupNavigation;
	}

	public ObservableCollection<FabricStashItem> FabricStashItems { get; } = [];

	[ObservableProperty]
	private FabricStashItem _selectedFabric;

	/// <summary>Receives the confirmed fabric.</summary>
	public Action<Fabric> FabricSelected { get; set; }

	public async Task LoadAsync()
	{
		FabricStashItems.Clear();
		// A null result from the stash service leaves the list empty instead of throwing. The list
		// is rebuilt on every load, so earlier item marks are gone.
		foreach (var fabric in await _fabricStashService.GetCustomFabricsAsync(true) ?? [])
			FabricStashItems.Add(new FabricStashItem { Fabric = fabric });
	}

	[RelayCommand]
	private Task SelectedFabricAsync(FabricStashItem item)
	{
		// Exactly one item ends up marked, and a null item clears every mark.
		foreach (var fabric in FabricStashItems)
			fabric.IsSelected = fabric == item;
		SelectedFabric = item;
		return Task.CompletedTask;
	}

	[RelayCommand]
	private async Task ConfirmFabric()
	{
		// With nothing selected, OK acts like cancel and the popup still closes.
		if (SelectedFabric is not null)
			FabricSelected?.Invoke(SelectedFabric.Fabric);
		await CancelPopup();
	}

	[RelayCommand]
	private async Task CancelPopup()
	{
		// Pops only while a popup is open, so a second close request does nothing.
		if (_popupNavigation.PopupStack.Count > 0)
			await _popupNavigation.PopAsync();
	}

	[RelayCommand]
	private void Help() => IsInHelpMode = !IsInHelpMode;
}
