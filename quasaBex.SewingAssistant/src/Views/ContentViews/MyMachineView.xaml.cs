/*
 * Code-behind for a machine home view that turns user taps into events for a host page, opens a
 * bottom sheet of machine options on compact screens, and computes coach-mark positions for a
 * walkthrough. CalculateCoachMarkPositions stores coordinates in fields and then raises
 * MyMachineViewSizeChanged. The host later calls TriggerCoachMarkIndexChangedEvent with a step
 * index, and that method reads those fields, so they stay at zero until the calculation has run.
 * Help actions are told apart by comparing their text with localized titles from SAII18n.
 */
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Services;
using System;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Utility;
using quasaBex.SewingAssistant.Converters;
using quasaBex.App.Shared.Services;
using quasaBex.App.Shared.Views.Controls;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class MyMachineView : ContentView
{
    private readonly MachineViewModel _machineViewModel;

    /// <summary>
    /// Holds the sheet from the latest compact More tap. It is null until the first such tap and is
    /// replaced on each later one.
    /// </summary>
    private MoreMachineBottomSheet moreMachineBottomSheet;
    /// <summary>
    /// Suffix for generated label AutomationIds. It starts at 1 and only grows.
    /// </summary>
    private int actionIndex = 1;
    private readonly SAII18n _sAI18N;
    private readonly IWalkthroughPreference _walkthroughPreference;

    public event EventHandler<EventArgs> FAQSelected;
    public event EventHandler<EventArgs> PdfSelected;
    public event EventHandler<EventArgs> DesignBookletSelected;
    public event EventHandler<EventArgs> LearningCenterTapped;
    public event EventHandler<EventArgs> DeleteMachine;
    public event EventHandler<EventArgs> ProuductPageTapped;
    public event EventHandler<EventArgs> MoreMachineTapped;
    public event EventHandler<EventArgs> NewUserTapped;
    public event EventHandler<MyMachineCoachMarkIndexChangedEventArgs> MyMachineCoachMarkIndexChanged;
    public event EventHandler<EventArgs> MyMachineViewSizeChanged;

    public int previousCoachMarkIndex = -1;
    /// <summary>
    /// Filled by CalculateCoachMarkPositions and read by TriggerCoachMarkIndexChangedEvent. Each
    /// field is 0 until the calculation has run.
    /// </summary>
    private double learningCenterY, newUserY, deleteY, deleteX, tipsX, tipsY, learningCenterX, newUserX;
    private int offset = 0;
    private bool isEnabledCoachMark;


    public MyMachineView(MachineViewModel machineViewModel, SAII18n sAI18N, IWalkthroughPreference walkthroughPreference)
    {
        InitializeComponent();
        _machineViewModel = machineViewModel;
        _sAI18N = sAI18N;
        _walkthroughPreference = walkthroughPreference;
        BindingContext = machineViewModel;
        // The home view event is raised only when a machine is already selected.
        if (_machineViewModel is not null && _machineViewModel.SelectedMachine is not null)
        {
            machineViewModel.TriggerHomeViewEvent(_machineViewModel.SelectedMachine.Name);
        }
    }

    /// <summary>
    /// Returns at once when the MyMachineWalkthrough preference is true. Otherwise it waits one
    /// second before reading element bounds.
    /// </summary>
    private async void CalculateCoachMarkPositions(object sender, EventArgs e)
    {
        if(_walkthroughPreference.MyMachineWalkthrough) return;
        await Task.Delay(1000);
        double scrollViewHeight = scrollView.Height;
        var orientation = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo.Orientation;

        // Subtracting the scroll view height can make Y negative. For example, with a height of
        // 700, an element at 300 gives -400 and one at 900 gives 200. The sign is passed on as a
        // flag for steps 4 and 5.
        newUserY = setupWizard.Bounds.Y - scrollViewHeight;
        newUserX = DisplayUtility.ViewportSize == ViewportSize.Compact ? 0 : setupWizard.Width / 2;

        deleteY = machineCrad.Bounds.Y + 32;
        tipsY = helpGrid.Bounds.Top - scrollViewHeight;

        // Three layouts are handled: compact, portrait on a non-desktop device, and all others. In
        // the compact layout, deleteY is rebuilt from the centre of the delete border plus 10
        // instead of the default +32.
        if (DisplayUtility.ViewportSize == ViewportSize.Compact)
        {
            deleteY = machineCrad.Bounds.Y + deleteMachineBorder.Bounds.Center.Y + 10;
            deleteX = machineCrad.Bounds.Width / 2 - CoachMark.ContentWidth / 2 - 2;
            learningCenterX = 0;
            learningCenterY = learningCenter.Bounds.Top - scrollViewHeight;
        }
        else if (orientation == Microsoft.Maui.Devices.DisplayOrientation.Portrait && Microsoft.Maui.Devices.DeviceInfo.Idiom != Microsoft.Maui.Devices.DeviceIdiom.Desktop)
        {
            // For example, a learning-center centre X of 400 puts all three coach marks at X 240.
            // In this branch tipsY keeps its scroll-relative value.
            newUserX = tipsX = learningCenterX = learningCenter.Bounds.Center.X - 160;
            learningCenterY = learningCenter.Bounds.Bottom;

            deleteY += 15;
            deleteX = deleteMachineBorder.Bounds.Right - CoachMark.ContentWidth;
        }
        else
        {
            learningCenterX = learningCenter.Bounds.Right;
            learningCenterY = learningCenter.Bounds.Y - 170;
            tipsX = helpGrid.Bounds.X - CoachMark.ContentWidth - 16;
            deleteX = machineCrad.Bounds.Right - 60;
            // Because tipsY is 0 here, step 5 always reports false for its flag in this layout.
            tipsY = 0;
        }

        MyMachineViewSizeChanged?.Invoke(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// Only indexes 3 to 6 raise the event; any other index raises nothing. The flag is false for
    /// step 3, Y &lt; 0 for steps 4 and 5 (a learningCenterY of -120 gives true), and true for step
    /// 6.
    /// </summary>
    public void TriggerCoachMarkIndexChangedEvent(int index)
    {
        if (index == 3)
        {
            MyMachineCoachMarkIndexChanged?.Invoke(this, new MyMachineCoachMarkIndexChangedEventArgs(deleteX, deleteY, false));
        }
        if (index == 4)
        {
            MyMachineCoachMarkIndexChanged?.Invoke(this, new MyMachineCoachMarkIndexChangedEventArgs(learningCenterX, learningCenterY, learningCenterY < 0));
        }
        if (index == 5)
        {
            MyMachineCoachMarkIndexChanged?.Invoke(this, new MyMachineCoachMarkIndexChangedEventArgs(tipsX, tipsY, tipsY < 0));
        }
        if (index == 6)
        {
            MyMachineCoachMarkIndexChanged?.Invoke(this, new MyMachineCoachMarkIndexChangedEventArgs(newUserX, newUserY, true));
        }
    }

    /// <summary>
    /// Gives labels that have no AutomationId the IDs lblhelp1, lblhelp2 and so on, in load order.
    /// Labels that already have an ID keep it and do not advance the counter.
    /// </summary>
    private void LabelAction_Loaded(object sender, EventArgs e)
    {
        if (sender is Label lbl && lbl.AutomationId is null)
        {
            lbl.AutomationId = "lblhelp" + actionIndex.ToString();
            actionIndex++;
        }
    }
    /// <summary>
    /// The action text must exactly equal one of four localized titles. A null parameter, an empty
    /// action or a non-matching text raises nothing.
    /// </summary>
    private void HelpActions_Tapped(object sender, TappedEventArgs e)
    {
        var action = e.Parameter as MachineAction;
        if (!string.IsNullOrEmpty(action?.Action))
        {
            if (action.Action == _sAI18N.GetString(LanguageKeys.sewing_assistant_tips_and_tricks_title))
            {
                FAQSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        if (!string.IsNullOrEmpty(action?.Action))
        {
            if (action.Action == _sAI18N.GetString(LanguageKeys.sewing_assistant_help_user_manual_title))
            {
                PdfSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        if (!string.IsNullOrEmpty(action?.Action))
        {
            if (action.Action == _sAI18N.GetString(LanguageKeys.sewing_assistant_help_product_page_title))
            {
                ProuductPageTapped?.Invoke(this, EventArgs.Empty);
            }
        }

        if (!string.IsNullOrEmpty(action?.Action))
        {
            if (action.Action == _sAI18N.GetString(LanguageKeys.sewing_assistant_design_booklet))
            {
                DesignBookletSelected?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void More_Button_Tapped(object sender, TappedEventArgs e)
    {
        var viewportSize = DisplayUtility.ViewportSize;

        if (viewportSize.Equals(ViewportSize.Compact))
        {
            // A new sheet is created on every tap. Its delete handler is attached after ShowAsync
            // has been called without awaiting it.
            moreMachineBottomSheet = new MoreMachineBottomSheet
            {
                SelectedMachine = _machineViewModel.SelectedMachine,
            };
            moreMachineBottomSheet.ShowAsync(true);
            moreMachineBottomSheet.DeleteMachine += async (object sender, EventArgs args) =>
            {
                // The host is told first, then the sheet held in the field is dismissed.
                DeleteMachine?.Invoke(this, EventArgs.Empty);
                await moreMachineBottomSheet.DismissAsync(true);
            };
        }
        else
        {
            // On larger viewports no sheet is created here; the host handles the tap.
            MoreMachineTapped?.Invoke(this, EventArgs.Empty);
        }
    }

    public bool IsMoreMachineBottomSheetLoaded()
    {
        return moreMachineBottomSheet is not null && moreMachineBottomSheet.IsLoaded;
    }
    public void DismissMoreMachineBottomSheet()
    {
        // Does nothing if no sheet has been created yet. The dismissal is not awaited.
        moreMachineBottomSheet?.DismissAsync(true);
    }

    private void LearningCenter_Tapped(object sender, TappedEventArgs e)
    {
        LearningCenterTapped?.Invoke(this, EventArgs.Empty);
        // LearningCenterTapped is always raised first. Then one of three view model events is
        // chosen by the manufacturer string. A null or unlisted manufacturer triggers none of
        // them.
        switch (_machineViewModel.SelectedMachine?.Manufacturer)
        {
            case "Singer":
                _machineViewModel.TriggerLearningCenterViewEvent(_machineViewModel.SelectedMachine.Name);
                break;

            case "Husqvarna Viking":
                _machineViewModel.TriggerJoyOsViewEvent(_machineViewModel.SelectedMachine.Name);
                break;
            case "Pfaff":
                _machineViewModel.TriggerCreatorCueViewEvent(_machineViewModel.SelectedMachine.Name);
                break;
            default:
                break;
        }
        return;
    }

    private void newUserWizard_Tapped(object sender, TappedEventArgs e)
    {
        // On compact viewports the tap raises no event.
        if (DisplayUtility.ViewportSize != ViewportSize.Compact)
        {
            NewUserTapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
