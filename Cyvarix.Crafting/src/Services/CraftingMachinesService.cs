/*
 * Keeps the known cutting machines in memory and saves them as JSON under the "CraftingMachines"
 * preference. Add, replace, delete and set-default each change that list and raise
 * OnMachinesListChanged. Replace and set-default also send a MessagingCenter message whose name
 * depends on the navigation stack. CollectMachineInfo queries a machine over USB or TCP, then asks
 * the update server for language names, keeping them in a shared field.
 */
using quasaBex.App.Shared.Utility;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Cutter.Detail;
using static Cyvarix.Crafting.Models.DownloadFirmware;
using Cyvarix.Crafting.Views;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CommunityToolkit.Maui.Alerts;

namespace Cyvarix.Crafting.Services
{
    public class CraftingMachinesService : ICraftingMachinesService
    {
        readonly IPreferences _preferences;
        readonly IMomentoUsbFactory _usbFactory;

        List<CraftingMachinesItem> _machines = new List<CraftingMachinesItem>();

        /// <summary>
        /// Reads the saved list. If the JSON fails to parse, or is the literal null so that Select
        /// throws, the catch leaves _machines as the empty list from its initializer.
        /// </summary>
        public CraftingMachinesService(IPreferences preferences,
            IMomentoUsbFactory usbFactory)
        {
            _preferences = preferences;
            _usbFactory = usbFactory;

            var json = preferences.Get("CraftingMachines", "[]");
            try
            {
                var itemsFromSettings = JsonConvert.DeserializeObject<List<CraftingMachinesItem>>(json);

                _machines = itemsFromSettings.Select(x => x).ToList();

                _machinesListChangedEvent?.Invoke(this, EventArgs.Empty);
            }
            catch
            {
                // sometimes this just doesn't deserialize.
                // ignore the error and just go on.
            }
        }

        /// <summary>
        /// Callers get an array copy, so later swaps or edits of _machines don't change what they
        /// hold.
        /// </summary>
        IEnumerable<CraftingMachinesItem> ICraftingMachinesService.Machines => _machines.ToArray();

        event EventHandler _machinesListChangedEvent;
        /// <summary>
        /// Exposes the private event through the interface with explicit add and remove, so the
        /// methods here can raise it through the backing field.
        /// </summary>
        event EventHandler ICraftingMachinesService.OnMachinesListChanged
        {
            add { _machinesListChangedEvent += value; }
            remove { _machinesListChangedEvent -= value; }
        }

        /// <summary>
        /// Clears IsDefault on every entry and clones the input. If a stored entry has the same
        /// MacAddress and ConnectionType, the clone's null fields are filled from it and the clone
        /// is marked default. Example: stored {MAC A, usb, name "Cutter"} and incoming {MAC A, usb,
        /// name null} give a result named "Cutter" with IsDefault true. Without a match the clone
        /// keeps its own IsDefault.
        /// </summary>
        CraftingMachinesItem ICraftingMachinesService.AddOrMergeMachine(CraftingMachinesItem machineIn)
        {
            _machines?.ForEach(x => x.IsDefault = false);

            // incoming machine should only contain fields that machine can discover itself.
            //
            var machine = machineIn.Clone();

            // right now, machinesets are identified by MacAddress and CraftingConnectionType.
            // in subsequent releases, machinesets might be identified just by MacAddress.

            try
            {
                // check if the machine we're adding matches an existing item's macaddress (in case we have finally found out the hostname)
                // if so, merge the two.
                //
                var existing = _machines
                    .Where(x => x.MacAddress == machine.MacAddress)
                    .Where(x => x.ConnectionType == machine.ConnectionType)
                    .Take(1)
                    .ToArray();

                if (existing.Length == 1)
                {
                    var match = existing.ElementAt(0);

                    machine.MachineName = machine.MachineName ?? match.MachineName;
                    // The match was found by equal MacAddress, so this fallback can only copy the
                    // same value, or null over null.
                    machine.MacAddress = machine.MacAddress ?? match.MacAddress;
                    machine.LastKnownIPAddress = machine.LastKnownIPAddress ?? match.LastKnownIPAddress;
                    machine.AccessPointName = machine.AccessPointName ?? match.AccessPointName;
                    machine.MachineSize = machine.MachineSize ?? match.MachineSize;
                    machine.IsDefault = true;
                }
            }
            catch
            {
                // empty catch because iterating over _machines collection might be done in different thread
                // ignore the error and just go on.
            }

            // clone the collection w/o duplicates.
            var temp = _machines
                .Where(x => x.MacAddress != machine.MacAddress)
                .ToList();
            // Every entry with the clone's MacAddress is dropped whatever its ConnectionType, so a
            // machine found over wifi replaces its usb entry. The clone goes at the end of the
            // list.
            temp.Add(machine);
            // A new list is assigned rather than the old one edited, so anyone still iterating the
            // old list sees it unchanged.
            _machines = temp;

            // The list is not saved to preferences here. It is written on the next replace, delete
            // or set-default.
            _machinesListChangedEvent?.Invoke(this, EventArgs.Empty);

            return machine;
        }

