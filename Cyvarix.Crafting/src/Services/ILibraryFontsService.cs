/*
 * Lists the purchased library fonts and finds a single font by name.
 */
using System.Threading.Tasks;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Library;

namespace Cyvarix.Crafting.Services;

public interface ILibraryFontsService
{
    Task<FontsResult> GetAllPurchasedFonts();
    Task<Font> GetSingleFontByName(string searchQuery);
}
