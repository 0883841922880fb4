/*
 * Names each page of the new-machine connection flow, covering desktop, USB cable, scanning and
 * Wi-Fi set-up.
 */
namespace EmbroideryApp.ViewModels;

public enum NewConnectionPage
{
    Unknown,
    DesktopStart,
    WifiStart,
    WifiSetup,
    PlugInUSBCable,
    ScanUnsuccesful,
    ScanSuccessful,
    EnterIPManually,
    WifiSetUpMenu,
    ResetMachine,
    EnterSSIDAndPassword,
    OtherWiFiNetwork,
    ConnectMachineWiFi,
    ConnectUsualWiFi,
    UseMachineScreen,
    SaveMachine
}
