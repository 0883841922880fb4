/*
 * Drives calls against the library API from UI commands: each command property wraps a handler
 * that builds a LibrarySearchRequest or a design lookup and awaits the API. Search results are
 * awaited but not kept, except the categories result, which is cached in a field so the filtered
 * search can reuse it. The single-design and DRM-file handlers chain two calls, first searching
 * for "bear" and then passing the first match's sku to a second API call.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;


namespace Cyvarix.Crafting.ViewModels.VaultLibrary
{
    public class LibraryFilesViewModel : ObservableObject
    {
        public bool IsBusy { get => _isBusy; set => SetProperty(ref _isBusy, value); }

        #region Gets
        /// <summary>
        /// Each read of a command property builds a new Command around its handler rather than
        /// returning a stored instance.
        /// </summary>
        public ICommand GetCategoriesCommand => new Command(OnGetCategoriesCommand);
        public ICommand GetDesignsCommand => new Command(OnGetDesignsCommand);
        public ICommand SearchDesignByNameExampleCommand => new Command(OnSearchDesignByNameExampleCommand);
        public ICommand SearchDesignMoreFiltersCommand => new Command(OnSearchDesignMoreFiltersCommand);
        public ICommand ShowFavouritesOnlyCommand => new Command(OnShowFavouritesOnlyCommand);
        public ICommand ShowPurchasedOnlyCommand => new Command(OnShowPurchasedOnlyCommand);
        public ICommand GetSingleDesignCommand => new Command(OnGetSingleDesignCommand);
        public ICommand GetDRMFileCommand => new Command(OnGetDRMFileCommand);
        #endregion

        private bool _isBusy;
        /// <summary>
        /// Shared between the categories command, which overwrites it on every run, and the
        /// filtered search, which loads it only when it is still null.
        /// </summary>
        private CategoriesResult _categoriesResult;

        private readonly ILibraryAPI _libraryAPI;
        private readonly INavigationService _navigation;
        private readonly II18n _i18n;

        async void OnGetCategoriesCommand()
        {
            _categoriesResult = await _libraryAPI.GetAllCategories();

        }

        async void OnGetDesignsCommand()
        {
            await _libraryAPI.SearchDesigns(new Models.Library.LibrarySearchRequest());
        }

        async void OnSearchDesignByNameExampleCommand()
        {
            await _libraryAPI.SearchDesigns(new Models.Library.LibrarySearchRequest() { SearchQuery = "bear" });
        }

        async void OnShowFavouritesOnlyCommand()
        {
            await _libraryAPI.SearchDesigns(new Models.Library.LibrarySearchRequest() { ShowFavouritesOnly = true });
        }

        async void OnShowPurchasedOnlyCommand()
        {
            await _libraryAPI.SearchDesigns(new Models.Library.LibrarySearchRequest() { ShowPurchasedOnly = true });
        }

        async void OnGetSingleDesignCommand()
        {
            LibrarySearchResult firstSearch = await _libraryAPI.SearchDesigns(new Models.Library.LibrarySearchRequest() { SearchQuery = "bear" });
            // Guards First(), which would throw on an empty sequence; with no matches the second
            // call is skipped.
            if (firstSearch.designs.Count() > 0)
            {
                var design = firstSearch.designs.First();
                var singleResult = await _libraryAPI.GetDesignInformation(design.sku);
            }
        }

        async void OnGetDRMFileCommand()
        {

            LibrarySearchResult firstSearch = await _libraryAPI.SearchDesigns(new Models.Library.LibrarySearchRequest() { SearchQuery = "bear" });
            if (firstSearch.designs.Count() > 0)
            {
                var design = firstSearch.designs.First();
                // Follows the same search-then-first-match sequence as the single-design handler,
                // but requests the DRM file for that sku.
                var drmFile = await _libraryAPI.GetLibraryDRMFile(design.sku, true);
            }
        }

        async void OnSearchDesignMoreFiltersCommand()
        {
            if (_categoriesResult == null)
            {
                _categoriesResult = await _libraryAPI.GetAllCategories();
            }
            var categories = _categoriesResult.categories;
            // Finds the top-level category whose name is exactly "Animals"; the query then holds
            // its id followed by the ids of its direct subcategories only, so Animals with id 3
            // and children 7 and 9 gives [3, 7, 9].
            var animals = categories.FirstOrDefault(p => p.name == "Animals");
            List<int> categoriesQuery = new List<int>();
            categoriesQuery.Add(animals.id);
            if (animals.categories.Count > 0)
            {
                categoriesQuery.AddRange(animals.categories.Select(p => p.id).ToList());
            }
            // Combines the text, the category ids and the favourites flag, with purchased-only
            // explicitly turned off.
            var query = new Models.Library.LibrarySearchRequest() { SearchQuery = "bear", Categories = categoriesQuery, ShowFavouritesOnly = true, ShowPurchasedOnly = false };
            await _libraryAPI.SearchDesigns(query);
        }


        /// <summary>
        /// Only stores the dependencies; no API call happens until a command executes.
        /// </summary>
        public LibraryFilesViewModel(ILibraryAPI libraryAPI, INavigationService navigation, II18n i18n, ICraftingLastUsedColors lastUsedColors)
        {
            _libraryAPI = libraryAPI;

            _navigation = navigation;
            _i18n = i18n;
        }

    }
}
