/*
 * Runs incremental filmstrip refreshes and answers the canvas menus' availability checks for the
 * crafting machine canvas page view model. It also shows the save-as and rename prompts, converts
 * selected embedded SVGs to cutting paths with undo handling, and registers a discovered machine.
 * A FilmstripBatchUpdater moves forward one step per ProcessOneStep call. Its work belongs to a
 * single value of the view model's _filmstripUpdateCounter, and the updater abandons itself when
 * that counter has moved on. Several menu checks store their result in a Can...Flag property
 * before returning it, so those properties hold the last answer computed for the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CraftingDocumentNS;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Services;
namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Fills the filmstrip in small steps so that one call never adds the whole list at once. Step
    /// 0 starts the spinner and clears the strip. Each later step appends one item. Once the items
    /// run out, or the view model is gone, Finish stops the spinner.
    /// </summary>
    internal class FilmstripBatchUpdater
    {
        /// <summary>
        /// Counts the steps taken so far: 0 means the strip has not been cleared yet, and n ≥ 1
        /// means n−1 items have been appended.
        /// </summary>
        private int _step = 0;
        private bool _finished;
        
        internal bool IsFinished => _finished;
        internal FilmStripCraftingStartItem StartItem { get; set; }
        internal int Counter { get; set; }
        private bool IsSpinnerStarted { get; set; }
        /// <summary>
        /// Held weakly, so a queued updater does not keep a closed page's view model alive. Once
        /// the target is collected, the next step finishes the updater.
        /// </summary>
        internal WeakReference<CraftingMachineCanvasPageViewModel>? WeakVM { get; set; }
        internal List<FilmStripCraftingItem> Items { get; set; }

        internal void ProcessOneStep()
        {
            if (_finished) return;

            if(WeakVM.TryGetTarget(out var vmTarget))
            {
                // A newer refresh raises the view model's counter. Any updater created with an
                // older value then stops without touching the strip, so two refreshes cannot
                // interleave their items.
                if (Counter != vmTarget._filmstripUpdateCounter)
                {
                    // 過去の Counter のため、古いタスクを中断する
                    Finish();
                    return;
                }

                // The spinner flag is set here, so Finish only turns the spinner off when this
                // updater turned it on.
                if (_step == 0)
                {
                    // スピナー表示を開始
                    vmTarget.StartSpinner(true);
                    IsSpinnerStarted = true;

                    vmTarget.FilmStrip.Clear();
                    vmTarget.IconFilmStripItem.EmptyStartItem = StartItem;

                    _step++;
                    return;
                }

                // Step numbers are offset by one because of the clearing step. For example, with 3
                // items, steps 1–3 add Items[0]–Items[2], and step 4 finds index 3 equal to Count
                // and finishes.
                var index = _step - 1;
                if (index < Items.Count)
                {
                    vmTarget.FilmStrip.Add(Items[index]);

                    _step++;
                    return;
                }

                // 完了時の処理はここでは行わない
                Finish();
            }
            else
            {
                Finish();
            }
        }

        /// <summary>
        /// Safe to call more than once: the _finished guard makes every call after the first do
        /// nothing, and later ProcessOneStep calls return at once.
        /// </summary>
        internal void Finish()
        {
            if (!_finished)
            {
                // 確実に終了
                // スピナー終了処理は必須。必ず呼び出すこと
                if(IsSpinnerStarted)
                if(WeakVM.TryGetTarget(out var vm))
                {
                    // The spinner stop is posted to the main thread and is not awaited, so
                    // _finished is set before the spinner has actually stopped.
                    MainThread.InvokeOnMainThreadAsync(() => {
                        vm.StartSpinner(false);
                    });
                }

                _finished = true;
            }
        }
    }

    /// <summary>
    /// Returns true only when the selection reduces to exactly one fill candidate. A candidate is a
    /// group whose leaf nodes are all ForMultiply, or a non-group element that is ForMultiply.
    /// Elements whose ancestor is already a candidate are skipped.
    /// </summary>
    public bool isEligibleForFillMat() {
        var result = new List<CraftingDocumentNS.ICraftingDocumentElement>();
        foreach (var element in CraftingDocument.SelectedObjectsAndGroups)
        {
            var isChildOfAnySelected = false;
            var checkParent = element.Parent;
            while (checkParent != null)
            {
                // Only ancestors added earlier in the enumeration are found. A child that comes
                // before its group therefore counts separately, and two candidates make the result
                // false.
                if (result.Contains(checkParent))
                {
                    isChildOfAnySelected = true;
                }
                checkParent = checkParent.Parent;
            }
            if (!isChildOfAnySelected)
            {
                if (element.ElementType() == CraftingElementType.group)
                {
                    if (element.GetLeafNodes().All(x => x.ForMultiply))
                    {
                        result.Add(element);
                    }
                }
                else if(element.ForMultiply)
                {
                    result.Add(element);
                }
            }
            
        }
        // For example, a selected group with two ForMultiply leaves, followed by those leaves,
        // yields one candidate and returns true. Two unrelated ForMultiply paths yield two and
        // return false.
        return result.Count == 1;
    }
    
    /// <summary>
    /// Sets the state directly, so a test does not have to go through the selection logic.
    /// </summary>
    public void SetMultiplySelectionStateForTest(MultiplySelectionEnum value) {
        this.MultiplySelectionState = value;
    }
        
    /// <summary>
    /// Uses the numeric keyboard on iOS and Android and the email keyboard everywhere else. It
    /// returns whatever text the dialog service gives back, starting from initialValue.
    /// </summary>
    private async Task<string> ProjectNamePromptDialogIfOverwriteIsDisallowed(string initialValue)
    {
        KeyboardType keyboardType = KeyboardType.Email;

        // The platform name is lowercased so it matches the case labels. Any platform without a
        // case keeps the default keyboard.
        var deviceType = DeviceInfo.Platform.ToString().ToLower();

        switch (deviceType)
        {
            case "ios":
                keyboardType = KeyboardType.Numeric;
                break;
            case "android":
                keyboardType = KeyboardType.Numeric;
                break;
        }

        // Each label is looked up by key, with the English text given as the fallback.
        return await _pageDialogService?.DisplayPromptAsync(_i18n.GetString2(LanguageKeys.common_label_save_as, "Save As", null),
                                     _i18n.GetString2(LanguageKeys.common_label_enter_new_name, "Enter a project name", null),
                                     _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK", null), _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel", null), null, -1, keyboardType, initialValue);
    }

    /// <summary>
    /// Works like the save-as prompt, with a Rename title. Mac Catalyst also gets the numeric
    /// keyboard here.
    /// </summary>
    private async Task<string> ProjectRenamePromptDialog(string initialValue)
    {
        KeyboardType keyboardType = KeyboardType.Email;

        var deviceType = DeviceInfo.Platform.ToString().ToLower();

        switch (deviceType)
        {
            case "ios":
                keyboardType = KeyboardType.Numeric;
                break;
            case "android":
                keyboardType = KeyboardType.Numeric;
                break;
            case "maccatalyst":
                keyboardType = KeyboardType.Numeric;
                break;
        }

        return await _pageDialogService?.DisplayPromptAsync(_i18n.GetString2(LanguageKeys.common_label_rename, "Rename", null),
                                     _i18n.GetString2(LanguageKeys.common_label_enter_new_name, "Enter a project name", null),
                                     _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK", null), _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel", null), null, -1, keyboardType, initialValue);
    }

    /// <summary>
    /// Both fields are static, so every instance of the view model shares them.
    /// </summary>
    public static Dictionary<string,object> testDict = new Dictionary<string,object>();
    public static bool IsFromCanvasPage = false;
    /// <summary>
    /// Both the undo step and a pre-mutation clone are captured before conversion. On failure the
    /// clone's restore action puts the elements back and no undo entry is added. On success only
    /// the undo step is registered.
    /// </summary>
    private async Task ConvertAndAddNode()
    {
        var addStep = CraftingDocument.MakeAddPreUndoFunction();
        var fallback = CraftingDocument.CloneElementsBeforeMutation();
        var ok = await ConvertSelectedEmbeddedSvgsToCuttingPaths();
        if (!ok)
        {
            fallback.Item1.Invoke();
            return;
        }

        // 成功時のみ、事前Undoを登録
        addStep.Invoke();

        // Both counters are bumped only after a successful conversion, followed by the filmstrip
        // refresh and save.
        SvgElementCounter++;
        SelectedSvgElementCounter++;

        Update_PopulateFilmstrip_SaveCCM(false);
    }
    
    /// <summary>
    /// Wraps a style info for display. Text falls back to "???" when the info or its name is null.
    /// </summary>
    public class CraftingFontStyle
    {
        public ICraftingFontStyleInfo StyleInfo { get; set; }
        public string Text => StyleInfo?.StyleName ?? "???";

        public override string ToString()
        {
            // Falls back to "???" only when StyleName is null.
            return StyleInfo.StyleName ?? "???";
        }
    }
    /// <summary>
    /// True only when the style's active font style equals the selected lettering's FontStyleKey. A
    /// null anywhere in the chain gives false.
    /// </summary>
    private bool IsValueChange4(CraftingFontStyle x)
    {
        return x?.StyleInfo?.ActiveFontStyle?.Equals(this.SelectedLetteringProperties.FontStyleKey) == true;
    }

    /// <summary>
    /// Uses the same test as IsValueChange4.
    /// </summary>
    private bool IsValueChange5(CraftingFontStyle x)
    {
        return x?.StyleInfo?.ActiveFontStyle?.Equals(this.SelectedLetteringProperties.FontStyleKey) == true;
    }

    /// <summary>
    /// Keeps the selected machine the same across a rebuild of the machine list, matching on MAC
    /// address. OnBeforeChange must run first, because it stores the service that OnAfterChange
    /// reads.
    /// </summary>
    private class SelectedCraftingMachineUpdater {
        private CraftingMachinesItem _oldCurrentMachine;
        private ICraftingMachinesService _craftingMachinesService;

        public void OnBeforeChange(CraftingMachinesItem currentMachine, ICraftingMachinesService craftingMachinesService) {
            _oldCurrentMachine = currentMachine;
            _craftingMachinesService = craftingMachinesService;
        }

        public void OnAfterChange(Action<CraftingMachinesItem> setSelectedCraftingMachine) {
            CraftingMachinesItem currentMachine = null;
            if (_oldCurrentMachine != null) {
                // A new list can hold new item objects, so the match is made on MacAddress rather
                // than on reference.
                currentMachine = _craftingMachinesService.Machines.Where(x => x.MacAddress == _oldCurrentMachine.MacAddress).FirstOrDefault();
            }
            // When the old machine is gone, or none was selected, the first machine in the list is
            // chosen. An empty list passes null.
            setSelectedCraftingMachine(currentMachine ?? _craftingMachinesService.Machines.FirstOrDefault());
        }
    }

    /// <summary>
    /// Adds a Wi-Fi machine built from the discovered MAC, IP and name, then returns the service's
    /// entry for that MAC. That entry can be an existing item merged with the new data, not
    /// addedMachineItem itself.
    /// </summary>
    private CraftingMachinesItem CreateSelectedCraftingMachineWithoutUpdate(string ip, string displayName, CraftingMachineSize size, M5200qAPI._MomentoInfo? info)
    {
        var updater = new SelectedCraftingMachineUpdater();
        updater.OnBeforeChange(SelectedCraftingMachine, _craftingMachinesService);

        var mac = info.Value.machine.MacAddress;
        // The MAC must be at least 5 characters long, or Substring throws. For example,
        // "AA:BB:CC:DD:EE:FF" gives "EE:FF", which becomes the access point name "momento_EEFF".
        var macEndHex = mac.Substring(mac.Length - 5);
        var addedMachineItem = new CraftingMachinesItem
        {
            mDNSName = displayName,
            LastKnownIPAddress = ip,
            MacAddress = info.Value.machine.MacAddress,
            AccessPointName = "momento_" + macEndHex.Replace(":", ""),
            ConnectionType = CraftingMachineConnectionType.wifi,
            MachineSize = size
        };
        // After the add or merge, the property change is raised so that bindings read
        // SelectedCraftingMachine again.
        _craftingMachinesService.AddOrMergeMachine(addedMachineItem);
        OnPropertyChanged(nameof(SelectedCraftingMachine));
        return _craftingMachinesService.Machines.Where(x => x.MacAddress == addedMachineItem.MacAddress).FirstOrDefault();
    }

    /// <summary>
    /// Holds the user's choices for the add-border operation. The margin is in millimetres.
    /// </summary>
    public class CraftingBorderSettings
    {
        public Color MaterialColor { get; set;}
        public double AddBorderMarginInMm { get; set; }
        public bool ExcludeHolesSwitch { get; set; }
        public bool IsAddborderGroupedToggled {  get; set; }
        public bool IsRoundCornerSelected { get; set; }
    }

    private bool P_Edit_submenu_Update_CutLine(bool isHorizontalNotVertical)
    {
        var cutOutElement = isHorizontalNotVertical == true
                                    ? ElementFactory.CreateDefaultCutLine(-20.0f, 0, 20.0f, 0) //180 left to right
                                    : ElementFactory.CreateDefaultCutLine(0, -20.0f, 0, 20.0f); //90 top to bottom
        CraftingDocument.Insert(new[] { cutOutElement }, (0.0f, 0.0f));
        return true;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Edit_submenu_Update_Cut()
    {
        // Checks whether the document has any elements at all, whether or not they are selected.
        return CraftingDocument.Elements.Count() > 0;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Edit_submenu_Update_Clear()
    {
        // True as soon as at least one object is selected.
        return CraftingDocument.SelectedObjects.Count() > 0;
    }

    private bool P_Edit_submenu_Update_Paste()
    {
        // Paste availability comes entirely from _recentFiles.
        return _recentFiles.CanPaste();
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Tool_submenu_Update_GroupTo()
    {
        // The result is also stored in CanGroupFlag, so bound state agrees with the menu. The
        // other Can...Flag checks below work the same way.
        CanGroupFlag = CraftingDocument.CanGroup();
        return CanGroupFlag;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Tool_submenu_Update_UnGroupTo()
    {
        CanUnGroupFlag = CraftingDocument.CanUngroup();
        return CanUnGroupFlag;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Tool_submenu_Update_DetachTo()
    {
        CanDetachFlag = CraftingDocument.CanDetach();
        return CanDetachFlag;
    }

    private bool P_Tool_submenu_Update_Weld()
    {
        CanWeldFlag = CraftingDocument.CanWeldSelectedPaths();
        return CanWeldFlag;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Tool_submenu_Update_Combine()
    {
        CanCombineFlag = CraftingDocument.CanCombine();
        return CanCombineFlag;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Tool_submenu_Update_Uncombine()
    {
        CanUncombineFlag = CraftingDocument.CanUncombine();
        return CanUncombineFlag;
    }

    private bool P_Tool_submenu_Update_Align()
    {
        CanAlignFlag = CraftingDocument.CanAlign();
        return CanAlignFlag;
    }

    //Ensure the menu has the latest selection details BEFORE rendering
    private bool P_Edit_submenu_Update_AddBorder()
    {
        // Gathers selected elements that can take a border: embedded SVGs and image elements whose
        // usage is neither cutting nor etch, and path elements whose type is neither cut nor
        // engrave.
        var AddBorderSelectedObjects = new List<ICraftingDocumentElement>();

        AddBorderSelectedObjects.Clear();

        // Each type test only opens its filter. An element can be added more than once, which does
        // no harm because only a non-zero count is checked.
        if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.path) == true)
        {
            AddBorderSelectedObjects.AddRange(CraftingDocument.SelectedObjects.Where(x => x is EmbeddedSvgElement embedded
                                                                                             && embedded.ContainedUsage != CraftingUsage.cutting
                                                                                             && embedded.ContainedUsage != CraftingUsage.etch));
        }

        if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.image) == true)
        {
            AddBorderSelectedObjects.AddRange(CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement image
                                                                                          && image.ContainedUsage != CraftingUsage.cutting
                                                                                          && image.ContainedUsage != CraftingUsage.etch));
        }

        if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.lettering) == true)
        {
            // The lettering branch filters on ICraftingDocumentImageElement, so it adds the same
            // kind of elements as the image branch.
            AddBorderSelectedObjects.AddRange(CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentImageElement lettering
                                                                                          && lettering.ContainedUsage != CraftingUsage.cutting
                                                                                          && lettering.ContainedUsage != CraftingUsage.etch));
        }

        if (CraftingDocument?.SelectedObjects?.Any(y => y.ElementType() == CraftingDocumentNS.CraftingElementType.path
                                                     || y.ElementType() == CraftingDocumentNS.CraftingElementType.path) == true)
        {
            AddBorderSelectedObjects.AddRange(CraftingDocument.SelectedObjects.Where(x => x is ICraftingDocumentPathElement path
                                                                                          && path.PathType != CraftingPathType.cut
                                                                                          && path.PathType != CraftingPathType.engrave));
        }

        // For example, a selection made up only of cut paths adds nothing, so the flag is false.
        IsAddBorderAvailableFlag = CraftingDocument.SelectedObjects.Count() > 0 && AddBorderSelectedObjects?.Count() > 0;
        return IsAddBorderAvailableFlag;
    }

    /// <summary>
    /// Clears the caller's variable through ref. The element it pointed to is not changed.
    /// </summary>
    private void ClearCapturedItem(ref ICraftingDocumentElement item)
    {
        item = null;
    }
}
