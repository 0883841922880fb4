/*
 * Models the machine data the hub returns. MachineDescription wraps a client entry for UI binding:
 * it raises change notifications for name and selection and derives a device icon from productId.
 * MachineStatus is a snapshot of a machine's live state, with two comparisons that let a caller
 * tell a new colour block or mode apart from mere stitch progress. The remaining classes are push
 * registration payloads and per-thread colour entries.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Cyvarix.Crafting.Models;
using quasaBex.App.Shared.Models;
using System.Collections.Generic;
using System.Linq;

namespace Cyvarix.Crafting.Services
{
    public class MachineDescription : ObservableObject
    {
        #region private members
        /// <summary>
        /// A public backing field; writing it directly bypasses SetProperty, so no PropertyChanged
        /// event is raised.
        /// </summary>
        public string _name;

        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification.
        /// </summary>
        public MachineStatus Status;

        private bool isSelected;
        #endregion
        #region from client map service
        public List<AcceptedMachineMessage> AcceptedMessages { get; set; }
        public string clientId { get; set; }
        public string clientType { get; set; }
        public string clientUser { get; set; }
        public string fullKey { get; set; }
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
        /// <summary>
        /// A product id containing "android" or "ios" (case-insensitive) gives the phone icon if it
        /// also contains "phone", and the tablet icon otherwise; null or any other id also gives
        /// the tablet icon. For example, "ios-phone" gives Phone_44 and "android-tab" gives
        /// Tablet_44. No notification is raised when productId changes.
        /// </summary>
        public string DeviceIcon
        {
            get
            {   
                if (productId?.ToLower().Contains("android")==true || productId?.ToLower().Contains("ios") == true)
                    return productId.ToLower().Contains("phone") ? FontIcons.Phone_44 : FontIcons.Tablet_44;
                else
                    return FontIcons.Tablet_44;
            }
        }
        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged only when it differs from _name.
        /// </summary>
        public string name { get => _name; set => SetProperty(ref _name, value); }
        public string online { get; set; }
        public string productId { get; set; }
        public string timeLimit { get; set; }
        public string timestamp { get; set; }
        public string updated { get; set; }
        public string updatedWithinTimeLimit { get; set; }
        public string userId { get; set; }
        #endregion
    }

    public class MachineStatus
    {
        #region from machine status
        public string ColorBlockId { get; set; }
        public bool ColorBlockListMonochrome { get; set; }
        public List<ColorBlock> ColorBlocks { get; set; }
        public long? ColorBlockStitchNumber { get; set; }
        public string ColorBlockType { get; set; }
        public string CurrentState { get; set; }
        public object DesignImagePng { get; set; }
        public string DesignName { get; set; }
        public long? DesignNumStitches { get; set; }
        public long? DesignStitchNumber { get; set; }
        public long? EstimatedTimeToNextStopInSeconds { get; set; }
        /// <summary>
        /// True when Mode starts with "embroidery-stitchout"; throws NullReferenceException when
        /// Mode is null.
        /// </summary>
        public bool IsRunning => Mode.StartsWith("embroidery-stitchout");
        public string MachineId { get; set; }
        public object MachineName { get; set; }
        public string Mode { get; set; }
        public long? Time { get; set; }
        #endregion

        #region implement in c#
        /// <summary>
        /// Each pair of the four strings matches when both are null or both hold the same text.
        /// Stitch counters are ignored, so two snapshots taken in the same block and mode but at
        /// different stitch counts compare true.
        /// </summary>
        public bool SameColorBlockAndMode(MachineStatus other) => other != null
            && (ColorBlockId == other.ColorBlockId || (ColorBlockId != null && ColorBlockId.Equals(other.ColorBlockId)))
            && (ColorBlockType == other.ColorBlockType || (ColorBlockType != null && ColorBlockType.Equals(other.ColorBlockType)))
            && (CurrentState == other.CurrentState || (CurrentState != null && CurrentState.Equals(other.CurrentState)))
            && (Mode == other.Mode || (Mode != null && Mode.Equals(other.Mode)));

        /// <summary>
        /// Adds equality of both stitch counters, where two nulls count as equal. Time, DesignName
        /// and the ColorBlocks list are not compared.
        /// </summary>
        public bool Equals(MachineStatus other) => other != null
                    && SameColorBlockAndMode(other)
                    && ColorBlockStitchNumber == other.ColorBlockStitchNumber
                    && DesignStitchNumber == other.DesignStitchNumber;
        #endregion
    }

    // Create here: https://json2csharp.com/json-to-csharp
    public class RegisterPushId
    {
        public string deviceid { get; set; }
        public string platform { get; set; }
        public string pushid { get; set; }

        /// <summary>
        /// Present only in the register payload; UnRegisterPushId has no language field.
        /// </summary>
        public string language { get; set; }
    }

    // Create here: https://json2csharp.com/json-to-csharp
    public class UnRegisterPushId
    {
        public string deviceid { get; set; }
        public string platform { get; set; }
        public string pushid { get; set; }
    }

    public class ThreadColor
    {
        public long Id { get; set; }
        /// <summary>
        /// A member cannot share its enclosing type's name, so this name differs from ThreadColor
        /// only in case.
        /// </summary>
        public string threadColor { get; set; }
        public long ThreadFraction { get; set; }
    }
}
