/*
 * Code-behind for a page bound to an injected view model that gives tutorial images, labels and
 * video containers numbered automation ids as they load, using one counter per element kind. On
 * appearing it forces portrait orientation. The back button pops to the root page, while the
 * hardware back removes the top Shell page itself.
 */
using quasaBex.SewingAssistant.Services;
using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views;

public partial class QRMachineSelectionPage : BasePage
{
    /// <summary>
    /// Counters start at 1 and live as long as the page, so ids follow load order: ImgTutorial1,
    /// ImgTutorial2, and so on.
    /// </summary>
    private int imgIndex = 1;
    private int lblIndex = 1;
    private int videoDetailsBorderIndex = 1;
    private int videoDetailsGridIndex = 1;
    private int videoOuterBorderIndex = 1;


    public QRMachineSelectionPage(QRMachineSelectionViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    private async void OnBackBtnClicked(object sender, EventArgs e)
    {
        await Navigation.PopToRootAsync();
    }

    private void SetImgTutorialAutomationId(object sender, EventArgs e)
    {
        var img = (Image)sender;
        // An element that already has an id keeps it, and the counter does not advance.
        if (img.AutomationId == null)
        {
            img.AutomationId = "ImgTutorial" + imgIndex;
            imgIndex++;
        }

    }

    private void SetlblTutorialAutomationId(object sender, EventArgs e)
    {
        var lbl = (Label)sender;
        if (lbl.AutomationId == null)
        {
            lbl.AutomationId = "lblTutorial" + lblIndex;
            lblIndex++;
        }

    }

    protected override bool OnBackButtonPressed()
    {
        var navigationStack = Shell.Current.Navigation.NavigationStack;
        Shell.Current.Navigation.RemovePage(navigationStack.Last());
        // Returning true marks the press as handled, so the default back navigation does not also
        // run.
        return true;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var screenHelper = new MauiDeviceOrientationService();
        screenHelper.SetOrientationPortrait();
    }

    private void Video_Details_Border_Loaded(object sender, EventArgs e)
    {
        var brd = (Border)sender;
        if (brd.AutomationId == null)
        {
            // The postfix increment uses the current value first: the first border gets suffix 1
            // and the counter moves to 2.
            brd.AutomationId = "videoDetailsBoder" + videoDetailsBorderIndex++;
        }
    }
    private void Video_Details_Grid_Loaded(object sender, EventArgs e)
    {
        var brd = (Grid)sender;
        if (brd.AutomationId == null)
        {
            brd.AutomationId = "videoDetailsBoder" + videoDetailsGridIndex++;
        }
    }

    private void Video_Outer_Border_Loaded(object sender, EventArgs e)
    {
        var brd = (Border)sender;
        if (brd.AutomationId == null)
        {
            brd.AutomationId = "videoDetailsBoder" + videoOuterBorderIndex++;
        }
    }
}
