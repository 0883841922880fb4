/*
 * Names each page of the machine Wi-Fi connection flow, such as entering the machine address and
 * the network details.
 */
using EmbroideryApp.Services;
using EmbroideryApp.Views.Controls;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.ViewModels.WIFIConnection;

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
