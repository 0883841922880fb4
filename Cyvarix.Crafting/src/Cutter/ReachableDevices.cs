/*
 * Discovers cutters on the local Wi-Fi network. It reads the device's Wi-Fi IPv4 address from its
 * network interfaces, then either probes one computed address or scans the whole /24 subnet for
 * hosts accepting TCP on port 8080. The computed address is the .254 host, a default access-point
 * address, or one built from a caller-given last part. Reachable hosts are confirmed by opening a
 * cutter connection and sending commands. During a scan, parallel probes feed results through a
 * ProducerConsumer to a lazy iterator, and a shared CollectCancellationBool lets the first
 * confirmed match stop probes that have not started.
 */
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Cutter.Detail;
using Cyvarix.Crafting.Cutter.Details;
using Cyvarix.Crafting.Services;
using NetworkConnection;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace Cyvarix.Crafting.Cutter
{
    static class ReachableDevices
    {
        /// <summary>
        /// Result of TestCyreRaMachineConnectionAsync: the tested host and whether port 8080
        /// accepted a connection in time.
        /// </summary>
        private class ConnectionTest
        {
            public bool reachable = false;
            public string host = "";
        }

        /// <summary>
        /// One IPv4 address found on a Wi-Fi adapter, with that adapter's MAC as
        /// PhysicalAddress.ToString writes it, hex digits without separators.
        /// </summary>
        class WirelessNetworkInterface
        {
            public string macAddress;
            public string ipv4;
        }


        /// <summary>
        /// Takes the first entry of ObtainWirelessNetworkInterfaces, so with several Wi-Fi adapters
        /// the choice follows interface enumeration order; returns an empty string when none is
        /// found.
        /// </summary>
        public static string FindCurrentDeviceIP()
        {
            // find valid wifi ipv4 address of current machine
            List<WirelessNetworkInterface> wirelessNetworks = ObtainWirelessNetworkInterfaces();
            if (wirelessNetworks.Count > 0)
            {
                return wirelessNetworks[0].ipv4;
            }
            return "";

        }


        /// <summary>
        /// Opens a cutter connection and asks for its MAC address. Returns the address text, or an
        /// empty string when no connection is made, the reply is empty, or the reply lacks the MAC=
        /// prefix.
        /// </summary>
        static async Task<string> GetMacAddressOfEndPoint(string cyrera_machine_ip)
        {
            var con = await CutterConnectionFactory.MakeTCPIPConnection(cyrera_machine_ip, 2000);
            if (con == null) { return ""; }
            try
            {
            var r = await con.SendCommandWithResponseAsync(NetworkConnection.NetworkUtilities.CyreRaCommandWithReply.MACAddress);

            // need a better check here
            if (string.IsNullOrEmpty(r))
            {
                return "";
            }
            if (r.StartsWith("MAC="))
            {
                  // Example: "MAC=aa:bb:cc:dd:ee:ff;" has length 22, so Substring(4, 17) keeps the
                  // 17 characters between the prefix and the closing ';'.
                  return r.Substring(4, r.Length - 5); // remove "MAC=" and ";"
            }
            return "";
            }
            finally
            {
                // Runs on every path once a connection exists, including the early returns above.
                con.Close();
            }
        }


        /// <summary>
        /// Scans the device's /24 subnet for the first host that answers on port 8080 and also
        /// replies with a MAC address. The result holds at most one (ip, mac) pair because the loop
        /// stops at the first match. An exception ends the scan and returns whatever pairs were
        /// collected.
        /// </summary>
        public async static Task<List<(string, string)>> FindCutters_PortScan()
        {
            var addresses = new List<(string, string)>();
            try
            {
                var currentLocalIP = ReachableDevices.FindCurrentDeviceIP();

                var cancellationBool = new CollectCancellationBool() { Cancelled = false };
                // CollectReachableIps2 yields lazily, so each reachable host gets its MAC query as
                // soon as it arrives, while other port probes may still be running.
                foreach(var x in CollectReachableIps2(currentLocalIP, cancellationBool))
                {
                    string ipToTest = x.ToString();

                    string mac = await GetMacAddressOfEndPoint(ipToTest);

                    if (mac != "")
                    {
                        // Setting the shared flag makes probes that have not yet begun connecting
                        // skip their attempt; break then ends the enumeration.
                        cancellationBool.Cancelled = true;
                        addresses.Add((ipToTest, mac));
                        break;
                    }
                }
            }
            catch (Exception e)
            {

            }
            return addresses;
        }

        /// <summary>
        /// Mutable flag shared by reference between the scan loop and every probe, so one
        /// assignment reaches all of them.
        /// </summary>
        public class CollectCancellationBool
        {
            public bool Cancelled = false;
        }

        /// <summary>
        /// Tests whether port 8080 on the address accepts a TCP connection within 5 seconds.
        /// Returns true only when the connect task finished and set success. A refused or failed
        /// connect, a timeout, or an early return on cancellation all give false.
        /// </summary>
        static async Task<bool> CollectReachableIps2Test((string, IPAddress) addr_tup, CollectCancellationBool cancellationBool)
        {

            var tcpClient = new TcpClient() { ReceiveBufferSize = 16384 };
            var success = false;
            // The continuation turns a faulted connect into a normal completion, so connectTask
            // finishes either way and the connect exception is not rethrown by the await below.
            var connectTask = Task.Run(async () =>
            {
                if (cancellationBool?.Cancelled == true) return;

                await tcpClient.ConnectAsync(addr_tup.Item1, 8080); // this appears to time out after 2 seconds by itself

                success = tcpClient.Connected;
                if (success == true)
                {
                    tcpClient.Close(); // close this socket, since this connection was only used to check host is reachable ??
                }
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // ignore exceptions (port not opened)
                    var ex = t.Exception.Flatten();

                    return null;
                }
                // don't recover here, we are just going to timeout
                return t;
            });

            var delay = Task.Delay(5000); // less than "MaximumSearchDuration", but more than 2xsocketConnectTimeout (to allow both to have a connection to complete)
            // Whichever task finishes first ends the wait; a connect still pending after 5 seconds
            // counts as unreachable.
            await Task.WhenAny(connectTask, delay);


            if (connectTask.IsCompleted && success)
            {
                // connected!
                return true;
            }

            return false;
        }

        static List<string> GetTestListOfSubnetIps(string currentIp)
        {
            var ips = new List<string>();

            try
            {
                var ipBytes = System.Net.IPAddress.Parse(currentIp).GetAddressBytes();

                for (var a = 1; a <= 254; a++)
                {
                    ips.Add($"{ipBytes[0]}.{ipBytes[1]}.{ipBytes[2]}.{a}");
                }

                ips.Remove(currentIp);
            }
            catch (ArgumentException ex)
            {
                // something with the Argument provided
            }
            catch (FormatException ex)
            {
                // something wrong with the address passed to ConvertIP
            }

            return ips;
        }

        // yield return
        static IEnumerable<string> CollectReachableIps2(string currentDeviceIp, CollectCancellationBool cancellationBool)
        {
            // Each probe below puts exactly one item into the queue: the address on success, or
            // null otherwise, including on cancellation and on exceptions. That keeps the count
            // matched, so the loop at the end can consume exactly ips.Count items without waiting
            // on a result that never comes.
            var ips = GetTestListOfSubnetIps(currentDeviceIp);

            // Parallel.ForEach receives an async lambda, which it runs as a plain action, so it
            // returns once each call reaches its first await; probe results arrive afterwards
            // through this queue.
            ProducerConsumer queue = new ProducerConsumer();


            // options of ProducerConsumer and Parallel.ForEach - use the latter for speed increase + 254 requests

            Parallel.ForEach(source: ips, // parallelize the process, should be a little faster
                             parallelOptions: new ParallelOptions { MaxDegreeOfParallelism = 4 }, // TCP/IP Connection Limit = 4
                             async (x) =>
                             {
                                 try
                                 {
                                     if (cancellationBool?.Cancelled == true)
                                     {
                                         // Null still counts as one result, so the consumer's
                                         // count stays matched.
                                         queue.Produce(null);
                                         return;
                                     };

                                     IPAddress destIp = IPAddress.Parse(x);
                                     var addr_tup = (x, destIp);
                                     if (await CollectReachableIps2Test(addr_tup, cancellationBool) == true)
                                     {
                                         queue.Produce(destIp.ToString());
                                     }
                                     else
                                     {
                                         queue.Produce(null);
                                     }
                                 }
                                 catch (Exception)
                                 {
                                     queue.Produce(null);
                                 }
                             });

            // we don't need the tcpClients - we are only using them to determine availability
            for (var a = 0; a < ips.Count(); ++a)
            {
                // Blocks until the next probe finishes; results come in completion order, not
                // address order.
                var result = (string)queue.Consume();
                if (result != null)
                {
                    yield return result; // return each beacon one by one
                }
            }
        }


        /// <summary>
        /// True when the current connection profiles include Wi-Fi, whether or not other profiles
        /// are active as well.
        /// </summary>
        static bool IsActiveWiFiConnection()
        {
            // we should never use network profiles for discovery of our cutters
            // Profiles returns profiles that are providing the specified level of Internet access.
            // There are 2 possible profiles: Local network(no Internet), and Internet.These“profiles” do a good job of approximating what type of
            // connection the user has, but the user has control over this so apps must attempt to connect handle MOST situations
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                return true;
            return false;
        }

        /// <summary>
        /// Works like CollectReachableIps2Test but with a 500 ms window and no cancellation; the
        /// returned result always carries the given host.
        /// </summary>
        private static async Task<ConnectionTest> TestCyreRaMachineConnectionAsync(string host)
        {
            var tcpClient = new TcpClient() { ReceiveBufferSize = 16384 };
            var success = false;
            var connectTask = Task.Run(async () =>
            {
                // Parsing happens inside the task, so an invalid host faults connectTask instead
                // of throwing to the caller, and the result reports unreachable.
                IPAddress addr = IPAddress.Parse(host);
                await tcpClient.ConnectAsync(addr, 8080); // this appears to time out after 2 seconds by itself

                success = tcpClient.Connected;
                if (success == true)
                {
                    tcpClient.Close(); // close this socket, since this connection was only used to check host is reachable ??
                }
            });


            var delay = Task.Delay(500);
            await Task.WhenAny(connectTask, delay);

            ConnectionTest result = new ConnectionTest();
            result.host = host;
            if (connectTask.IsCompleted && success)
            {
                result.reachable = true;
                return result;
            }

            result.reachable = false;
            return result;
        }

        public static async Task<bool> IsCyreRaMachineReachable(string host)
        {

            // Anything that is not four dot-separated byte values is reported unreachable without
            // a connection attempt.
            if (Utilities.ValidateIPv4(host))
            {
                try
                {
                    var response = await TestCyreRaMachineConnectionAsync(host);
                    if (response.host == host)
                    {
                        return response.reachable;
                    }
                }
                catch (AggregateException ex)
                {
                    Console.WriteLine("TestCyreRaMachineConnectionAsync threw an exception. Connection timed out? ex.ToString()");
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires network access and an active Wi-Fi profile before the host is probed at all.
        /// </summary>
        static async Task<bool> IsCyreRaMachineReachableWithWifiAsync(string host)
        {
            if (!HasInternetOrLocalConnection()) { return false; }
            if (!IsActiveWiFiConnection()) { return false; }

            if (await IsCyreRaMachineReachable(host) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only Internet and Local count as connected; ConstrainedInternet, Unknown, None and any
        /// other value return false.
        /// </summary>
        static bool HasInternetOrLocalConnection()
        {
            switch (Connectivity.NetworkAccess)
            {
                case NetworkAccess.Internet:
                    {
                        return true;
                    }
                case NetworkAccess.Local:
                    {
                        return true;
                    }
                case NetworkAccess.Unknown:
                case NetworkAccess.None:
                case NetworkAccess.ConstrainedInternet:
                default:
                    {
                        return false;
                    }
            }
        }


        /// <summary>
        /// Collects the IPv4 addresses of the device's Wi-Fi adapters. Returns an empty list when
        /// no interfaces exist or no network is available. An adapter with no IPv4 unicast address
        /// contributes nothing.
        /// </summary>
        private static List<WirelessNetworkInterface> ObtainWirelessNetworkInterfaces()
        {
            // Picks Wi-Fi adapters by description text on Android (wlan), iOS (en0 only) and Mac
            // Catalyst (any description containing en), and by interface type on Windows; every
            // other platform matches no adapter.
            bool isWirelessNetworkAdapter(System.Net.NetworkInformation.NetworkInterface adapter)
            {
                if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                {
                    return adapter.Description.Contains("wlan");
                }
                else if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
                {
                    return adapter.Description.Contains("en0");
                }
                else if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                    return adapter.Description.Contains("en");
                }

                if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                {
                    return adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211;
                }
                return false;
            }

            List<WirelessNetworkInterface> wirelessNetworkInterfaces = new List<WirelessNetworkInterface>();

            var IPGlobalProps = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties();

            var nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            string hn = IPGlobalProps.HostName;
            string dn = IPGlobalProps.DomainName;

            if (nics == null || nics.Length < 1)
            {
                Console.WriteLine("  No network interfaces found.");
                return wirelessNetworkInterfaces;
            }

            // Finding the first wi-fi IPv4 address for this machine:
            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() == false)
                return wirelessNetworkInterfaces;

            foreach (System.Net.NetworkInformation.NetworkInterface adapter in nics)
            {
                if (isWirelessNetworkAdapter(adapter))
                {
                    WirelessNetworkInterface wirelessNetworkInterface = new WirelessNetworkInterface();

                    // Mac Address:
                    wirelessNetworkInterface.macAddress = adapter.GetPhysicalAddress().ToString();

                    System.Net.NetworkInformation.IPInterfaceProperties properties = adapter.GetIPProperties();
                    if (properties != null)
                    {

                        if (DeviceInfo.Platform.Equals(DevicePlatform.Android))
                        {
                            // Only InterNetwork, that is IPv4, addresses are kept; IPv6 entries
                            // are skipped.
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in properties.UnicastAddresses)
                            {
                                System.Net.Sockets.AddressFamily af = ip.Address.AddressFamily;
                                if (af == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    wirelessNetworkInterface.ipv4 = ip.Address.ToString();

                                    wirelessNetworkInterfaces.Add(wirelessNetworkInterface);
                                }
                            }
                        }
                        else if (DeviceInfo.Platform.Equals(DevicePlatform.iOS)  || DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                        {
                            // On iOS and Mac Catalyst the address is read from the unicast list.
                            foreach (System.Net.NetworkInformation.IPAddressInformation ip in properties.UnicastAddresses)
                            {
                                System.Net.Sockets.AddressFamily af = ip.Address.AddressFamily;
                                if (af == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    wirelessNetworkInterface.ipv4 = ip.Address.ToString();

                                    wirelessNetworkInterfaces.Add(wirelessNetworkInterface);
                                }
                            }
                        }
                        else if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
                        {
                            foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in properties.UnicastAddresses)
                            {
                                System.Net.Sockets.AddressFamily af = ip.Address.AddressFamily;
                                if (af == System.Net.Sockets.AddressFamily.InterNetwork)
                                {
                                    wirelessNetworkInterface.ipv4 = ip.Address.ToString();

                                    wirelessNetworkInterfaces.Add(wirelessNetworkInterface);
                                }
                            }
                        }
                    }
                }
            }

            return wirelessNetworkInterfaces;
        }


        /// <summary>
        /// Probes one computed cutter address and confirms it with the lighter version-only check.
        /// Returns that address, or an empty string when the network check, the port test or the
        /// confirmation fails.
        /// </summary>
        public static async Task<string> FindSkyCutterAtDefaultAddress()
        {
            string cutterIP = FindCutterAccessPointAddress(); // check we are able to attempt this on a connection

            if (await IsCyreRaMachineReachableWithWifiAsync(cutterIP) == true)
            {
                var mc = await CheckHostIsCyreRaMachine(cutterIP, false);
                if (mc != null)
                    return cutterIP;
            }

            return "";
        }

        /// <summary>
        /// Starts from CutterDefaultAccessPointIP and keeps it when no Wi-Fi adapter is found or
        /// the device already has a 192.168.16.x address.
        /// </summary>
        static string FindCutterAccessPointAddress()
        {
            // Set our default as a sensible default
            String cutterIP = CutterConstants.CutterDefaultAccessPointIP;

            // find valid wifi ipv4 address of current machine

            var wirelessNetworks = ObtainWirelessNetworkInterfaces();
            if (wirelessNetworks.Count > 0)
            {
                var thisMachine = wirelessNetworks[0];

                // This ip address is the ipv4 of the Raspbery Pi Access point inside the cutter
                // If we are trying to connect on that access point, then assume we should look for possible cutters on this connection
                if (!thisMachine.ipv4.StartsWith("192.168.16."))
                {
                    // Find the cutterIP from our own current IP by using the pattern of 3 fixed ip bytes and replacing the 4th with 254
                    cutterIP = thisMachine.ipv4.Remove(thisMachine.ipv4.LastIndexOf('.')) + ".254";
                }
            }

            return cutterIP;
        }

        static string GetCutterNewAddress(string lastIpSection)
        {
            String cutterIP = "";

            // find valid wifi ipv4 address of current machine

            var wirelessNetworks = ObtainWirelessNetworkInterfaces();
            if (wirelessNetworks.Count > 0)
            {
                var thisMachine = wirelessNetworks.FirstOrDefault();
                if (thisMachine != null)
                {
                    cutterIP = thisMachine.ipv4.Remove(thisMachine.ipv4.LastIndexOf('.')) + "." + lastIpSection;
                }
            }

            return cutterIP;
        }

        // In this case, it checks the curretn subnet address with the specific missing address given.
        // It is assumed the user knows the particular address of the device they are giving up.
        public static async Task<string> FindSkyCutterAtDesiredAddress(string lastIpSection)
        {
            // Any exception is written to the console, and the method then returns the empty
            // string.
            try
            {
                String cutterIP = GetCutterNewAddress(lastIpSection);

                if (await IsCyreRaMachineReachableWithWifiAsync(cutterIP) == true)
                {
                    var mc = await CheckHostIsCyreRaMachine(cutterIP, false);
                    if (mc != null)
                        return cutterIP;
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }

            return "";
        }


        /// <summary>
        /// Confirms a host is a cutter by talking to it. With fullMachineInfoTest false, it only
        /// requires RSVER and RHVER to succeed and returns (null, unknown) as a non-null marker.
        /// Otherwise it requires an RPGHEAD reply carrying a head type, reads the MAC when GETMAC
        /// succeeds, and maps the head type to a machine size. Returns null when no connection is
        /// made or a required command fails.
        /// </summary>
        public static async Task<(string? MacAddress, CraftingMachineSize MachineSize)?> CheckHostIsCyreRaMachine(string host, bool fullMachineInfoTest = true)
        {
            string? macAddress = null;
            CraftingMachineSize cms = CraftingMachineSize.unknown;

            var con = await CutterConnectionFactory.MakeTCPIPConnection(host, 2000);
            if (con == null)
                return null;

            try
            {
                con.InstallDefaultLoggerIfDebug();

                if (fullMachineInfoTest == false)
                {
                    CyreRaCommand rsverCmd = new CyreRaCommand_RSVER();
                    var r1 = await con.SendRecvCmd(rsverCmd, 2000, 2000);
                    if (r1.Item1 == false)
                        return null;

                    CyreRaCommand rhverCmd = new CyreRaCommand_RHVER();
                    var r2 = await con.SendRecvCmd(rhverCmd, 2000, 2000);
                    if (r2.Item1 == false)
                        return null;

                    return (null, CraftingMachineSize.unknown);
                }
                else
                {
                    var r = await con.SendRecvCmd(new CyreRaCommand_RPGHEAD());
                    // These three checks guard the dereference of Item2.Value on the next line.
                    if (r.Item1 == false || r.Item2 == null || r.Item2.Value.specialResponse == null)
                        return null;
                    var pgheadMachine = r.Item2.Value.specialResponse;

                    var r3 = await con.SendRecvCmd(new CyreRaCommand_GETMAC());
                    if (r3.Item1)
                    {
                        // The MAC is taken as the first string argument of the reply; when GETMAC
                        // fails, macAddress stays null but the size is still returned.
                        macAddress = r3.Item2.Value.StringArgs.ElementAt(0);
                    }

                    try
                    {
                        // Head types other than these three leave the size as unknown.
                        if (pgheadMachine == CyreRaCommandResponseType.pghead_12inch_PGDIYA)
                        {
                            cms = CraftingMachineSize._12inch;
                        }
                        if (pgheadMachine == CyreRaCommandResponseType.pghead_24inch_PGSFSLQB)
                        {
                            cms = CraftingMachineSize._24inch;
                        }
                        if (pgheadMachine == CyreRaCommandResponseType.pghead_c16inch_PGSKYCL)
                        {
                            cms = CraftingMachineSize._c16inch;
                        }

                        return (macAddress, cms);
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
            }
            finally
            {
                con?.Close();
            }
        }
    }
}
