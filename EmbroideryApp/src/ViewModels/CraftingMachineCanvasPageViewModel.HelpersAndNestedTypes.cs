/*
 * Checks a remote server for update packages and yields one stage result, shows the save-as and
 * rename prompts and a connection alert, and recomputes command-availability flags from the
 * crafting document's current selection. It also registers a recognized machine with the machines
 * service, inserts a default cutline, and converts selected embedded SVGs to cutting paths with
 * undo support. FilmstripBatchUpdater refills the filmstrip one item per call and abandons its
 * batch when the view model's filmstrip counter moves on or the view model has been collected. Its
 * Finish stops the spinner only if that batch started it.
 */
#nullable disable
using System.Net.Cache;
using System.Net.Http.Headers;
using CommunityToolkit.Maui.Views;
using CraftingDocumentNS;
using EmbroideryApp.Models.DownloadFirmware;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Services;
using EmbroideryApp.Services;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using SkiaSharp;
using System.Runtime.CompilerServices;



namespace EmbroideryApp.ViewModels
{
    /// <summary>
    /// This class encapsulate the backing code for the page.
    /// </summary>
    partial class CraftingMachineCanvasPageViewModel
    {
        /// <summary>
        /// Check for downloadable updates.
        /// </summary>
        public async IAsyncEnumerable<CraftingDownloaderStage> CheckForDownloadableUpdates(string softwareVersion, string hardwareVersion, string wifiVersion)
        {
            // Reset before any network work, so every path except a successful response carrying
            // version data leaves the flag false.
            IsUpgradeNeeded = false;

            using (var client = new HttpClient())
            {
                string _url;
                // The check URL is built from the three reported versions.
                _url = FormUrlForDownloadCheck(softwareVersion, hardwareVersion, wifiVersion);

                HttpResponseMessage response = null;
                // The outcome is collected here and yielded after the try, because C# does not
                // allow yield return inside a try block that has a catch clause.
                CraftingDownloaderStage? stage = null;
                try
                {
                    // Any exception from the request, the logging, reading the body or parsing it
                    // goes to the catch and is reported as errorCannotConnectToUrl.
                    response = await client.GetAsync(_url);
                    response.LogIt();

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {

                        using (MemoryStream m = new MemoryStream())
                        {
                            await response.Content.CopyToAsync(m);

                            // The body is decoded as ASCII before deserializing. An empty body
                            // deserializes to null, so the member access below throws and the
                            // catch reports a connection error.
                            DownloadCheckJsonObject dc = Newtonsoft.Json.JsonConvert.DeserializeObject<DownloadCheckJsonObject>(System.Text.Encoding.ASCII.GetString(m.ToArray()));

                            // An update counts as available when either the version list or the
                            // wifi version is present. For example, a payload with only
                            // wifi_version_number set still yields downloadNeeded.
                            if (dc.version_numbers == null && dc.wifi_version_number == null)
                            {
                                // no update available
                                stage = CraftingDownloaderStage.downloadNotNeeded;
                                IsUpgradeNeeded = false;
                            }
                            else
                            {
                                stage = CraftingDownloaderStage.downloadNeeded;
                                IsUpgradeNeeded = true;
                            }

                        }
                    }
                    else
                    {
                        //no update available
                        if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                        {
                            // HTTP 204 No Content means no update. Any other non-200 status falls
                            // through to the connection-error stage.
                            stage = CraftingDownloaderStage.downloadNotNeeded;
                        }
                        else
                        {
                            stage = CraftingDownloaderStage.errorCannotConnectToUrl;
                        }
                    }

                }
                catch (Exception)
                {
                    // Unable to connect
                    stage = CraftingDownloaderStage.errorCannotConnectToUrl;
                }

                // Every branch above assigns a stage, so the caller receives that single value and
                // the sequence ends with yield break.
                if (stage.HasValue)
                {
                    yield return stage.Value;
                    yield break;
                }

                yield return CraftingDownloaderStage.downloadNeeded;
            }
        }


        /// <summary>
        /// Prompts for a project name prefilled with initialValue and returns the dialog's text
        /// result. iOS and Android get the Email keyboard and other platforms keep Chat. Here the
        /// cancel label is a fixed string rather than a localized one.
        /// </summary>
        private async Task<string> InputPromptForSaveAs(string initialValue)
        {
            KeyboardType keyboardType = KeyboardType.Chat;
            // DevicePlatform names are lowercased before matching, so the "iOS" platform name
            // compares equal to "ios".
            switch (DeviceInfo.Platform.ToString().ToLower())
            {
                case "ios":
                    keyboardType = KeyboardType.Email;
                    break;
                case "android":
                    keyboardType = KeyboardType.Email;
                    break;
            }
            return await _pageDialogService?.DisplayPromptAsync(
              _i18n.GetString2(LanguageKeys.common_label_save_as, "Save As"),
              _i18n.GetString2(LanguageKeys.common_label_enter_new_name, "Enter a project name"),
              _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"),
              "Cancel",
              null,
              -1,
              keyboardType,
              initialValue);
        }

