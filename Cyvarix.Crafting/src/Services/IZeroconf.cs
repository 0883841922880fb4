using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public enum ZeroconfStatus
{
    ok,
    // if the ip4 or ip6 address is empty, or the service type is wrong
    failed
}

public interface IZeroconf
{
    bool IsSupportedByDevice();

    /// <summary>
    /// A null retries leaves the count to the implementation; each result pairs a host's address
    /// with its display name.
    /// </summary>
    Task<(ZeroconfStatus Status, IReadOnlyList<(string ip, string displayName)> Services)> ResolveAsync(string protocol,
        int? retries = null);
}
