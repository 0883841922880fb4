/*
 * Tells whether a crafting machine is reached over USB or Wi-Fi.
 */
namespace Cyvarix.Crafting.Services;

public enum CraftingMachineConnectionType
{
    usb,
    wifi
}
