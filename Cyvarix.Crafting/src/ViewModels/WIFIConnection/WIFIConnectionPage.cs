/*
 * Pages of the Wi-Fi connection flow, with InitiateMachineScreen as the zero default.
 */
namespace Cyvarix.Crafting.ViewModels.WIFIConnection;

public enum WIFIConnectionPage
{
    InitiateMachineScreen,
    ConnectMachineWifi,
    EnterMachineAddress,
    EnterNetworkInfo,
    ReconnectNetwork,
    EnterFinalMachineAddress,
    ConnectionSuccessful
}