        /// <summary>
        /// Same prompt as save-as but titled Rename, with a localized cancel label. Mac Catalyst
        /// also gets the Email keyboard here.
        /// </summary>
        private async Task<string> InputPromptForRename(string initialValue)
        {
            KeyboardType keyboardType = KeyboardType.Chat;
            switch (DeviceInfo.Platform.ToString().ToLower())
            {
                case "ios":
                    keyboardType = KeyboardType.Email;
                    break;
                case "android":
                    keyboardType = KeyboardType.Email;
                    break;
                case "maccatalyst":
                    keyboardType = KeyboardType.Email;
                    break;
            }

            return await _pageDialogService?.DisplayPromptAsync(
              _i18n.GetString2(LanguageKeys.common_label_rename, "Rename"),
              _i18n.GetString2(LanguageKeys.common_label_enter_new_name, "Enter a project name"),
              _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"),
              _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel"),
              null,
              -1,
              keyboardType,
              initialValue
              );
        }

        /// <summary>
        /// Shows the no-connection message with an empty title and a single OK button.
        /// </summary>
        private async Task DisplayCannotConnectAlert()
        {
            await _pageDialogService.DisplayAlertAsync("", _i18n.GetString2(LanguageKeys.crafting_machine_send_to_cutter_popup_display_no_connection_error_message, "Cannot communicate with the Machine... try again..."), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }

        #region Command availability

        /// <summary>
        /// Are there any elements in the document?
        /// </summary>
        private bool HasAnyElements()
            => CraftingDocument.Elements.Count() > 0;

        /// <summary>
        /// Is anything selected in the document?
        /// </summary>
        private bool HasAnySelectedObjects()
            => CraftingDocument.SelectedObjects.Count() > 0;

        /// <summary>
        /// Is paste allowed now?
        /// </summary>
        private bool IsPasteAllowed()
            => _recentFiles.CanPaste();

        /// <summary>
        /// Each Update...Flag method stores the document's answer in its flag property and also
        /// returns it. One call therefore refreshes the flag and answers the caller.
        /// </summary>
        private bool UpdateCanGroupFlag()
        {
            CanGroupFlag = CraftingDocument.CanGroup();
            return CanGroupFlag;
        }

        private bool UpdateCanUngroupFlag()
        {
            CanUnGroupFlag = CraftingDocument.CanUngroup();
            return CanUnGroupFlag;
        }

        private bool UpdateCanDetachFlag()
        {
            CanDetachFlag = CraftingDocument.CanDetach();
            return CanDetachFlag;
        }

        private bool UpdateCanWeldFlag()
        {
            CanWeldFlag = CraftingDocument.CanWeldSelectedPaths();
            return CanWeldFlag;
        }

        private bool UpdateCanCombineFlag()
        {
            CanCombineFlag = CraftingDocument.CanCombine();
            return CanCombineFlag;
        }

        private bool UpdateCanUncombineFlag()
        {
            CanUncombineFlag = CraftingDocument.CanUncombine();
            return CanUncombineFlag;
        }

        private bool UpdateCanAlignFlag()
        {
            CanAlignFlag = CraftingDocument.CanAlign();
            return CanAlignFlag;
        }

        /// <summary>
        /// A border can be added when the selection holds svgs, images or paths that are not borders already.
        /// </summary>
        private bool UpdateIsAddBorderAvailableFlag()
        {
            List<ICraftingDocumentElement> borderCandidates = new List<ICraftingDocumentElement>();
            borderCandidates.Clear();

            // Each of the three checks first tests whether the selection holds that element kind,
            // then adds the selected elements of the matching type that are not already used as a
            // border. The filters test the element's type rather than ElementType(), so a
            // lettering element is collected only if it implements ICraftingDocumentPathElement.
            if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.EmbeddedSvg) ?? false)
            {
                var svgElements = CraftingDocument.SelectedObjects?.Where(x => x is EmbeddedSvgElement svg && svg.ContainedUsage != CraftingUsage.Border);
                borderCandidates.AddRange(svgElements);
            }

