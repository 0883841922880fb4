/*
 * Backs a machine-management screen: it mirrors the crafting-machine list held by
 * ICraftingMachinesService into an observable collection, tracks one selected machine, and routes
 * add, rename, delete, help and firmware actions through navigation routes and popups. A tap
 * selects a machine, flags it in the list, stores it as the service's default and broadcasts a
 * refresh message. Rename and delete open their own views with the selected item as a parameter,
 * and the dialog-close command later writes the change back to the service and navigates away.
 * Firmware, language and information popups receive a deferred machine getter which, unless the
 * default machine is a wifi entry, checks the last known address by MAC and otherwise rediscovers
 * the machine over mDNS, merging the new address into the service.
 */
using Cyvarix.Crafting.Utility;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.NewConnection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using Command = Microsoft.Maui.Controls.Command;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Cyvarix.Crafting.ViewModels
{
    public class ManageMachinesViewModel : ViewModelBase, quasaBex.App.Shared.Services.INavigationParameterReceiver, INavigatedFrom
    {
        /// <summary>
        /// Derived from the service list on every read, not from the Machines collection.
        /// </summary>
        public bool IsMachineListAvailabe { get { return !CraftingMachinesListIsEmpty; } }

        private readonly IPopupService _dialogService;

        private readonly INavigationService _navigation;

        private readonly ICraftingMachinesService _craftingMachinesService;

        private readonly Services.IZeroconf _zeroconf;

        private readonly Mopups.Interfaces.IPopupNavigation _popupNavigation;

        /// <summary>
        /// Text edited in the rename dialog; filled from the selected item's DisplayName when the
        /// dialog opens and written back by RenameMachineNameOrAccessPoint.
        /// </summary>
        private string _machineName;

        public string MachineName
        {
            get => _machineName;
            set => SetProperty(ref _machineName, value);
        }

        // The address the machine had before (ManageMachines.ReceiveNavigationParameters).
        public string OldIp { get; set; }
        /// <summary>
        /// Rebuilt by GetAvailableMachines from the service list; SelectedMachineItem only flags
        /// items that are in this collection.
        /// </summary>
        public ObservableCollection<CraftingMachinesItem> Machines { get; set; }

        public ManageMachinesViewModel(IAnalytics analytics, IPopupService dialogService, ICraftingMachinesService craftingMachinesService, Services.IZeroconf zeroconf, INavigationService navigation, Mopups.Interfaces.IPopupNavigation popupNavigation) : base(analytics)
        {
            _dialogService = dialogService;
            _navigation = navigation;
            _craftingMachinesService = craftingMachinesService;
            _zeroconf = zeroconf;
            _popupNavigation = popupNavigation;
            Machines = new ObservableCollection<CraftingMachinesItem>();
        }

        /// <summary>
        /// Syncs the rename/delete button state with the current selection: enabled only when an
        /// item is selected.
        /// </summary>
        public async void InitializeAsync()
        {
            if (SelectedMachineItem == null)
            {
                IsRenameAndDeleteBtnEnabled = false;
            }
            else
            {
                IsRenameAndDeleteBtnEnabled = true;
            }
        }

        private CraftingMachinesItem _selectedMachineItem;

        public CraftingMachinesItem SelectedMachineItem
        {
            get => _selectedMachineItem;
            // Every item in Machines is updated, so only the item reference-equal to the new value
            // ends up flagged; assigning null clears the flag on all of them.
            set
            {
                SetProperty(ref _selectedMachineItem, value);
                foreach (var item in Machines)
                {
                    if (item == _selectedMachineItem)
                        item.IsSelected = true;
                    else
                        item.IsSelected = false;
                }
            }
        }

        private bool _isBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        private bool _isRenameAndDeleteBtnEnabled;

        public bool IsRenameAndDeleteBtnEnabled
        {
            get { return _isRenameAndDeleteBtnEnabled; }
            set { SetProperty(ref _isRenameAndDeleteBtnEnabled, value); }
        }

        #region Command

        /// <summary>
        /// Each of these expression-bodied command properties returns a new command instance on
        /// every read.
        /// </summary>
        public ICommand CloseManageMachinesCommand => new Command(() =>
        {
            OnCloseManageMachines();
        });

        public ICommand SelectLanguageCommand => new AsyncRelayCommand(() => SelectLanguageClicked());

        public ICommand AddNewMachineCommand => new AsyncRelayCommand(() => OnAddNewMachine());

        public ICommand RenameMachineCommand => new Command(() =>
        {
            OnRenameMachine();
        });

        public ICommand DeleteMachineCommand => new Command(() =>
        {
            OnDeleteMachine();
        });

        public ICommand ApplyManageMachinesCommand => new Command(() =>
        {
            OnApplyManageMachines();
        });

        /// <summary>
        /// Items that are not CraftingMachinesItem arrive as null through the cast.
        /// </summary>
        public ICommand MachineItemTappedCmd => new Command((machineItem) =>
        {
            OnMachineItemTapped(machineItem as CraftingMachinesItem);
        });

        public ICommand MachineNameEditCompleted => new Command(OnMachineNameEditCompleted);

        /// <summary>
        /// Strips trailing carriage returns, line feeds and Unicode line separators that a
        /// multi-line editor can leave, e.g. "Cutter\r\n" becomes "Cutter"; a null name stays null.
        /// </summary>
        private void OnMachineNameEditCompleted()
        {
            MachineName = MachineName?.TrimEnd('\r', '\n', '\u2028');
        }

        public ICommand MachineInformationCommand => new AsyncRelayCommand(() => MachineInformationClicked());

        public ICommand FirmwareUpdateCommand => new AsyncRelayCommand(() => FirmwareUpdateClicked());

        /// <summary>
        /// The order matters: selection and button state are set locally, the default is persisted
        /// in the service, and only then is the string message sent so that listeners read the
        /// updated default.
        /// </summary>
        private void OnMachineItemTapped(CraftingMachinesItem machineItem)
        {
            SelectedMachineItem = machineItem;
            _craftingMachinesService.SetDefaultMachine(machineItem);
            IsRenameAndDeleteBtnEnabled = true;
            WeakReferenceMessenger.Default.Send<string>("RefreshMachineSelection");
        }



        /// <summary>
        /// Each read takes a fresh list snapshot of the service's machines.
        /// </summary>
        public ICollection<CraftingMachinesItem> CraftingMachineItems
        {
            get { return _craftingMachinesService.Machines.ToList(); }
        }

        public CraftingMachinesItem SelectedCraftingMachine
        {
            // Resolution order: the first machine flagged IsDefault, otherwise the first machine,
            // otherwise null for an empty list. For [A, B(default), C] the result is B; for [A, B]
            // with no default it is A.
            get
            {
                if (CraftingMachineItems.Count() == 0)
                    return null;
                else
                {
                    foreach (var machine in CraftingMachineItems.Where(x => x.IsDefault))
                    {
                        return machine;
                    }
                    return CraftingMachineItems.First();
                }
            }
        }

        /// <summary>
        /// First probes the stored last-known address and accepts it only if the reported MAC
        /// matches the stored one. If that fails, it searches over mDNS. The flag decides what
        /// happens when both fail: true returns null, false returns the stored item with its old
        /// address.
        /// </summary>
        private async Task<CraftingMachinesItem> VerifyCraftingProjectSendMachine(bool returnNullIfCannotConnect)
        {
            var machine = SelectedCraftingMachine;
            if (machine is null)
            {
                return null;
            }

            var mac = await Cutter.ReachableDevices.CheckHostIsCyreRaMachine(machine.LastKnownIPAddress, true);
            if (mac is not null && mac.Value.MacAddress == machine.MacAddress)
            {
                return machine;
            }

            var machine2 = await ResolveMachine_mDNS(machine);

            if (returnNullIfCannotConnect)
            {
                return machine2;
            }
            else
            {
                return machine2 ?? machine;
            }
        }
        /// <summary>
        /// Browses the given service type, probes each discovered host in the order returned, and
        /// takes the first whose MAC matches the machine. That host's address, display name and
        /// size are merged into the service through UpdateCraftingDevice. A failed browse or no
        /// match returns null.
        /// </summary>
        private async Task<CraftingMachinesItem> ResolveMachine_mDNS(CraftingMachinesItem machine)
        {
            var serviceType = "_momento-cutter._tcp.local.";
            var resolved = await _zeroconf.ResolveAsync(serviceType);
            if (resolved.Status == Services.ZeroconfStatus.failed)
            {
                return null;
            }
            foreach (var service in resolved.Services)
            {
                var ip = service.ip;
                var displayName = service.displayName;

                var mac = await Cutter.ReachableDevices.CheckHostIsCyreRaMachine(ip, true);
                if (mac is not null && mac.Value.MacAddress == machine.MacAddress)
                {
                    return UpdateCraftingDevice(ip, displayName, mac.Value.MachineSize, machine);
                }
            }
            return null;
        }

        public async Task FirmwareUpdateClicked()
        {
            // Repeated taps that ClickHandler reports as a double click are dropped before any
            // popup opens.
            if (Utility.ClickHandler.Instance.IsDoubleClick())
                return;

            // A wifi default machine is captured at once. In every other case, including no
            // machine, the getter defers verification until the popup calls it, and falls back to
            // the stored item when the machine cannot be reached.
            Func<Task<CraftingMachinesItem>> machineGetter;
            if (SelectedCraftingMachine is not null and { ConnectionType: Services.CraftingMachineConnectionType.wifi })
            {
                var item = SelectedCraftingMachine;
                machineGetter = () => Task.FromResult(item);
            }
            else
            {
                machineGetter = () => VerifyCraftingProjectSendMachine(returnNullIfCannotConnect: false);
            }
            var arguments = new Dictionary<string, object>
            {
                { "MachineGetter", machineGetter}
            };
            // CloseFirmwarePopupActions is handed over as the callback the popup uses to close
            // itself.
            await _popupNavigation.PushAsync(new CraftingFirmwareUpdatePopup(arguments, CloseFirmwarePopupActions));
        }
        

        public async Task MachineInformationClicked()
        {
            if (Utility.ClickHandler.Instance.IsDoubleClick())
                return;

            // IsBusy stays true through the fixed 500 ms pause and the awaited popup, so the busy
            // indicator covers the whole time the popup is open.
            IsBusy = true;
            await Task.Delay(500);

            Func<Task<CraftingMachinesItem>> machineGetter;
            if (SelectedCraftingMachine is not null and { ConnectionType : Services.CraftingMachineConnectionType.wifi})
            {
                var item = SelectedCraftingMachine;
                machineGetter = () => Task.FromResult(item);
            }
            else
            {
                machineGetter = () => VerifyCraftingProjectSendMachine(returnNullIfCannotConnect: false);
            }
            var parameters = new Dictionary<string, object>
            {
                { "MachineGetter", machineGetter}
            };
            var result = await CraftingMachineInformationPopupViewModel.GenerateVM().GeneratePopup(parameters);

            IsBusy = false;
        }

        /// <summary>
        /// The command parameter must be a boxed int; any other value fails the cast when the
        /// command runs.
        /// </summary>
        public ICommand CloseRenameDialogCmd => new Command((obj) => OnDialogClose((int)obj));

        /// <summary>
        /// Codes 0 and -1 only close the dialog, 1 applies the typed name first, and 2 deletes the
        /// selected machine first. Every code returns early when nothing is selected, and other
        /// values do nothing.
        /// </summary>
        private async void OnDialogClose(int obj)
        {
            if (obj == 0)
            {
                if (SelectedMachineItem == null)
                    return;
                try
                {
                    await DismissPopup();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Crafting - manage machines Rename dialog Exception: " + ex.Message);
                }
            }
            if (obj == -1)
            {
                if (SelectedMachineItem == null)
                    return;
                try
                {
                    await DismissPopup();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Crafting - manage machines Rename dialog Exception: " + ex.Message);
                }
            }
            if (obj == 1)
            {
                if (SelectedMachineItem == null)
                    return;
                // The rename is written to the service before the page closes, so the list
                // reflects it on return.
                RenameMachineNameOrAccessPoint();
                await DismissPopup();
            }
            if (obj == 2)
            {
                if (SelectedMachineItem == null)
                    return;
                DeleteSelectedMachine();
                try
                {
                    await DismissPopup();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Crafting - manage machines Rename dialog Exception: " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Runs on the main thread because it reads and changes the Shell navigation stack. It
        /// steps back only when no DeleteMachineConfirmationView is in the stack; the 100 ms pause
        /// gives the navigation time to settle. Exceptions, including Last() on an empty stack, are
        /// logged and swallowed.
        /// </summary>
        private async Task DismissPopup()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {

                try
                {
                    var navigationStack = Shell.Current.Navigation.NavigationStack.ToList();
                    var currentPage = Shell.Current.Navigation.NavigationStack.Last();
                    var checkPage = navigationStack.Any(page => page?.GetType() == typeof(DeleteMachineConfirmationView));
                    var CraftingCanvasView = navigationStack.Any(page => page?.GetType() == typeof(CraftingMachineCanvasPage));

                    if (checkPage == false)
                    {
                        await _navigation.NavigateBackAsync();
                    }

                    await Task.Delay(100);
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("Crafting PopupNavigation.PopAsync (OnManageMachine SelectLanguageClicked) : " + ex.Message);
                }

                });            
        }

        /// <summary>
        /// Navigating to ".." goes back one level; the call is not awaited.
        /// </summary>
        private void OnCloseManageMachines()
        {
            _navigation.NavigateAsync("..");
        }

        /// <summary>
        /// A NavigationInProgress true/false pair is sent around the back-then-forward sequence so
        /// listeners can react to the transition. The 100 ms pause separates the pop from the push
        /// of the NewConnection route.
        /// </summary>
        private async Task OnAddNewMachine()

        {
            if (Utility.ClickHandler.Instance.IsDoubleClick())
                return;
            try
            {
                WeakReferenceMessenger.Default.Send<NavigationMessage>(new NavigationMessage() { NavigationInProgress = true });

                await MainThread.InvokeOnMainThreadAsync(async () => 
                { 
                    await _navigation.NavigateBackAsync();

                    await Task.Delay(100);

                    await _navigation.NavigateAsync("NewConnection");

                    WeakReferenceMessenger.Default.Send<NavigationMessage>(new NavigationMessage() { NavigationInProgress = false });
                });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Crafting PopupNavigation.PopAsync (OnManageMachine SelectLanguageClicked) : " + ex.Message);
            }
        }

        public bool CraftingMachinesListIsEmpty
        {
            // A null service list counts as empty.
            get
            {
                if (_craftingMachinesService.Machines == null)
                    return true;
                return _craftingMachinesService.Machines.Count() == 0;
            }
        }

        public async Task SelectLanguageClicked()
        {

            if (Utility.ClickHandler.Instance.IsDoubleClick())
                return;

            Func<Task<CraftingMachinesItem>> machineGetter;
            if (SelectedCraftingMachine is not null and { ConnectionType: Services.CraftingMachineConnectionType.wifi })
            {
                var item = SelectedCraftingMachine;
                machineGetter = () => Task.FromResult(item);
            }
            else
            {
                machineGetter = () => VerifyCraftingProjectSendMachine(returnNullIfCannotConnect: false);
            }
            // Besides the machine getter, the popup receives the key naming which firmware setting
            // it edits.
            var arguments = new Dictionary<string, object>
            {
                { "MachineGetter", machineGetter },
                { "FirmwareLanguageKey", "Language" }
            };
            await _popupNavigation.PushAsync(new CraftingMachineLanguagePopup(arguments, CloseFirmwarePopupActions));
        }

        /// <summary>
        /// The buttons are disabled before navigating so they cannot be tapped twice; the selected
        /// item goes to the rename view as a navigation parameter. NavigateAsync is not awaited.
        /// </summary>
        private void OnRenameMachine()
        {
            if (SelectedMachineItem == null)
                return;
            IsRenameAndDeleteBtnEnabled = false;
            var parameters = new Dictionary<string, object>()
            {
                    { "SelectedMachineItem", SelectedMachineItem }
            };
            _navigation.NavigateAsync("RenameMachineView", parameters);
        }

        private void OnDeleteMachine()
        {
            if (SelectedMachineItem == null)
                return;
            IsRenameAndDeleteBtnEnabled = false;
            var parameters = new Dictionary<string, object>()
            {
                    { "SelectedMachineItem", SelectedMachineItem }
            };
            _navigation.NavigateAsync("DeleteMachineConfirmationView", parameters);
        }


        private void OnApplyManageMachines()
        {
            _navigation.NavigateAsync("..");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clearing Machines first means the null assignment flags nothing. Items already marked
        /// IsSelected become the selection as they are added; if several are marked, the later one
        /// wins, because the setter unflags the items added before it. Which message is sent
        /// depends on whether a CraftingProjectForQuilt page is in the navigation stack.
        /// </summary>
        public void GetAvailableMachines()
        {
            Machines?.Clear();
            SelectedMachineItem = null;
            IsRenameAndDeleteBtnEnabled = false;
            var machines = _craftingMachinesService.Machines;
            if (machines != null && machines.Any())
            {
                foreach (var item in machines)
                {
                    if (item.IsSelected)
                    {
                        SelectedMachineItem = item;
                        IsRenameAndDeleteBtnEnabled = true;
                    }
                    Machines.Add(item);
                }
            }
            var navigationStack = Shell.Current.Navigation.NavigationStack.ToList();
            var checkPage = navigationStack.Any(page => page?.GetType() == typeof(Views.CraftingProjectForQuilt));

            if (!checkPage)
            {
                MessagingCenter.Send<object, bool>(this, "DeviceListUpdated", true);
            }
            else
            {
                MessagingCenter.Send<object, bool>(this, "DeviceListUpdatedForQuilt", true);
            }

            OnPropertyChanged(nameof(CraftingMachinesListIsEmpty));
        }

        /// <summary>
        /// Requires a non-null SelectedMachineItem, which every caller checks. An empty typed name
        /// leaves the machine unchanged. A machine without a MachineName gets the text as its
        /// AccessPointName instead, and the edited item is then stored with ReplaceMachine.
        /// </summary>
        private void RenameMachineNameOrAccessPoint()
        {
            if (string.IsNullOrEmpty(MachineName))
            {
                return;
            }
            if (string.IsNullOrEmpty(SelectedMachineItem.MachineName))
            {
                SelectedMachineItem.AccessPointName = MachineName;
            }
            else
            {
                SelectedMachineItem.MachineName = MachineName;
            }
            _craftingMachinesService.ReplaceMachine(SelectedMachineItem);
        }

        private void DeleteSelectedMachine()
        {
            if (SelectedMachineItem == null)
                return;
            _craftingMachinesService.DeleteMachine(SelectedMachineItem);
        }

        #endregion
        /// <summary>
        /// Closing is never refused.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }
        /// <summary>
        /// Prefills the editor with the passed machine's DisplayName; without the parameter,
        /// selection and name stay as they are.
        /// </summary>
        public void OnDialogOpened(Dictionary<string, object> parameters)
        {
            if (parameters.TryGetValue("SelectedMachineItem", out CraftingMachinesItem selectedMachineItem))
            {
                SelectedMachineItem = selectedMachineItem;
                MachineName = SelectedMachineItem.DisplayName;
            }
        }
        public void OnDialogClosed()
        {

        }


        #region Help Mode

        private bool _IsInHelpMode;
        /// <summary>
        /// The two help-button colors are derived from this flag, so their change notifications are
        /// raised here as well.
        /// </summary>
        public bool IsInHelpMode
        {
            get => _IsInHelpMode;

            set
            {
                SetProperty(ref _IsInHelpMode, value);
                RaisePropertyChanged(nameof(HelpButtonBackgroundColor));
                RaisePropertyChanged(nameof(HelpButtonIconColor));
            }
        }

        public ICommand ToggleHelpMode => new Command(() => OnToggleHelpMode());

        /// <summary>
        /// Flipping the mode also updates the rename/delete button state.
        /// </summary>
        private void OnToggleHelpMode()
        {
            IsInHelpMode = !IsInHelpMode;
            BumpEnabledButtons();
        }

        public Color HelpButtonBackgroundColor
            => IsInHelpMode
                ? AppColors.EmbroideryMenuButtonIconColor
                : AppColors.GetColor("PanelBackground");

        public Color HelpButtonIconColor
            => IsInHelpMode
                ? AppColors.EmbroideryMenuButtonActiveIconColor
                : AppColors.PrimaryTextColor;

        /// <summary>
        /// The command can run only while help mode is on.
        /// </summary>
        public ICommand HelpCommand => new Command(async (object helpViewID) =>
                        await OnHelp(helpViewID), canExecute: (_) => this.IsInHelpMode);

        /// <summary>
        /// Accepts either a HelpView.ID, passed on as its enum name, or a raw string ID; other
        /// parameter types are ignored. Help mode is switched off once the help has been shown.
        /// </summary>
        private async Task OnHelp(object helpViewID)
        {
            if (Utility.ClickHandler.Instance.IsDoubleClick())
                return;

            switch (helpViewID)
            {
                case HelpView.ID id:
                    {
                        await ShowHelp(id.ToString());
                        IsInHelpMode = false;
                        break;
                    }
                case string s:
                    {
                        await ShowHelp(s);
                        IsInHelpMode = false;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// The sentinel ID toggles help mode instead of opening the help dialog; when called from
        /// OnHelp the mode flips from on to off, and OnHelp then sets it off again. Any other value
        /// goes to the HelpButtonDialog route under the dialog's URL key.
        /// </summary>
        private async Task ShowHelp(string sid3)
        {
            ///Cancel Help Mode ////
            if (sid3 == "not_a_helpid_toggle_help_mode")
            {
                OnToggleHelpMode();
                return;
            }
            var parameters = new Dictionary<string, object>()
            {
                { HelpButtonDialogViewModel.IdUrlKey, sid3 }
            };

            await _navigation.NavigateAsync("HelpButtonDialog", parameters);
        }

        #endregion

        /// <summary>
        /// Same prefill as OnDialogOpened, for the case where the view model is reached by
        /// navigation.
        /// </summary>
        public async Task OnNavigatedTo(Dictionary<string, object> parameters)
        {
            if (parameters.TryGetValue("SelectedMachineItem", out CraftingMachinesItem selectedMachineItem))
            {
                SelectedMachineItem = selectedMachineItem;
                MachineName = SelectedMachineItem.DisplayName;
            }
        }

        public async Task OnNavigatedFrom(quasaBex.App.Shared.Services.NavigationType navigationType)
        {
            if (Machines != null)
            {
                var machines = Machines.ToList();
            }
        }

        /// <summary>
        /// Keeps the selected machine across a list change: OnBeforeChange must run first to
        /// capture the old machine and the service. OnAfterChange then finds the same MAC in the
        /// updated list, falls back to the first machine, and passes null to the callback when the
        /// list is empty.
        /// </summary>
        private class SelectedCraftingMachineUpdater
        {
            CraftingMachinesItem _oldCurrentMachine;
            ICraftingMachinesService _craftingMachinesService;

            public void OnBeforeChange(CraftingMachinesItem currentMachine, ICraftingMachinesService craftingMachinesService)
            {
                _oldCurrentMachine = currentMachine;
                _craftingMachinesService = craftingMachinesService;
            }

            public void OnAfterChange(Action<CraftingMachinesItem> setSelectedCraftingMachine)
            {
                CraftingMachinesItem craftingMachine = null;
                if (_oldCurrentMachine is not null)
                {
                    craftingMachine = _craftingMachinesService.Machines
                                .Where(x => x.MacAddress == _oldCurrentMachine.MacAddress)
                                .FirstOrDefault();
                }
                setSelectedCraftingMachine.Invoke((craftingMachine) ?? _craftingMachinesService.Machines.FirstOrDefault());
            }
        }


        /// <summary>
        /// The topmost popup is popped whichever option the popup reports.
        /// </summary>
        public async void CloseFirmwarePopupActions((Utility.AppEnums.FirmwarePopupOtions option, Dictionary<string, object> dict) actionParams)
        {
            await _popupNavigation.PopAsync();
            switch (actionParams.option)
            {
                case Utility.AppEnums.FirmwarePopupOtions.SaveFilterSettings:
                    {
                        break;
                    }
                case Utility.AppEnums.FirmwarePopupOtions.Update:
                    {
                        break;
                    }
                case Utility.AppEnums.FirmwarePopupOtions.Cancel:
                    {
                        break;
                    }
                case Utility.AppEnums.FirmwarePopupOtions.CopyFilterSettingsFromDevice:
                    {
                        break;
                    }
            }
        }



        /// <summary>
        /// In help mode the rename and delete buttons are enabled regardless of selection;
        /// otherwise they are enabled only while a machine is selected.
        /// </summary>
        private void BumpEnabledButtons()
        {
            ///// Rename and delete machines /////
            if (IsInHelpMode)
            {
                IsRenameAndDeleteBtnEnabled = true;
            }
            else
            {
                if (SelectedMachineItem != null)
                {
                    IsRenameAndDeleteBtnEnabled = true;
                }
                else
                {
                    IsRenameAndDeleteBtnEnabled = false;
                }
            }
        }

        /// <summary>
        /// Builds a wifi entry from the discovered address and merges it by MAC into the service,
        /// then notifies that SelectedCraftingMachine may have changed. The returned item is the
        /// entry the service now holds for that MAC, or null if it holds none.
        /// </summary>
        private CraftingMachinesItem UpdateCraftingDevice(string ip, string displayName, CraftingMachineSize size, CraftingMachinesItem machine)
        {
            var selectedCraftingMachineUpdater = new SelectedCraftingMachineUpdater();
            selectedCraftingMachineUpdater.OnBeforeChange(SelectedCraftingMachine, _craftingMachinesService);

            var mac = machine.MacAddress;
            // The access point name is the fixed prefix plus the last two MAC octets without
            // colons: for "AA:BB:CC:DD:EE:FF", Substring takes "EE:FF" and the result ends in
            // "EEFF". A MAC shorter than five characters makes Substring throw.
            var craftingMachinesItem = new CraftingMachinesItem()
            {
                mDNSName = displayName,
                LastKnownIPAddress = ip,
                MacAddress = machine.MacAddress,
                AccessPointName = $"momento_{mac.Substring(mac.Length - 5).Replace(":", "")}",
                ConnectionType = Services.CraftingMachineConnectionType.wifi,
                MachineSize = size
            };

            var added = _craftingMachinesService.AddOrMergeMachine(craftingMachinesItem);

            OnPropertyChanged(nameof(SelectedCraftingMachine));

            var item = _craftingMachinesService.Machines.Where(x => x.MacAddress == craftingMachinesItem.MacAddress)
                .FirstOrDefault();

            return item;
        }
    }
}
