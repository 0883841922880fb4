/*
 * Queries the design library. It lists categories, pages through all designs or through name
 * matches, and returns favourite-only or purchased-only designs. It also finds one design by name
 * and filters designs by name within the chosen category ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Library;

namespace Cyvarix.Crafting.Services;

public interface ILibraryFileService
{
    Task<List<Category>> GetAllCategories();
    Task<LibrarySearchResult> SearchDesigns(int pageIndexToLoad);
    Task<LibrarySearchResult> SearchDesignsByName(string searchQuery, int pageIndexToLoad);
    Task<LibrarySearchResult> SearchFavouritesOnlyDesigns();
    Task<LibrarySearchResult> SearchPurchasedOnlyDesigns();
    Task<Design> GetSingleDesignsByName(string searchQuery);

    Task<LibrarySearchResult> FilterDesignsByName(string searchQuery,
        List<int> categoryFilterIds, int pageIndex);
}