            if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.Image) ?? false)
            {
                var imageElements = CraftingDocument.SelectedObjects?.Where(x => x is ICraftingDocumentImageElement image && image.ContainedUsage != CraftingUsage.Border);
                borderCandidates.AddRange(imageElements);
            }

            if (CraftingDocument?.SelectedObjects?.Any(x => x.ElementType() == CraftingElementType.Path || x.ElementType() == CraftingElementType.Lettering) ?? false)
            {
                var pathElements = CraftingDocument.SelectedObjects?.Where(x => x is ICraftingDocumentPathElement path && path.PathType != CraftingPathType.Border);
                borderCandidates.AddRange(pathElements);
            }

            // Example: the selection holds one path whose PathType is Border and one image whose
            // usage is Border. Nothing is collected, so the flag becomes false even though the
            // selection is not empty.
            IsAddBorderAvailableFlag = CraftingDocument.SelectedObjects.Count() > 0 && borderCandidates.Count > 0;
            return IsAddBorderAvailableFlag;
        }

        #endregion

        /// <summary>
        /// Wraps a font style info for list display. Text shows "???" when either the info or its
        /// style name is null.
        /// </summary>
        public class CraftingFontStyle
        {
            public ICraftingFontStyleInfo? StyleInfo { get; set; }
            public string Text => StyleInfo?.StyleName ?? "???";

            public override string ToString()
            {
                return StyleInfo.StyleName ?? "???";
            }
        }

        /// <summary>
        /// Matches only when the item's active font style equals the selected lettering's
        /// FontStyleKey. A null item returns false, and a null style info or active style also
        /// gives false because the nullable result is compared with true.
        /// </summary>
        private bool Item_CanApplyMaterialNameTo(CraftingFontStyle x)
        {
            if (x == null)
                return false;
            return x.StyleInfo?.ActiveFontStyle?.Equals(SelectedLetteringProperties.FontStyleKey) == true;
        }

        /// <summary>
        /// Uses the same active-style test as Item_CanApplyMaterialNameTo.
        /// </summary>
        private bool Item_CanApplyFontSizeTo(CraftingFontStyle x)
        {
            if (x == null)
                return false;
            return x.StyleInfo?.ActiveFontStyle?.Equals(SelectedLetteringProperties.FontStyleKey) == true;
        }

        /// <summary>
        /// Builds a wifi machine entry from the recognize response and merges it into the machines
        /// service. It returns the stored entry with the same MAC address, which may be a
        /// pre-existing merged item rather than the new object. The access point name takes the
        /// MAC's last five characters without colons, e.g. "AA:BB:CC:DD:EE:FF" gives "EE:FF" and so
        /// "momento_EEFF". A MAC shorter than five characters makes Substring throw.
        /// </summary>
        private CraftingMachinesItem SelectMachine(string ip, string displayName, CraftingMachineSize size)
        {
            var updater = new SelectedCraftingMachineUpdater();
            // Records the machine selected before the merge together with the service.
            updater.OnBeforeChange(SelectedCraftingMachine, _craftingMachinesService);
            {
                var macAddress = this.RecognizeMachineResponse.machine.MacAddress;
                var item = new CraftingMachinesItem
                {
                    mDNSName = displayName,
                    LastKnownIPAddress = ip,
                    MacAddress = this.RecognizeMachineResponse.machine.MacAddress,
                    AccessPointName = "momento_" + macAddress.Substring(macAddress.Length - 5).Replace(":", ""),
                    ConnectionType = CraftingMachineConnectionType.wifi,
                    MachineSize = size
                };
                _craftingMachinesService.AddOrMergeMachine(item);
                // Raised after the merge so bindings re-read the selected machine.
                OnPropertyChanged(nameof(SelectedCraftingMachine));

                return _craftingMachinesService.Machines.Where(x => x.MacAddress == item.MacAddress).FirstOrDefault();
            }

        }
        /// <summary>
        /// Remembers the selected machine before the machine list changes. OnAfterChange, called
        /// after OnBeforeChange, reselects the entry with the same MAC address from the service's
        /// list. It falls back to the first machine, or null when the list is empty.
        /// </summary>
        private class SelectedCraftingMachineUpdater
        {
            private CraftingMachinesItem _oldCurrentMachine;
            private ICraftingMachinesService _craftingMachinesService;

            public void OnBeforeChange(CraftingMachinesItem currentMachine, ICraftingMachinesService craftingMachinesService)
            {
                _oldCurrentMachine = currentMachine;
                _craftingMachinesService = craftingMachinesService;

            }

            public void OnAfterChange(Action<CraftingMachinesItem> setSelectedCraftingMachine)
            {
                CraftingMachinesItem item = null;
                if (_oldCurrentMachine != null)
                {
                    item = _craftingMachinesService.Machines.Where(x => x.MacAddress == _oldCurrentMachine.MacAddress).FirstOrDefault();
                }
                setSelectedCraftingMachine(item ?? _craftingMachinesService.Machines.FirstOrDefault());
            }
        }


        /// <summary>
        /// Inserts a line at origin.
        /// </summary>
        /// <param name="isHorizontalNotVertical"></param>
        /// <returns></returns>
        private bool InsertDefaultCutline(bool isHorizontalNotVertical)
        {
            // Creates a segment from -20 to 20 along one axis through the origin, horizontal or
            // vertical, and inserts it at (0, 0). It always returns true.
            ICraftingDocumentElement insertedCutline;
            if (isHorizontalNotVertical)
            {
                insertedCutline = ElementFactory.CreateDefaultCutLine(-20, 0, 20, 0);
            }
            else
            {
                insertedCutline = ElementFactory.CreateDefaultCutLine(0, -20, 0, 20);
            }

            CraftingDocument.Insert([insertedCutline], (0, 0));

            return true;


        }
    }


    partial class CraftingMachineCanvasPageViewModel
    {

        #region Update CCM

        /// <summary>
        /// Fills the filmstrip incrementally, one call per step. Step 0 starts the spinner, clears
        /// the strip and sets the start item, and step n adds Items[n - 1]. Example: with 3 items,
        /// calls 1 to 4 do the setup and add the three items, and call 5 finds index 3 equal to
        /// Count and finishes. The view model is held weakly, so a pending batch does not keep it
        /// alive.
        /// </summary>
        internal class FilmstripBatchUpdater
        {
            internal bool IsFinished => _finished;

            internal FilmStripCraftingStartItem StartItem { get; set; }
            int _step = 0;
            bool _finished = false;

            internal int Counter { get; set; }

            bool IsSpinnerStarted { get; set; } = false;

            internal WeakReference<CraftingMachineCanvasPageViewModel> WeakVM { get; set; }

            internal List<FilmStripCraftingItem> Items { get; set; }


            /// <summary>
            /// Do one op then check the cancellation on repeat
            /// </summary>
            internal void ProcessOneStep()
            {
                // Calls after the batch is finished do nothing.
                if (_finished)
                {
                    return;
                }

                if (!WeakVM.TryGetTarget(out CraftingMachineCanvasPageViewModel vm))
                {
                    Finish();
                    return;
                }

                // Counter is this batch's snapshot of the view model's update counter. If a newer
                // update has changed the counter, this batch stops and no further items are added.
                if (Counter == vm._filmstripUpdateCounter)
                {
                    if (_step == 0)
                    {
                        vm.StartSpinner(true);
                        IsSpinnerStarted = true;

                        vm.FilmStrip.Clear();
                        vm.IconFilmStripItem.EmptyStartItem = StartItem;

                        ++_step;
                        return;
                    }
                    else
                    {
                        var itemIndex = _step - 1;

                        if (itemIndex < Items.Count)
                        {
                            vm.FilmStrip.Add(Items[itemIndex]);
                            ++_step;

                            return;
                        }
                        else
                        {
                            Finish();
                            return;
                        }
                    }
                }
                else
                {
                    Finish();
                    return;
                }
            }

            /// <summary>
            /// Runs its work only once because of _finished. The spinner is stopped on the main
            /// thread only if this batch started it and the view model is still alive. The dispatch
            /// is not awaited, so Finish can return before the spinner stops.
            /// </summary>
            internal void Finish()
            {
                if (!_finished)
                {
                    if (IsSpinnerStarted)
                    {
                        if (WeakVM.TryGetTarget(out CraftingMachineCanvasPageViewModel vm))
                        {
                            Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                vm.StartSpinner(false);

                            });
                        }
                    }

                    _finished = true;
                }
            }
        }


        #region Transfer From Buffer

        /// <summary>
        /// Add SVG, but convert the SVG to cutting paths before inserting.
        /// </summary>
        /// <returns></returns>
        private async Task TryAddEmbeddedSvgToCanvasAsync()
        {
            // The undo function and the element clone are captured before conversion mutates the
            // document. On failure, the clone tuple's first member is invoked and the method
            // returns without touching the counters or the filmstrip.
            var undoFunc = CraftingDocument.MakeAddPreUndoFunction();
            var preMutationClone = CraftingDocument.CloneElementsBeforeMutation();

            var result = await ConvertSelectedEmbeddedSvgsToCuttingPaths();
            if (!result)
            {
                preMutationClone.Item1();
                return;
            }

            // Reached only after a successful conversion. The SVG counters are then incremented
            // and the filmstrip is refreshed through Update_PopulateFilmstrip_SaveCCM(false).
            undoFunc();
            SvgElementCounter++;
            SelectedSvgElementCounter++;

            Update_PopulateFilmstrip_SaveCCM(false);

        }

        #endregion

        /// <summary>
        /// Holds the add-border options together as plain properties with no logic of its own.
        /// </summary>
        public class CraftingBorderSettings
        {
            public Color MaterialColor { get; set; }
            public double AddBorderMarginInMm { get; set; }
            public bool ExcludeHolesSwitch { get; set; }
            public bool IsAddborderGroupedToggled { get; set; }
            public bool IsRoundCornerSelected { get; set; }
        }

        #endregion


    }
}
