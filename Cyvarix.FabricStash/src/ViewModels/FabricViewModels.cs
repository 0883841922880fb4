using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.FabricStash.ModelsBase;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;

namespace Cyvarix.FabricStash.ViewModels;

/// <summary>The fabric list of the stash.</summary>
public partial class FabricViewModel : BaseViewModel
{
	/// <summary>A listed fabric.</summary>
	public partial class FabricItem : ObservableObject
	{
		public FabricDataModel Fabric { get; init; }

		[ObservableProperty]
		private bool _isSelected;
	}

	private readonly IFabricStashService _fabricStashService;

	public FabricViewModel(IFabricStashService fabricStashService) => _fabricStashService = fabricStashService;

	public ObservableCollection<FabricItem> Fabrics { get; } = [];

	[ObservableProperty]
	private FabricItem _selectedFabric;

	public async Task LoadAsync()
	{
		IsBusy = true;
		Fabrics.Clear();
		// A null list from the service counts as empty, so the list stays cleared.
		foreach (var fabric in await _fabricStashService.GetCustomFabricsAsync() ?? [])
			Fabrics.Add(new FabricItem { Fabric = FabricDataModel.From(fabric) });
		IsBusy = false;
	}

	[RelayCommand]
	private void SelectedFabricTapped(FabricItem item)
	{
		// Exactly one item ends up marked; passing null clears every mark.
		foreach (var fabric in Fabrics)
			fabric.IsSelected = fabric == item;
		SelectedFabric = item;
	}
}

/// <summary>The stash home: the selected fabric's details and its edit, delete and restore.</summary>
public partial class StashHomeContentViewModel : BaseViewModel
{
	private readonly IFabricStashService _fabricStashService;

	public StashHomeContentViewModel(IFabricStashService fabricStashService, FabricViewModel fabricList)
	{
		_fabricStashService = fabricStashService;
		FabricList = fabricList;
	}

	public FabricViewModel FabricList { get; }

	public ObservableCollection<FabricDataModel> DeletedFabrics { get; } = [];

	[ObservableProperty]
	private FabricDataModel _fabricDetails;

	[ObservableProperty]
	private string _errorMessage;

	/// <summary>Saves the fabric (new or edited) and lists it.</summary>
	[RelayCommand]
	private async Task EditFabric(FabricDataModel fabric)
	{
		// A null argument saves the fabric currently shown in the details.
		var result = await _fabricStashService.SaveFabricAsync(fabric ?? FabricDetails);
		// The message is cleared on a valid save. The list reloads only after a valid save.
		ErrorMessage = result?.IsValid == true ? null : result?.Message;
		if (result?.IsValid == true)
			await FabricList.LoadAsync();
	}

	[RelayCommand]
	private async Task DeleteFabric(string fabricId)
	{
		// When the delete fails, the details and both lists stay as they were.
		if (!await _fabricStashService.DeleteCustomFabricAsync(fabricId))
			return;
		// The details are cleared first, so the deleted fabric is not shown while both lists
		// reload.
		FabricDetails = null;
		await FabricList.LoadAsync();
		await LoadDeletedAsync();
	}

	[RelayCommand]
	private async Task RestoreFabric(string fabricId)
	{
		// With no id given, the fabric shown in the details is restored.
		if (!await _fabricStashService.RestoreFabricAsync(fabricId ?? FabricDetails?.Id))
			return;
		await FabricList.LoadAsync();
		await LoadDeletedAsync();
	}

	public async Task LoadDeletedAsync()
	{
		DeletedFabrics.Clear();
		var result = await _fabricStashService.GetDeletedFabricsAsync();
		foreach (var fabric in result?.Data ?? [])
			DeletedFabrics.Add(FabricDataModel.From(fabric));
	}
}
