/*
 * Finds devices advertising the given protocol with ZeroconfResolver and returns their IP
 * addresses and display names along with a status.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Zeroconf;

namespace EmbroideryApp.Services
{
    class Zeroconf_Mac : IZeroconf
    {
        public Zeroconf_Mac() { }
        public bool IsSupportedByDevice()
        {
            return true;
        }
        async Task<(ZeroconfStatus, System.Collections.Generic.IReadOnlyList<(string Address, string DisplayName)>)> IZeroconf.ResolveAsync(string protocol, int? retries)
        {
            try
            {

                // Uses 5 retries, 2000 ms apart, when retries is null. A resolver exception gives
                // NoPrintersDetected, while a null result still counts as Success with an empty
                // list.
                var result = await ZeroconfResolver.ResolveAsync(protocol, retries: retries ?? 5, retryDelayMilliseconds: 2000);
                if (result != null)
                {
                    var detectedPrinters = result.Select(x => (x.IPAddress, x.DisplayName)).ToList();
                    Console.WriteLine("No saved");
                    return (ZeroconfStatus.Success, detectedPrinters);
                }
                return (ZeroconfStatus.Success, ZeroconfExt.EmptyList(this));
            }
            catch (Exception)
            {
                return (ZeroconfStatus.NoPrintersDetected, ZeroconfExt.EmptyList(this));
            }
        }
    }
}
