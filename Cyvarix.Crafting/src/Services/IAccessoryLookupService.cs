/*
 * Maps an accessory description text to an accessory key string.
 */
namespace Cyvarix.Crafting.Services;

public interface IAccessoryLookupService
{
    string GetAccessoryKey(string description);
}
