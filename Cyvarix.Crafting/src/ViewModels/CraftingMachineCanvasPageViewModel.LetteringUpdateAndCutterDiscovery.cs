/*
 * Applies edits from the lettering panel to the selected lettering, finds cutting machines on the
 * local network, accepts designs that arrive as messages, and keeps the multiple-selection and
 * group edit panel in step with the current selection. Gap, line height and alignment changes are
 * written into SelectedLetteringProperties and then pass through a 500 ms debounce before one
 * document update runs. Each document change follows the same order: make the pre-undo function,
 * clone the elements, mutate, then either roll back or add the undo step and refresh the
 * filmstrip. Machine discovery resolves an mDNS service and probes each host with
 * ReachableDevices.CheckHostIsCyreRaMachine, building CraftingMachinesItem records from the MAC
 * address and machine size it returns. PopulateEditPanelTabs reads _isInUpdateLettering, which the
 * debounced update raises while it runs.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cyvarix.Crafting.Cutter;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.Modals;
using CraftingDocumentNS;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Dispatching;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Views;
using Newtonsoft.Json;
using SkiaSharp;

#pragma warning disable CA1416 // Validate platform compatibility

namespace Cyvarix.Crafting.ViewModels
{
    public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
    {
        public void UpdateLetteringGap()
        {
            // A value equal to the current one is ignored only when the selection is uniform; with
            // mixed gaps, even an equal value goes through, so that one gap is applied to every
            // selected element.
            if (!HasMixedLetteringGap && LetteringGap == SelectedLetteringProperties!.Gap)
            {
                return;
            }
            // The mixed flag is cleared first because after this edit all selected letterings
            // share the entered gap.
            HasMixedLetteringGap = false;
            SelectedLetteringProperties!.Gap = LetteringGap;
            UpdateLetteringDebounced();
        }

        public void UpdateLetteringLineHeight()
        {
            // This uses the same rule as the gap: a uniform, unchanged line height returns early,
            // and a mixed one is always applied.
            if (!HasMixedLetteringLineHeight && LetteringLineHeight == SelectedLetteringProperties!.LineHeight)
            {
                return;
            }
            HasMixedLetteringLineHeight = false;
            SelectedLetteringProperties!.LineHeight = LetteringLineHeight;
            UpdateLetteringDebounced();
        }

        public void OnLetteringAlignment(CraftingDocumentNS.LetteringAlignment alignment)
        {
            if (!HasMixedLetteringAlignment && alignment == SelectedLetteringProperties!.Alignment)
            {
                return;
            }

            // BumpLetterAlignment runs at once, while the change to the document waits for the
            // debounce below.
            HasMixedLetteringAlignment = false;
            SelectedLetteringProperties!.Alignment = alignment;

            BumpLetterAlignment();
            UpdateLetteringDebounced();
        }

        [Obsolete]
        private void UpdateLetteringDebounced()
        {
            // No update is scheduled while undo/redo recording is paused, that is, while the
            // counter is above zero.
            if (_pauseAddUndoRedo > 0)
            {
                return;
            }
            // Each call stamps a new generation number and the timer closure captures it. After
            // 500 ms only the closure whose number still matches the field runs. For example,
            // three calls within 200 ms give the numbers 1, 2 and 3, and only the third timer
            // updates the document.
            _changeLettersCounter += 1;
            var changeLettersCounter = _changeLettersCounter;
            
            Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(500), new Func<bool>(() =>
            {
                if (changeLettersCounter == _changeLettersCounter)
                {
                    try
                    {
                        // This counter is held above zero for the whole update, so
                        // PopulateEditPanelTabs does not reload the lettering settings while this
                        // update runs. The finally block lowers it again even if the update
                        // throws.
                        _isInUpdateLettering += 1;
                        UpdateCraftingDocumentLetters();
                    }
                    finally
                    {
                        _isInUpdateLettering -= 1;
                    }
                }
                // Returning false stops Device.StartTimer from repeating, so each scheduled check
                // fires once.
                return false;
            }));
        }

        void UpdateCraftingDocumentLetters()
        {
            // Each property stays null when the selection holds mixed values for it.
            // UpdateLettering then receives null for that property instead of the single value
            // shown in the panel.
            string? fontFamilyKey = null;
            string? fontStyle = null;
            decimal? size = null;
            int? gap = null;
            double? lineHeight = null;
            CraftingDocumentNS.LetteringAlignment? alignment = null;

            if (!HasMixedFonts)
                fontFamilyKey = SelectedLetteringProperties?.FontFamilyKey;
            if (!HasMixedFontStyle)
                fontStyle = SelectedLetteringProperties?.FontStyleKey;
            if (!HasMixedLetteringSize)
                size = SelectedLetteringProperties?.SizeInMm;
            if (!HasMixedLetteringGap)
                gap = SelectedLetteringProperties?.Gap;
            if (!HasMixedLetteringLineHeight)
                lineHeight = SelectedLetteringProperties?.LineHeight;
            // The alignment check reads the backing field directly, while the other checks go
            // through their properties.
            if (!_hasMixedLetteringAlignment)
                alignment = SelectedLetteringProperties?.Alignment;

            // The pre-undo function is made before cloning so that it records the state from
            // before the mutation. It is called only when the update succeeds.
            var add = CraftingDocument!.MakeAddPreUndoFunction();

            var (rollback, _) = CraftingDocument!.CloneElementsBeforeMutation();

            if (!CraftingDocument!.UpdateLettering(LetteringText, fontFamilyKey, fontStyle, size, gap, lineHeight, alignment))
            {
                // When UpdateLettering reports no change, the cloned elements are restored and no
                // undo step, counter bump or save happens.
                rollback();
                return;
            }

            add();

            // The two counters are bumped so that observers of element and selection changes
            // re-read the document.
            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;

            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// Runs a change of the lettering (as converting it to paths) as one undo step.
        /// </summary>
        void UpdateCraftingDocumentLetters(Action mutation)
        {
            var add = CraftingDocument!.MakeAddPreUndoFunction();
            // The clone's rollback is discarded here, so the mutation is always followed by an
            // undo entry and a save.
            CraftingDocument!.CloneElementsBeforeMutation();
            mutation();
            add();
            Update_PopulateFilmstrip_SaveCCM();
        }

        private string FontFamilyKeyToFamily(string fontFamilyKey)
        {
            // This returns the display name of the first font whose key equals the given key.
            // Fonts with a null key never match, and the result is "???" when no font matches.
            return _fontProvider.GetFonts().Where(x => x.font_family_key?.Equals(fontFamilyKey) ?? false).FirstOrDefault()?.Name ?? "???";
        }

        private void OnConvertLetteringToPaths()
        {
            var add = CraftingDocument!.MakeAddPreUndoFunction();
            // This follows the same undo order as the lettering update: if ConvertLetteringToPaths
            // returns false, the rollback restores the clones and nothing else runs.
            var (rollback, _) = CraftingDocument!.CloneElementsBeforeMutation();

            if (!CraftingDocument!.ConvertLetteringToPaths())
            {
                rollback();
                return;
            }

            add();

            SvgElementCounter += 1;
            SelectedSvgElementCounter += 1;

            Update_PopulateFilmstrip_SaveCCM();
        }

        /// <summary>
        /// The service type that both discovery methods resolve.
        /// </summary>
        public static string _mDNSServiceName => "_momento-cutter._tcp.local.";

        public async static Task<ICollection<CraftingMachinesItem>> FindCutters_mDNS(IZeroconf zeroconf)
        {
            string mdns = _mDNSServiceName;

            var items = new List<CraftingMachinesItem>();

            IReadOnlyList<(string ip, string displayName)> devices = new List<(string ip, string displayName)>();

            List<(string ip, string displayName)> list = new List<(string ip, string displayName)>();
            // Only the address list is used here; the status is not checked, and a null or empty
            // list leads to an empty result.
            var (status, ipAddresses) = await zeroconf.ResolveAsync(mdns, 10);
            if (ipAddresses != null && ipAddresses.Count > 0)
            {
                foreach (var address in ipAddresses)
                {
                    list.Add((address.ip, address.displayName));
                }
            }
            devices = list;

            if (devices.Count == 0)
            {
                return items;
            }

            foreach (var item in devices)
            {
                var ip = item.ip;
                var displayName = item.displayName;

                // Exceptions are swallowed per host, so a failing probe drops only that device and
                // the loop goes on to the next address.
                try
                {
                    var response = await ReachableDevices.CheckHostIsCyreRaMachine(ip);
                    // A null response means the host did not answer as a machine. Such hosts are
                    // dropped, except on iOS 17 or later.
                    if (response == null)
                    {
                        if (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.iOS) &&
                            !Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.MacCatalyst) &&
                            IsIOSVersionAtLeast(17)
                        )
                        {
                            // On iOS 17 or later an unanswered host is still listed, with an empty
                            // IP and MAC, an unknown size, and an access point name taken from the
                            // mDNS name. For example, "ab_cd_ef" gives "ab_cd", and a name with
                            // fewer than three parts gives "".
                            string[] name = displayName.Split('_');
                            string preffix = "";
                            if (name.Length >= 3)
                            {
                                preffix = name[0] + "_" + name[1];
                            }
                            var newDevice = new CraftingMachinesItem
                            {
                                mDNSName = displayName,
                                LastKnownIPAddress = "",
                                MacAddress = "",
                                AccessPointName = preffix,
                                ConnectionType = CraftingMachineConnectionType.wifi,
                                MachineSize = CraftingMachineSize.unknown,
                            };
                            items.Add(newDevice);
                        }
                        continue;
                    }

                    var (macAddress, machineSize) = response.Value;

                    var device = new CraftingMachinesItem
                    {
                        mDNSName = displayName,
                        LastKnownIPAddress = ip,
                        MacAddress = macAddress,
                        AccessPointName = "momento_" + macAddress[(macAddress.Length - 5)..].Replace(":", ""),
                        ConnectionType = CraftingMachineConnectionType.wifi,
                        MachineSize = machineSize,
                    };
                    items.Add(device);

                }
                catch
                {
                    // ignore
                }
            }

            return items;
        }

        public static bool IsIOSVersionAtLeast(int majorVersion)
        {
            // This returns false on every platform other than iOS, whatever its version. On iOS,
            // version 17.2 has Major 17, which passes a check for 17.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform != Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                return false;
            }

            return Microsoft.Maui.Devices.DeviceInfo.Version.Major >= majorVersion;
        }

        private async Task<CraftingMachinesItem?> ResolveMachine_mDNS(CraftingMachinesItem machine)
        {
            string mdns = _mDNSServiceName;

            var (status, ipAddresses) = await _zeroconf.ResolveAsync(mdns);

            // Only a failed status ends the search early; any other status goes on to the returned
            // address list.
            if (status == ZeroconfStatus.failed)
            {
                //Failed to resolve zeroconf/mdns address
                return null;
            }

            foreach (var item in ipAddresses)
            {
                var ip = item.ip;
                var displayName = item.displayName;

                var response = await ReachableDevices.CheckHostIsCyreRaMachine(ip);
                // A host counts as the wanted machine only if it answers the probe and reports the
                // same MAC address as the stored machine. The IP and mDNS name may differ from
                // earlier runs.
                if (response == null || response.Value.MacAddress != machine.MacAddress)
                {
                    continue; // skip if not Momento or not the same Momento
                }

                var (macAddress, machineSize) = response.Value;

                // This returns a fresh record for the first matching host, with the current IP and
                // the name and size that the host reports; null means no host matched.
                return new CraftingMachinesItem
                {
                    mDNSName = displayName,
                    LastKnownIPAddress = ip,
                    MacAddress = macAddress,
                    AccessPointName = "momento_" + macAddress[(macAddress.Length - 5)..].Replace(":", ""),
                    ConnectionType = CraftingMachineConnectionType.wifi,
                    MachineSize = machineSize,
                };
            }
            return null;
        }

        async Task UpdateCraftingMachinesForIPAddresses(IReadOnlyList<(string ipAddress, string displayName)> ips)
        {
            // The hosts are probed one after another. Only hosts that answer are passed to
            // AddOrMergeMachine, and the others are ignored without notice.
            foreach (var (ip, displayName) in ips)
            {
                var newDevice = new CraftingMachinesItem
                {
                    mDNSName = displayName,
                    LastKnownIPAddress = ip,
                };

                var response = await ReachableDevices.CheckHostIsCyreRaMachine(ip);
                if (response != null)
                {
                    var (macAddress, machineSize) = response.Value;
                    newDevice.MacAddress = macAddress;
                    newDevice.AccessPointName = "momento_" + macAddress[(macAddress.Length - 5)..].Replace(":", "");
                    newDevice.ConnectionType = CraftingMachineConnectionType.wifi;
                    newDevice.MachineSize = machineSize;
                    _craftingMachinesService.AddOrMergeMachine(newDevice);
                }
            }
        }

        /// <summary>
        /// These static handlers take the view model inside the message tuple and pass the work on
        /// to its instance methods. They return a completed task because that work either runs
        /// synchronously or is fired without being awaited.
        /// </summary>
        static Task MsgQuasaBexDesignHandler((CraftingMachineCanvasPageViewModel self, byte[] data, QuasaBexDataType dataType, string filename) tuple)
        {
            tuple.self.HandleQuasaBexDesign(tuple.data, tuple.dataType, tuple.filename);
            return Task.CompletedTask;
        }

        static Task MsgQuasaBexLibFontHandler((CraftingMachineCanvasPageViewModel self, int purchaseListCount) tuple)
        {
            tuple.self.HandleQuasaBexLibraryFontPurchaseList();
            return Task.CompletedTask;
        }

        void SetupQuasaBexMessageHandler()
        {
            // The handler is created and then connected to the shared message receiver
            // _msnMsgRecvr.
            _quasaBexMsgHandler = new QuasaBexMessageHandler<CraftingMachineCanvasPageViewModel>();
            _quasaBexMsgHandler.QuasaBexMessageReceiver = _msnMsgRecvr;
        }

        public static async Task<bool> ShowQuasaBexFileAcceptMessage(II18n i18n, IPageDialogService pageDialogService, string filename)
        {
            // A second tap within the double-click window is treated as a decline, and no dialog
            // is shown.
            if (ClickHandler.Instance.IsDoubleClick())
            {
                return false;
            }

            string msg = i18n.GetStringFormat(LanguageKeys.crafting_quasabex_recv_message_accept_file, "Accept File {0}", filename);
            // This returns true only when the user picks the Yes (accept) button.
            return await pageDialogService.DisplayAlertAsync(null, msg, i18n.GetString2(LanguageKeys.common_btn_yes, "Yes"), i18n.GetString2(LanguageKeys.common_btn_no, "No"));
        }

        public static async Task ShowQuasaBexOpenFailed(II18n i18n, IPageDialogService pageDialogService, string filename)
        {
            string msg = i18n.GetStringFormat(LanguageKeys.crafting_quasabex_recv_failed_with_file, "Failed to open file {0}", filename);
            await pageDialogService.DisplayAlertAsync(null, msg, i18n.GetString2(LanguageKeys.ok_button, "OK"));
        }

        public async Task<bool> InsertCCMOrECCMFileFromStream(System.IO.Stream stream, string filename, QuasaBexDataType dataType)
        {
            var eccmUtilities = new ECCMUtilities(_pageDialogService, _i18n, _libSodium, _msnCryptKeys, _lastUsedColors);

            try
            {
                // Any data type other than eccm, including unknown values, is opened as a plain
                // document.
                switch (dataType)
                {
                    case QuasaBexDataType.ccm:
                    default:
                        var doc = CraftingDocumentNS.CraftingDocument.Create();

                        doc.OpenCCM(stream);

                        // When protected elements cannot be decrypted, a warning is shown but the
                        // document is still inserted.
                        if (!doc.DecryptProtectedElements(EncryptionHelper))
                        {
                            ShowEncryptionWarning();
                        }

                        HandleInsertCCMorECCM(CraftingDocument!, doc);

                        break;
                    case QuasaBexDataType.eccm:
                        var eccmDocument = CraftingDocumentNS.CraftingDocument.Create();

                        // Any result other than ok ends the insert with false, and no failure
                        // dialog is shown here.
                        if (await eccmUtilities.HandleOpenECCM(stream, filename, eccmDocument) != ECCMUtilities.HandleOpenECCMResult.ok)
                        {
                            return false;
                        }

                        // As we don't know the .EMSN encryption key for the supplied .eccm,
                        // everything in here is protected, i.e., can be moved around but can't
                        // be edited.
                        eccmDocument.SetAllElementsProtected();

                        HandleInsertCCMorECCM(CraftingDocument!, eccmDocument);

                        break;
                }

                // These steps run only after either branch has inserted its document.
                SvgElementCounter += 1;
                SelectedSvgElementCounter += 1;

                Update_PopulateFilmstrip_SaveCCM();
                return true;
            }
            catch
            {
                await ShowQuasaBexOpenFailed(_i18n, _pageDialogService, filename);
                return false;
            }
        }

        private void HandleQuasaBexDesign(byte[] data, QuasaBexDataType dataType, string filename)
        {
            // The work is moved to the main thread because it shows dialogs and changes the
            // document. The returned task is not awaited, so the caller returns at once.
            Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The stream wraps the received bytes read-only and is disposed when the lambda
                // ends, after the insert has finished.
                using var ms = new System.IO.MemoryStream(data, false);
                if (await ShowQuasaBexFileAcceptMessage(_i18n, _pageDialogService, filename))
                {
                    await InsertCCMOrECCMFileFromStream(ms, filename, dataType);
                }
            });
        }

        private void HandleQuasaBexLibraryFontPurchaseList()
        {
            // The subscription refresh is started without being awaited.
            _craftingFontProvider.UpdateFontsSubscription().FireAndForgetSafeAsync();
        }

        #region Multiple and Group

        /// <summary>
        /// These are bindable state values for the multiple-selection and group panel. Each setter
        /// goes through SetProperty.
        /// </summary>
        public bool IsGroupSelected
        {
            get => _isGroupSelected;
            set => SetProperty(ref _isGroupSelected, value);
        }

        public string? GroupName
        {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }

        public bool HasGroupedElements
        {
            get { return _hasGroupedElements; }
            set { SetProperty(ref _hasGroupedElements, value); }
        }

        public bool HasAttachedElements
        {
            get { return _hasAttachedElements; }
            set { SetProperty(ref _hasAttachedElements, value); }
        }

        public bool CanGroup
        {
            get { return _canGroup; }
            set { SetProperty(ref _canGroup, value); }
        }

        public bool CanAddBorder
        {
            get { return _canAddBorder; }
            set { SetProperty(ref _canAddBorder, value); }
        }

        public bool CanUngroup
        {
            get { return _canUngroup; }
            set { SetProperty(ref _canUngroup, value); }
        }

        public bool CanAttach
        {
            get { return _canAttach; }
            set { SetProperty(ref _canAttach, value); }
        }

        public bool CanDetach
        {
            get { return _canDetach; }
            set { SetProperty(ref _canDetach, value); }
        }

        public CraftingEditPanelTabType MultiOrGroupTab
        {
            get => _multiOrGroupTab;
            set
            {
                // The setter calls MultiOrGroupBumpIconAndTab after every assignment, even when
                // SetProperty found the value unchanged.
                SetProperty(ref _multiOrGroupTab, value);
                MultiOrGroupBumpIconAndTab();
            }
        }

        public string? MultiOrGroupEditHeading
        {
            get => _multiOrGroupEditHeading;
            set => SetProperty(ref _multiOrGroupEditHeading, value);
        }


        public HelpView.ID MultipleOrGroupHelpId
        {
            get => _multipleOrGroupEditHelpID;
            set
            {
                SetProperty(ref _multipleOrGroupEditHelpID, value);
            }
        }

        public HelpView.ID MultipleSelectNameLabelHelpId
        {
            get => _multipleSelectNameLabelHelpId;
            set
            {
                SetProperty(ref _multipleSelectNameLabelHelpId, value);
            }
        }
        public HelpView.ID MultipleSelectNameEntryHelpId
        {
            get => _multipleSelectNameEntryHelpId;
            set
            {
                SetProperty(ref _multipleSelectNameEntryHelpId, value);
            }
        }

        public HelpView.ID MultipleSelectUngroupHelpId
        {
            get => _multipleSelectUngroupHelpId;
            set
            {
                SetProperty(ref _multipleSelectUngroupHelpId, value);
            }
        }
        public HelpView.ID MultipleSelectDetachHelpId
        {
            get => _multipleSelectDetachHelpId;
            set
            {
                SetProperty(ref _multipleSelectDetachHelpId, value);
            }
        }
        public HelpView.ID MultipleSelectAddBorderHelpId
        {
            get => _multipleSelectAddBorderHelpId;
            set
            {
                SetProperty(ref _multipleSelectAddBorderHelpId, value);
            }
        }

        void OnMultiOrGroupTabPanelIsClicked(CraftingEditPanelTabItem item)
        {
            MultiOrGroupTab = item.Tab;
        }

        /// <summary>
        /// The getter builds a new Command object each time it is read.
        /// </summary>
        public ICommand MultiOrGroupTabPanelIsClicked => new Microsoft.Maui.Controls.Command<CraftingEditPanelTabItem>((x) => OnMultiOrGroupTabPanelIsClicked(x));

        public ICommand GroupNameCompleted => new Microsoft.Maui.Controls.Command(OnGroupNameCompleted);

        void OnGroupNameCompleted()
        {
            // Only trailing CR, LF and U+2028 characters are removed, so "Group A\n" becomes
            // "Group A" and inner line breaks are kept.
            GroupName = GroupName?.TrimEnd('\r', '\n', '\u2028'); // NOTE: '\u2028' == 8232
        }

        #endregion Multiple and Group

        public ICollection<CraftingEditPanelTabItem>? MultiOrGroupTabItems
        {
            get => _multiOrGroupTabItems;
            set => SetProperty(ref _multiOrGroupTabItems, value);
        }

        public void PopulateEditPanelTabs(CraftingSelectionEnum craftingSelectionState, MultipleSelectionStateEnum multipleSelectionState)
        {
            var currentTab = CraftingEditPanelTabType.none;

            CraftingSelectionState = craftingSelectionState;

            switch (craftingSelectionState)
            {
                case CraftingSelectionEnum.None:
                    MultiOrGroupTabItems = null;
                    break;
                case CraftingSelectionEnum.Path:
                    MultiOrGroupTabItems = null;
                    InitCraftingPathSettings();
                    break;
                case CraftingSelectionEnum.Image:
                    MultiOrGroupTabItems = null;
                    InitImageElementProperties();
                    break;
                case CraftingSelectionEnum.Lettering:
                    MultiOrGroupTabItems = null;
                    // While a debounced lettering update runs (the counter is above zero), the
                    // lettering and path settings are not re-read from the document.
                    if (_isInUpdateLettering == 0)
                    {
                        GetCraftingLetteringSettings();
                        InitCraftingPathSettings();
                    }
                    break;
                case CraftingSelectionEnum.Multiple:
                    MultiOrGroupTabItems = MakeMultipleOrGroupTabItems(multipleSelectionState);
                    // Multiple selection falls back to the multiSelection tab, and the loop below
                    // replaces it with the tab that was open if the new tab list still contains
                    // it.
                    currentTab = CraftingEditPanelTabType.multiSelection;
                    break;
            }

            // This keeps the open tab across selection changes when it is still offered. For
            // example, if the old tab is in the new list it stays selected, and if not, the
            // fallback from the switch is used, which is none for every case except Multiple.
            if (MultiOrGroupTabItems != null)
            {
                foreach (var item in MultiOrGroupTabItems)
                {
                    if (item.Tab == MultiOrGroupTab)
                    {
                        currentTab = item.Tab;
                    }
                }
                MultiOrGroupTab = currentTab;
            }
        }
    }
}
