/*
 * Keys of the dictionary returned by CollectMachineInfo. Each key names one machine detail, such
 * as an address, a version or the languages.
 */
namespace Cyvarix.Crafting.Services;

public enum CraftingMachinesInfoType
{
    best_ip_address,
    is_wifi,
    is_usb,
    macAddress,
    softwareVersion,
    hardwareVersion,
    machinePID,
    wifiFirmwareVersion,
    firmwareUpgradeID,
    machineName,
    machineLanguages
}//ENUM
