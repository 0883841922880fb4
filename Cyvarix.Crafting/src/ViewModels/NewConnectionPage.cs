/*
 * Identifies new-connection flow pages with explicit values, Unknown at zero through SaveMachine
 * at fifteen, so numeric values stay fixed even if members are reordered.
 */
namespace Cyvarix.Crafting.ViewModels
{
    public enum NewConnectionPage
    {
        Unknown = 0,
        DesktopStart = 1,
        WifiStart = 2,
        WifiSetup = 3,
        PlugInUSBCable = 4,
        ScanUnsuccesful = 5,
        ScanSuccessful = 6,
        EnterIPManually = 7,
        WifiSetUpMenu = 8,
        ResetMachine = 9,
        EnterSSIDAndPassword = 10,
        OtherWiFiNetwork = 11,
        ConnectMachineWiFi = 12,
        ConnectUsualWiFi = 13,
        UseMachineScreen = 14,
        SaveMachine = 15
    }
}