        /// <summary>
        /// Matches by MacAddress when the argument has one, and otherwise by MachineName. Returns
        /// the first index found, or -1. A stored entry with a null MachineName throws in the name
        /// search, and the callers' catch blocks then end that operation.
        /// </summary>
        private int FindIndexOfMatchingMachine(CraftingMachinesItem machine)
        {
            int match_index;
            if (machine.MacAddress != null)
            {
                match_index = _machines.FindIndex(x => x.MacAddress != null && x.MacAddress.Equals(machine.MacAddress));
            } else
            {
                match_index = _machines.FindIndex(x => x.MachineName.Equals(machine.MachineName));
            }
            return match_index;
        }
        void ICraftingMachinesService.ReplaceMachine(CraftingMachinesItem machine)
        {
            try
            {
                var match_index = FindIndexOfMatchingMachine(machine);
                // With no match the list stays the same, but it is still saved and the event and
                // message still go out.
                if (match_index != -1)
                {
                    _machines[match_index] = machine;
                }
                TryToUpdatePersistentSettings();

                _machinesListChangedEvent?.Invoke(this, EventArgs.Empty);

                // If a CraftingProjectForQuilt page is anywhere on the navigation stack, listeners
                // get "DeviceListUpdatedForQuilt" instead of "DeviceListUpdated".
                var pages = Shell.Current.Navigation.NavigationStack.ToList();

                bool p = pages.Any(page => page?.GetType() == typeof(CraftingProjectForQuilt));
                if (p == false)
                {
                    MessagingCenter.Send<object, bool>(this, "DeviceListUpdated", true);
                }
                else
                {
                    MessagingCenter.Send<object, bool>(this, "DeviceListUpdatedForQuilt", true);
                }
            } catch(Exception ex)
            {
                // ignore the error and just go on.
            }
        }

        void ICraftingMachinesService.DeleteMachine(CraftingMachinesItem machine)
        {
            try
            {
                var match_index = FindIndexOfMatchingMachine(machine);
                if (match_index != -1)
                {
                    _machines.RemoveAt(match_index);
                }
                TryToUpdatePersistentSettings();

                _machinesListChangedEvent?.Invoke(this, EventArgs.Empty);
            } catch
            {
                // ignore the error and just go on.
            }
        }

        void ICraftingMachinesService.SetDefaultMachine(CraftingMachinesItem machine)
        {
            try
            {
                // An empty list returns before saving, raising the event or sending a message.
                if (_machines == null || _machines.Count == 0)
                {
                    return;
                }

                var match_index = FindIndexOfMatchingMachine(machine);
                if (match_index != -1)
                {
                    // Sets IsDefault true on the matched index only and false on every other
                    // entry, so exactly one entry is default after a match. With no match the
                    // flags stay as they were.
                    foreach (var (item, itemIndex) in _machines.Select((item, itemIndex) => (item, itemIndex)))
                    {
                        item.IsDefault = itemIndex == match_index;
                    }
                }
                TryToUpdatePersistentSettings();

                _machinesListChangedEvent?.Invoke(this, EventArgs.Empty);

                var pages = Shell.Current.Navigation.NavigationStack.ToList();

                bool p = pages.Any(page => page?.GetType() == typeof(CraftingProjectForQuilt));
                if (p == false)
                {
                    MessagingCenter.Send<object, bool>(this, "DeviceListUpdated", true);
                }
                else
                {
                    MessagingCenter.Send<object, bool>(this, "DeviceListUpdatedForQuilt", true);
                }
            } catch (Exception e)
            {
                // ignore the error and just go on.
            }
        }

