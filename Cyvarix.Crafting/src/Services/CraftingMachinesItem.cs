/*
 * Holds one saved crafting machine's network identity, size, connection type and user naming as an
 * observable item that is persisted as JSON. Only members marked JsonProperty are serialized, so
 * IsSelected is never stored. DisplayName is derived from MachineName and AccessPointName, so
 * their setters also raise its change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services
{
    [JsonObject(MemberSerialization.OptIn)]
    public class CraftingMachinesItem : ObservableObject
    {
        private string? _accessPointName;
        [JsonProperty]
        public string? AccessPointName { get => _accessPointName;
            set { SetProperty(ref _accessPointName, value); OnPropertyChanged(nameof(DisplayName)); } }
        [JsonProperty]
        public string? mDNSName { get; set; }
        [JsonProperty]
        public string? LastKnownIPAddress { get; set; }
        [JsonProperty]
        public string? MacAddress { get; set; }
        [JsonProperty]
        public CraftingMachineSize? MachineSize { get; set; }
        [JsonProperty]
        public CraftingMachineConnectionType ConnectionType { get; set; }
        private string? _machineName;
        [JsonProperty]
        public string? MachineName { get => _machineName;
            set { SetProperty(ref _machineName, value); OnPropertyChanged(nameof(DisplayName)); } }
        [JsonProperty]
        public bool IsDefault { get; set; }
        private bool _isSelected;
        public bool IsSelected { get => _isSelected;
            set => SetProperty(ref _isSelected, value); }

        /// <summary>
        /// Uses MachineName when it is non-empty, falls back to AccessPointName, and shows "???"
        /// when both are null.
        /// </summary>
        public string DisplayName
        { get {
                if (!string.IsNullOrEmpty(MachineName))
                {
                    return MachineName!;
                }
                return AccessPointName ?? "???";
            } }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Copies every field into a new item. String Clone returns the same instance, so the
        /// strings are shared rather than duplicated, and MachineSize is assigned directly rather
        /// than deep-copied.
        /// </summary>
        public CraftingMachinesItem Clone()
        {
            var cloneMi = new CraftingMachinesItem();
            cloneMi.AccessPointName = ((string?)AccessPointName?.Clone()) ?? null!;
            cloneMi.mDNSName = ((string?)mDNSName?.Clone()) ?? null!;
            cloneMi.LastKnownIPAddress = ((string?)LastKnownIPAddress?.Clone()) ?? null!;
            cloneMi.MacAddress = ((string?)MacAddress?.Clone()) ?? null!;
            cloneMi.MachineName = ((string?)MachineName?.Clone()) ?? null!;
            cloneMi.ConnectionType = ConnectionType;
            cloneMi.MachineSize = MachineSize;
            cloneMi.IsDefault = IsDefault;
            cloneMi.IsSelected = IsSelected;
            return cloneMi;
        }

        /// <summary>
        /// Builds AccessPointName from a fixed prefix plus the last five characters of the MAC
        /// address with colons removed, so AA:BB:CC:DD:EE:FF gives the prefix followed by EEFF. A
        /// null address does nothing. An address shorter than five characters makes Substring throw
        /// inside the try, which leaves the name unchanged.
        /// </summary>
        public void SetAccessPointNameFromMacAddress()
        {
            if (MacAddress != null)
            {
                try
                {
                    var macAddress = MacAddress;
                    AccessPointName = "momento_" +
                        macAddress.Substring(macAddress.Length - 5).Replace(":", "");
                }
                catch
                {
                }
            }
        }
    }
}
