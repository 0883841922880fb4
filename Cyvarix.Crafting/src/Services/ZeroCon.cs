/*
 * Resolves mDNS/DNS-SD services through the Zeroconf library and reports each discovered host as
 * an (ip, displayName) pair with a status, turning any exception into a failed status with an
 * empty list.
 */
using Zeroconf;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
namespace Cyvarix.Crafting.Services
{
    public class ZeroCon : IZeroconf
    {
        public ZeroCon()
        {

        }

        public bool IsSupportedByDevice()
        {
            return true;

        }

        /// <summary>
        /// Explicit interface implementation, so it is callable only through an IZeroconf
        /// reference.
        /// </summary>
        async Task<(ZeroconfStatus Status, IReadOnlyList<(string ip, string displayName)> Services)> IZeroconf.ResolveAsync(string protocol, int? retries)
        {
            try
            {
                string protocal1 = protocol;
                // Null retries falls back to 5 attempts, 2000 ms apart.
                IReadOnlyList<IZeroconfHost> addr = await ZeroconfResolver.ResolveAsync(protocal1, retries: retries ?? 5, retryDelayMilliseconds: 2000);
                if (addr != null)
                {
                    var list = addr.Select(x => (x.IPAddress, x.DisplayName)).ToList();
                    Console.WriteLine("No saved");
                    return (ZeroconfStatus.ok, list);
                }
                return (ZeroconfStatus.ok, this.EmptyList());
            }
            catch (Exception)
            {
                // Every exception, including cancellation, ends here.
                return (ZeroconfStatus.failed, this.EmptyList());
            }
        }
    }
}
