using Newtonsoft.Json;
using quasaBex.PhotoStitch.Models;

namespace quasaBex.PhotoStitch.Services;

/// <summary>
/// The filters shipped with the plug-in (Resources/filters.json).
/// </summary>
public class FilterService : IFilterService
{
    public async Task<ICollection<Filter>> GetFiltersAsync()
    {
        // The resource name is the default namespace plus the folder path, so moving or renaming
        // filters.json changes it.
        using var stream = typeof(FilterService).Assembly.GetManifestResourceStream("quasaBex.PhotoStitch.Resources.filters.json");
        using var reader = new StreamReader(stream);
        return JsonConvert.DeserializeObject<Filter[]>(await reader.ReadToEndAsync());
    }
}
