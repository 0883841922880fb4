/*
 * Supplies an identifier string for this device asynchronously.
 */
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IDeviceIdentifier
{
    Task<string> GetIdentifierAsync();
}
