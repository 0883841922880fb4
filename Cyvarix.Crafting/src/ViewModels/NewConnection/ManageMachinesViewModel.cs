/*
 * Checks and stores the host entries for a list of crafting machines before a new connection can
 * continue. StartMachineIpVerification starts an automatic connection and waits for the machine to
 * answer. It then calls VerifyCurrentIp, which marks the entry for the last known device and
 * retargets the connection if its address changed. Continue puts a status message and color on
 * each entry. If every entry passes, it drops stored machine addresses flagged false and saves
 * each entry with its machine type. All methods work on ManageMachines, which starts with one
 * Default entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using System.Collections.ObjectModel;
using Cyvarix.Crafting.Services.Machine;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ColorPicker.Platforms.WinUI;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using MetadataExtractor.Formats.Xmp;
using quasaBex.Crafting.Document;
using SharpHook.Native;
using Windows.Devices.Sensors;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Styles.Colors;
using Cyvarix.Crafting.ViewModels.Modals;
using quasaBex.Crafting.Document.Operations;

namespace Cyvarix.Crafting.ViewModels.NewConnection;

public partial class ManageMachinesViewModel : ObservableObject
{
    public bool Continue()
    {
        foreach ((CraftingMachineItem item, MachineIpSetupValue setupValue) in ManageMachines)
        {
            // Empty, VerifiableAddress and Invalid each map to a message and a palette color; any
            // other state leaves Text and Status unchanged.
            IpSetupValueState state = setupValue.Verify();

            (setupValue.Text, setupValue.Status) = state switch
            {
                IpSetupValueState.Empty => Host == null
                    ? ("Waiting for host...", (Color)Constants.Colors["CC5"])
                    : ("Check host is correct", (Color)Constants.Colors["CC1"]),
                IpSetupValueState.VerifiableAddress => ("Checking host...", (Color)Constants.Colors["CC5"]),
                IpSetupValueState.Invalid => ("Invalid Host", (Color)Constants.Colors["CC1"]),
                _ => (setupValue.Text, setupValue.Status),
            };
        }

        // An entry passes if its result lacks the Success bit. Otherwise it needs the Validated
        // bit, and every entry's stored Verified must equal a fresh Validated result. One
        // unconfirmed entry therefore fails every entry carrying Success.
        bool validation = ManageMachines.Select(a => (a.IpValue, Value: a.IpValue.Verify()))
            .All(a => (a.Value & IpSetupValueState.Success) is 0 || ((a.Value & IpSetupValueState.Validated) != 0 && ManageMachines.Select(a => a.IpValue).Count(a=> a.Verified == a.Verify() && a.Verified == IpSetupValueState.Validated) == ManageMachines.Count));

        bool edit = false;
        if (validation)
        {
            // ToList takes a snapshot, so deleting addresses does not alter the sequence being
            // walked.
            foreach ((string ip, bool state) in ConnectionService.KnownWeGraphitMachines(true).ToList())
            {
                if (state)
                    continue;

                ConnectionService.DeleteKnownMachineIp(ip);
            }


            foreach ((CraftingMachineItem item, MachineIpSetupValue setupValue) in ManageMachines)
            {
                ConnectionService.SaveKnownMachineIp(setupValue.Text, item.MachineType);
                // Entries marked Abort are still saved, but they force a reset below.
                if (setupValue.Verified == IpSetupValueState.Abort)
                {
                    edit = true;
                }
            }
        }

        // Without an Abort entry the validation result is returned as is. Otherwise every Verified
        // state is reset to Empty and false is returned, so verification has to run again.
        if (!edit)
            return validation;

        foreach ((CraftingMachineItem _, MachineIpSetupValue setupValue) in ManageMachines)
        {
            setupValue.Verified = IpSetupValueState.Empty;
        }

        return false;
    }

    public void VerifyCurrentIp()
    {
        ConnectionService service = ServiceHelper.GetService<ConnectionService>()!;
        // Falls back to CraftingMachineItem.Default when no device is known.
        CraftingMachineItem device = service.Interface.KnownDevices.LastOrDefault() ?? CraftingMachineItem.Default;
        // VerifiableIP devices skip host translation; only the final VerifyIpSetupValues call runs
        // for them.
        if (device.MachineType is not StickMachineType.VerifiableIP)
        {
            (string Ip, CraftingMachineItem _) = MainViewModel.Instance.CrossAppService.TranslateHost(device.DnsHost);
            TcpClient client = service.Client;
            if (Ip != client.Client.RemoteEndPoint?.ToString().Split(":")[0])
            {
                service.CloseConnection();
                service.Interface._lastInstanceTarget = new IPEndPoint(IPAddress.Parse(Ip), client.Client.RemoteEndPoint!.AsInstanceOf<IPEndPoint>()!.Port);
            }

            // Validated if a listed entry shares the device's DnsHost, otherwise Success.
            IpSetupValueState state = ManageMachines.Any(a => a.Item.DnsHost == device.DnsHost)
                ? IpSetupValueState.Validated
                : IpSetupValueState.Success;

            // A device that is not in the list, including the Default fallback, is skipped.
            MachineIpSetupValue? ipValue = ManageMachines.FirstOrDefault(a => a.Item == device).IpValue;
            if (ipValue != null)
                ipValue.Verified = state;
        }

        VerifyIpSetupValues();
    }

    public void SendStartWifi()
    {
    }

    public void SendConnectWifi()
    {
        ConnectionService service = ServiceHelper.GetService<ConnectionService>()!;
    }

    public void OpenIpAdressItemMenu(string parameter)
    {
    }

    public Task StartMachineIpVerification()
    {
        // Uses the first ConnectionService held by the main view model; First throws if there is
        // none.
        ConnectionService service = MainViewModel.Instance.Services.OfType<ConnectionService>().First();

        service.InitiateAutoConnection();

        // If the machine never answers, the connection is closed and no entry is verified.
        if (!TcpMachineConnector.AwaitMachineCommunication(service.Connector))
        {
            service.CloseConnection();
            return Task.CompletedTask;
        }

        VerifyCurrentIp();

        // Runs type detection only for known non-VerifiableIP devices whose host appears in the
        // list.
        foreach (CraftingMachineItem machine in service.Interface.KnownDevices.Where(a=> a.MachineType is not StickMachineType.VerifiableIP &&  ManageMachines.Any(b=> b.Item.DnsHost == a.DnsHost)))
        {
            MachineTypeDetectionService.GetMachineTypeForInstanceWithoutSocket(machine.DnsHost);
        }


        VerifyIpSetupValues();
        // All work runs synchronously, so the returned task is already complete.
        return Task.CompletedTask;
    }

    [ObservableProperty]
    private ObservableCollection<(CraftingMachineItem Item, MachineIpSetupValue IpValue)> _manageMachines = [(CraftingMachineItem.Default, new MachineIpSetupValue())];
}
