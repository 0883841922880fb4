using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IVaultSynchronizeService
{
    /// <summary>
    /// Only synchronizes files that are marked as "not synchronized"
    /// </summary>
    /// <returns></returns>
    Task<bool> SynchronizeOnDemandAsync();

    /// <summary>
    /// Synchronous, unlike SynchronizeOnDemandAsync.
    /// </summary>
    bool AllFilesSynchronized();
}
