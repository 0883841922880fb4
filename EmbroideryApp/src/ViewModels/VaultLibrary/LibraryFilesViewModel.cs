/*
 * Exposes commands that each call the library API in a fixed way: loading categories, searching
 * designs by query, favourites, purchased state or category, fetching one design's details, and
 * fetching its DRM file. Categories loaded by the categories command stay in a field, and the
 * filtered search reuses them, loading them itself only while that field is still null. Handlers
 * are async void, so Execute returns before the API calls finish.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EmbroideryApp.Models.Library;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Services;
using System.Windows.Input;

namespace EmbroideryApp.ViewModels.VaultLibrary;

public class LibraryFilesViewModel : ObservableObject
{
	public bool IsBusy
	{
		get => _isBusy;
		set => SetProperty(ref _isBusy, value);
	}

	/// <summary>
	/// Each read of one of these properties builds a new Command, so two reads give two distinct
	/// instances.
	/// </summary>
	public ICommand GetCategoriesCommand => new Command(OnGetCategoriesCommand);
	public ICommand GetDesignsCommand => new Command(OnGetDesignsCommand);
	public ICommand SearchDesignByNameExampleCommand => new Command(OnSearchDesignByNameExampleCommand);
	public ICommand SearchDesignMoreFiltersCommand => new Command(OnSearchDesignMoreFiltersCommand);
	public ICommand ShowFavouritesOnlyCommand => new Command(OnShowFavouritesOnlyCommand);
	public ICommand ShowPurchasedOnlyCommand => new Command(OnShowPurchasedOnlyCommand);
	public ICommand GetSingleDesignCommand => new Command(OnGetSingleDesignCommand);
	public ICommand GetDRMFileCommand => new Command(OnGetDRMFileCommand);

	private bool _isBusy;
	private CategoriesResult _categoriesResult;
	private readonly Services.ILibraryAPI _libraryAPI;
	private readonly INavigationService _navigation;
	private readonly Services.II18n _i18n;

	#region Commands

	/// <summary>
	/// Overwrites the cached categories that OnSearchDesignMoreFiltersCommand reads.
	/// </summary>
	private async void OnGetCategoriesCommand()
	{
		// Get all Library Categories
		_categoriesResult = await _libraryAPI.GetAllCategories();
	}

	/// <summary>
	/// Sends an empty request, so the search runs with the request's default values.
	/// </summary>
	private async void OnGetDesignsCommand()
	{
		// Get library designs
		await _libraryAPI.SearchDesigns(new LibrarySearchRequest());
	}

	private async void OnSearchDesignByNameExampleCommand()
	{
		const string searchValue = "bear";
		await _libraryAPI.SearchDesigns(new LibrarySearchRequest { SearchQuery = searchValue });
	}

	private async void OnShowFavouritesOnlyCommand()
	{
		var shouldShowFavouritesOnly = true;
		await _libraryAPI.SearchDesigns(new LibrarySearchRequest { ShowFavouritesOnly = shouldShowFavouritesOnly });
	}

	private async void OnShowPurchasedOnlyCommand()
	{
		var showsPurchasedOnly = true;
		await _libraryAPI.SearchDesigns(new LibrarySearchRequest { ShowPurchasedOnly = showsPurchasedOnly });
	}

	/// <summary>
	/// Searches for "bear" and, only when at least one design comes back, requests details for the
	/// first design by its sku; zero results skip the second call.
	/// </summary>
	private async void OnGetSingleDesignCommand()
	{
		const string searchValue = "bear";
		var searchResult = await _libraryAPI.SearchDesigns(new LibrarySearchRequest { SearchQuery = searchValue });
		if (searchResult.designs.Count() > 0)
		{
			var singleDesign = searchResult.designs.First();
			await _libraryAPI.GetDesignInformation(singleDesign.sku);
		}
	}

	private async void OnGetDRMFileCommand()
	{
		const string searchValue = "bear";
		var searchResult = await _libraryAPI.SearchDesigns(new LibrarySearchRequest { SearchQuery = searchValue });
		if (searchResult.designs.Count() > 0)
		{
			var singleDesign = searchResult.designs.First();
			// Passes the first design's sku with the flag set to true, then takes Item1 of the
			// returned tuple.
			var uploadFittedBytesResult = await _libraryAPI.GetLibraryDRMFile(singleDesign.sku, true);
			var clothingItemPESData_asByteArray = uploadFittedBytesResult.Item1;
		}
	}

	private async void OnSearchDesignMoreFiltersCommand()
	{
		if (_categoriesResult == null)
		{
			_categoriesResult = await _libraryAPI.GetAllCategories();
		}

		const string lookupName = "Animals";
		// FirstOrDefault gives null when no category has this name; the search is skipped then.
		var categoryPets = _categoriesResult.categories.FirstOrDefault(p => p.name == lookupName);
		if (categoryPets == null)
		{
			return;
		}
		// Create category ids
		var categoryIDs = new List<int> { categoryPets.id };
		// The list already holds the parent id, and only direct subcategory ids are appended, not
		// deeper levels, so a parent 5 with subcategories 8 and 9 yields [5, 8, 9].
		if (categoryPets.categories.Count > 0)
		{
			// Add sub-ids
			categoryIDs.AddRange(categoryPets.categories.Select(p => p.id).ToList());
		}

		var librarySearchRequest = new LibrarySearchRequest();
		librarySearchRequest.SearchQuery = "bear";
		librarySearchRequest.Categories = categoryIDs;
		// The search combines all the filters at once: query "bear", those category ids,
		// favourites only, and no restriction to purchased designs.
		librarySearchRequest.ShowFavouritesOnly = true;
		librarySearchRequest.ShowPurchasedOnly = false;
		await _libraryAPI.SearchDesigns(librarySearchRequest);
	}

	#endregion

	public LibraryFilesViewModel(Services.ILibraryAPI libraryAPI, INavigationService navigation, Services.II18n i18n, Services.ICraftingLastUsedColors lastUsedColors)
	{
		_libraryAPI = libraryAPI;
		_navigation = navigation;
		_i18n = i18n;
	}
}
