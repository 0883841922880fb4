/*
 * Serves fonts from the same library API. One method lists purchased fonts after awaiting the
 * API's initialization. The other finds a single purchased font by name in two steps: a search,
 * then a detail request. Exceptions are caught and rethrown.
 */
using Cyvarix.Crafting.Models.Library;

namespace Cyvarix.Crafting.Services
{
    public class LibraryFontsService : ILibraryFontsService
    {
        private readonly ILibraryAPI _libraryAPI;

        public LibraryFontsService(ILibraryAPI libraryAPI)
        {
            _libraryAPI = libraryAPI;
        }

        public async Task<FontsResult> GetAllPurchasedFonts()
        {
            try
            {
                // Initialization is awaited before the font list is requested; GetSingleFontByName
                // makes no such call.
                await _libraryAPI.InitializeAsync();
                return await _libraryAPI.GetAllFonts(true);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The search is limited to purchased fonts and returns null when nothing matches.
        /// Otherwise the first hit's sku goes to GetFontInformation, whose result is returned.
        /// Search entries are Fonts objects, while the returned value is a Font.
        /// </summary>
        public async Task<Font> GetSingleFontByName(string searchQuery)
        {

            Font searchedFont = null;
            try
            {
                FontsSearchRequest request = new FontsSearchRequest();
                request.SearchQuery = searchQuery;
                request.ShowPurchasedOnly = true;
                FontsSearchResult result = await _libraryAPI.SearchFonts(request);
                if (result.fonts.Count() > 0)//select first font, then request the font information for the full urls && other informations
                {
                    Fonts selectedFont = result.fonts.First();
                    searchedFont = await _libraryAPI.GetFontInformation(selectedFont.sku);
                }

                return searchedFont;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
