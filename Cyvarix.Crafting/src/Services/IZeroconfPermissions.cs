/*
 * Triggers the permissions request that zeroconf discovery uses.
 */
namespace Cyvarix.Crafting.Services;
public interface IZeroconfPermissions
{
    void TriggerPermissionsRequest();
}