        /// <summary>
        /// Serializes the whole list under the same key the constructor reads, so the saved state
        /// is the list as of this call. Serialization and storage errors are swallowed.
        /// </summary>
        private void TryToUpdatePersistentSettings()
        {
            try
            {
                var machinesJson = JsonConvert.SerializeObject(_machines);
                _preferences.Set("CraftingMachines", machinesJson);
            } catch
            {
                // ignore the error and just go on.
            }
        }

        private Dictionary<string, LanguageParams> Languages;
        /// <summary>
        /// Fetches the update-check JSON for the given versions and stores its languages map in the
        /// shared Languages field.
        /// </summary>
        private async Task GetFirmwareLanguages(string softwareVersion, string hardwareVersion, string wifiVersion)
        {
            using (var client = new HttpClient())
            {
                var url = FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion);
                HttpResponseMessage responseMessage = null;

                try
                {
                    responseMessage = await client.GetAsync(url);

                    responseMessage.LogIt();

                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string responseJsonStr;
                        using (var mem = new System.IO.MemoryStream())
                        {
                            await responseMessage.Content.CopyToAsync(mem);
                            responseJsonStr = Encoding.ASCII.GetString(mem.ToArray());
                        }

                        var downloadCheck = JsonConvert.DeserializeObject<DownloadCheckJsonObject>(responseJsonStr);

                        // A missing or empty languages map keeps the previous value, as does any
                        // failed request or parse. Languages can therefore still hold the result
                        // of an earlier call.
                        if (downloadCheck.languages != null && downloadCheck.languages.Count > 0)
                        {
                            Languages = downloadCheck.languages;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // ignore the error and just go on.
                }
            }
        }
        /// <summary>
        /// Builds the update-check address. The base path depends on DownloadQAService.DownloadQA
        /// and passes through ServerAddress.Apply, then a parameter is appended for each non-null
        /// version. CollectMachineInfo passes empty strings rather than null, so all three appear:
        /// "1.2", "", "3" give "?SVER=1.2&amp;HVER=&amp;WVER=3".
        /// </summary>
        private string FormUrlForDownloadCheck(string softwareVersion = null, string hardwareVersion = null, string wifiVersion = null)
        {
            string url = quasaBex.App.Shared.Utility.ServerAddress.Apply(DownloadQAService.DownloadQA ? "https://updates.example/qa/updatecheck/momento2/" : "https://updates.example/updatecheck/momento2/");
            if (softwareVersion != null)
            {
                url += $"?SVER={softwareVersion}";
            }
            if (hardwareVersion != null)
            {
                url += $"&HVER={hardwareVersion}";
            }
            if (wifiVersion != null)
            {
                url += $"&WVER={wifiVersion}";
            }
            // The "language_dev_default_display" preference adds mode=dev to the query.
            if (_preferences.Get("language_dev_default_display", false))
            {
                url += $"&mode=dev";
            }

            return url;
        }

