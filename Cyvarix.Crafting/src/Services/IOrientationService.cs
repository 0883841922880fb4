/*
 * Reports the display orientation and locks it to portrait or unlocks all orientations.
 */
using Microsoft.Maui.Devices;

namespace Cyvarix.Crafting.Services;

public interface IOrientationService
{
    DisplayOrientation CurrentOrientation { get; }

    void LockPortrait();

    void UnLockAll();
}
