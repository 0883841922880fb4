using System.Threading.Tasks;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Both loaders return the same ProductList, so the direct JSON path produces the same deserialized
/// shape as the URL path.
/// </summary>
public interface IProductUpsellJSONService
{
    /// <summary>
    /// Loads product data asynchronously from the given URL (e.g. live S3 JSON).
    /// If the URL fails (offline, DNS, timeout), falls back to the bundled AllUpsellProducts.json.
    /// </summary>
    /// <param name="url">The URL to fetch the JSON from. Defaults to the live S3 URL.</param>
    /// <returns>Returns a deserialized object of the data</returns>
    Task<ProductList> GetProductDetailsAsync(string? url = null);

    /// <summary>
    /// Loads embedded data directly from the json file. Only used for Unit test purposes since reading live from URL may have null responses
    /// </summary>
    /// <returns>Returns a deserialized object of the data</returns>
    Task<ProductList> GetProductDetailsDirectFromJsonAsync(string? url = null);
}
