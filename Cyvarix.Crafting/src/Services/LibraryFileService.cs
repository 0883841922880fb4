/*
 * Turns an injected library API into design and category lookups. Each search method builds a new
 * LibrarySearchRequest, sets only the fields for its kind of query (page number, search text,
 * category ids, or a favourites or purchased flag), and passes it to the API's single
 * SearchDesigns call. Results are returned as the API gives them, and exceptions are caught and
 * rethrown. Looking up one design takes two calls: a search, then a detail request for the first
 * match by its sku.
 */
using Cyvarix.Crafting.Models.Library;

namespace Cyvarix.Crafting.Services
{
    public class LibraryFileService : ILibraryFileService
    {
        /// <summary>
        /// The only state in the class; every method goes through this API instance, which the
        /// constructor supplies.
        /// </summary>
        private readonly ILibraryAPI _libraryAPI;

        public LibraryFileService(ILibraryAPI libraryAPI)
        {
            _libraryAPI = libraryAPI;
        }

        public async Task<List<Category>> GetAllCategories()
        {
            try
            {
                CategoriesResult result = await _libraryAPI.GetAllCategories();
                // Unwraps the categories list so callers get the list itself, not the result
                // wrapper.
                return result.categories;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Browses with no search text; only the page number is set, so the other request fields
        /// keep their defaults.
        /// </summary>
        public async Task<LibrarySearchResult> SearchDesigns(int pageIndexToLoad)
        {
            try
            {
                LibrarySearchRequest request = new LibrarySearchRequest();
                request.PageNumber = pageIndexToLoad;
                return await _libraryAPI.SearchDesigns(request);

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public async Task<LibrarySearchResult> SearchDesignsByName(string searchQuery, int pageIndexToLoad)
        {
            try
            {
                LibrarySearchRequest request = new LibrarySearchRequest();
                request.SearchQuery = searchQuery;
                request.PageNumber = pageIndexToLoad;
                return await _libraryAPI.SearchDesigns(request);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// No page number is set, so the request's default page is used.
        /// </summary>
        public async Task<LibrarySearchResult> SearchFavouritesOnlyDesigns()
        {
            try
            {
                LibrarySearchRequest request = new LibrarySearchRequest();
                request.ShowFavouritesOnly = true;
                return await _libraryAPI.SearchDesigns(request);

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public async Task<LibrarySearchResult> SearchPurchasedOnlyDesigns()
        {
            try
            {
                LibrarySearchRequest request = new LibrarySearchRequest();
                request.ShowPurchasedOnly = true;
                return await _libraryAPI.SearchDesigns(request);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns null when the search finds nothing. Otherwise the first match's sku drives a
        /// second API call, and the detailed design from that call is returned, not the search
        /// entry.
        /// </summary>
        public async Task<Design> GetSingleDesignsByName(string searchQuery)
        {

            Design searchedDesign = null;
            try
            {
                LibrarySearchRequest request = new LibrarySearchRequest();
                request.SearchQuery = searchQuery;
                LibrarySearchResult result = await _libraryAPI.SearchDesigns(request);
                if(result.designs.Count()>0)//select first design, then request the design information for the full urls && other informations
                {
                    Design selectedDesign= result.designs.First();
                    searchedDesign = await _libraryAPI.GetDesignInformation(selectedDesign.sku);
                }

                return searchedDesign;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Sends text and category ids in one request, for example query "rose" with ids [3, 7] on
        /// page 2. How the filters combine is up to the API.
        /// </summary>
        public async Task<LibrarySearchResult> FilterDesignsByName(string searchQuery, List<int> categoryFilterIds, int pageIndex)
        {
            try
            {
                LibrarySearchRequest request = new LibrarySearchRequest();
                request.SearchQuery = searchQuery;
                request.Categories = categoryFilterIds;
                request.PageNumber = pageIndex;
                return await _libraryAPI.SearchDesigns(request);

            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
