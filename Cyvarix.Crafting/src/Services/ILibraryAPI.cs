/*
 * Declares the library calls that list categories and fonts, search designs and fonts, look up one
 * design or font by sku, fetch a DRM-wrapped file, and give a URL for browsing the library.
 */
using System.Threading.Tasks;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Library;
using Cyvarix.Crafting.ViewModels.Vault_Library;

namespace Cyvarix.Crafting.Services;
public interface ILibraryAPI
{
    Task InitializeAsync();
    Task<CategoriesResult> GetAllCategories();
    Task<FontsResult> GetAllFonts(bool purchased);
    Task<LibrarySearchResult> SearchDesigns(LibrarySearchRequest request);
    Task<FontsSearchResult> SearchFonts(FontsSearchRequest request);
    /// <summary>
    /// Design and font lookups take the same sku string that GetLibraryDRMFile takes.
    /// </summary>
    Task<Design> GetDesignInformation(string sku);
    Task<Font> GetFontInformation(string sku);
    /// <summary>
    /// includePreview is true unless passed; check the GetLibraryDRMResult before using the
    /// returned file.
    /// </summary>
    Task<(GetLibraryDRMResult drmResult, LibraryDRMFile drmFile)> GetLibraryDRMFile(string sku, bool includePreview = true);
    string BrowseLibraryUrl{get;}
}