        /// <summary>
        /// Returns errorCannotConnect with a null dictionary only when item is null. Otherwise the
        /// dictionary is built even when the connection fails.
        /// </summary>
        async Task<(CraftingMachinesInfoStatus status, Dictionary<CraftingMachinesInfoType, string> messages)>
            ICraftingMachinesService.CollectMachineInfo(CraftingMachinesItem item)
        {
            Dictionary<CraftingMachinesInfoType, string> machineInfo = null;
            CraftingMachinesInfoStatus status = CraftingMachinesInfoStatus.errorCannotConnect;

            if (item == null) { return (status, machineInfo); }

            status = CraftingMachinesInfoStatus.ok;

            string ip_address = item.LastKnownIPAddress;
            string is_wifi = "";
            string is_usb = "";

            string firmwareUpgradeID = "";
            string machinePID = "";
            string softwareVersion = "";
            string hardwareVersion = "";
            string wifiFirmwareVersion = "";
            string machineLanguages = "";

            ICutterConnection con;
            // USB uses the injected factory. Every other connection type opens TCP to the last
            // known IP address.
            if (item.ConnectionType == CraftingMachineConnectionType.usb)
            {
                con = await _usbFactory.CreateConnection();
                is_usb = "1";
            }
            else
            {
                con = await CutterConnectionFactory.MakeTCPIPConnection(ip_address);
                is_wifi = "1";
            }

            if (con == null)
            {
                status = CraftingMachinesInfoStatus.errorCannotConnect;
            }
            else
            {
                try
                {
                    CutterConnectionExtensions.InstallDefaultLoggerIfDebug(con);

                    int counter = -1;
                    // Commands run in this order, and each setter stores the first string argument
                    // of its reply into the matching local. RSVER runs first, so it also serves as
                    // the connectivity check.
                    foreach (var (cmd, valueSetter) in new List<(CyreRaCommand cmd, Action<string> valueSetter)>
                    {
                        (new CyreRaCommand_RSVER(), x => softwareVersion = x),
                        (new CyreRaCommand_firmware_language_BD50(), x => machineLanguages = x),
                        (new CyreRaCommand_RHVER(), x => hardwareVersion = x),
                        (new CyreRaCommand_RPGHEAD(), x => firmwareUpgradeID = x),
                        (new CyreRaCommand_SETWIFI3_GetWifiFirmwareVersion(), x => wifiFirmwareVersion = x),
                        (new CyreRaCommand_RPID(), x => machinePID = x),
                    })
                    {
                        ++counter;

                        // A failed send or a null response is retried once before the command
                        // counts as failed.
                        var res = await con.SendRecvCmd(cmd);
                        if (!res.sent || res.response == null)
                        {
                            res = await con.SendRecvCmd(cmd);
                        }

                        if (!res.sent || res.response == null)
                        {
                            // don't display an error message; client will get a nice message when the req to the update server fails.

                            if (counter == 0)
                            {
                                // Only a failure of the first command marks the machine
                                // unreachable and stops the loop. Later failures leave that value
                                // empty and move on.
                                status = CraftingMachinesInfoStatus.errorCannotConnect;
                                break;
                            }
                            continue;
                        }

                        if (res.response.Value.StringArgs.Count() > 0)
                        {
                            valueSetter(res.response.Value.StringArgs.First());
                        }
                    }
                }
                finally
                {
                    // Closes the connection whether the loop finished, broke or threw.
                    if (con != null)
                    {
                        con.Close();
                        con = null;
                    }
                }
            }

            // Runs even when nothing was read, in which case the query carries empty versions.
            await GetFirmwareLanguages(softwareVersion, hardwareVersion, wifiFirmwareVersion);

            int[] LanguagesID = { 1, 2, 3 };
            // Language names are filled in only when the machine reported a list and the server
            // gave a non-empty map. Otherwise machineLanguages becomes empty and is dropped from
            // the result.
            if (machineLanguages != null
                && machineLanguages != ""
                && Languages != null
                && Languages.Count > 0)
            {
                // The reply is a comma-separated list of numbers, and a non-numeric part makes
                // int.Parse throw out of this method. Example: "1,3" parses to [1,3] and, having
                // two ids, becomes [3,1]. That gives the english_name of the order-3 language,
                // then order 1, joined by ", ". Lists of any other length keep their reported
                // order.
                LanguagesID = Array.ConvertAll(machineLanguages.Split(','), int.Parse);
                if (LanguagesID.Length == 2)
                {
                    LanguagesID = LanguagesID.OrderByDescending(id => id).ToArray();
                }
                machineLanguages = string.Join(", ", LanguagesID
                    .Select(id => Languages.Values.FirstOrDefault(lang => lang.order == id))
                    .Where(lang => !string.IsNullOrEmpty(lang.english_name))
                    .Select(lang => lang.english_name)
                    .ToArray());
            }
            else
            {
                machineLanguages = "";
            }

            // Pairs with a null or empty value are dropped. Only one of is_wifi and is_usb
            // appears, and values that were never read have no key.
            machineInfo =
                new[]
                    {
                    (CraftingMachinesInfoType.best_ip_address, ip_address),
                    (CraftingMachinesInfoType.macAddress, item.MacAddress),
                    (CraftingMachinesInfoType.is_wifi, is_wifi),
                    (CraftingMachinesInfoType.is_usb, is_usb),
                    (CraftingMachinesInfoType.machineName, item.DisplayName),
                    (CraftingMachinesInfoType.firmwareUpgradeID,firmwareUpgradeID),
                    (CraftingMachinesInfoType.machinePID,machinePID),
                    (CraftingMachinesInfoType.softwareVersion,softwareVersion),
                    (CraftingMachinesInfoType.hardwareVersion,hardwareVersion),
                    (CraftingMachinesInfoType.wifiFirmwareVersion,wifiFirmwareVersion),
                    (CraftingMachinesInfoType.machineLanguages,machineLanguages),
                }.Where(kv => !string.IsNullOrEmpty(kv.Item2))
                    .ToDictionary(kv => kv.Item1, kv => kv.Item2);

            return (status, machineInfo);
        }
    }
}
