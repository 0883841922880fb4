/*
 * Reports USB cutter connections as unavailable. IsAvailable completes with false and
 * CreateConnection with null, both as already-completed tasks, so callers must handle a null
 * connection.
 */
using Cyvarix.Crafting.Cutter;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services
{
    public class MomentoUsbFactoryNull : IMomentoUsbFactory
    {
        public Task<bool> IsAvailable()
        {
            return Task.FromResult(false);
        }

        public Task<ICutterConnection?> CreateConnection()
        {
            return Task.FromResult<ICutterConnection?>(null);
        }
    }
}
