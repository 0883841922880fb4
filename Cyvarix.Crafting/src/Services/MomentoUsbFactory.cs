using System.Threading.Tasks;
using Cyvarix.Crafting.Cutter;

namespace Cyvarix.Crafting.Services
{
    // This is a dummy implementation, because the Android platform does not currently support this
    // type of USB connection to a Momento or M450.
    public class MomentoUsbFactory : IMomentoUsbFactory
    {
        public Task<ICutterConnection?> CreateConnection()
        {
            return (null);
        }

        public Task<bool> IsAvailable()
        {
            return Task.FromResult(false);
        }
    }
}
