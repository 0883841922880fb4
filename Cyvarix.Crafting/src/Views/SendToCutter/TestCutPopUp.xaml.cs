/*
 * Shows a popup with four corner tiles (TopLeft, TopRight, BottomLeft, BottomRight) and lets the
 * user pick one. The chosen tile's name is stored in the view model's selectedLabel. Each tile is
 * a frame with a suffix F plus a label, and selection is shown by giving that frame the pressed
 * background and its label a highlight text colour. OnAppearing resets the choice to TopLeft, and
 * the tap handler then moves it. Both write through ViewModel, so SetViewModel (or the
 * BindingContext) must hold a TestCutPopUpViewModel before the popup appears.
 */
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views.SendToCutter;

public partial class TestCutPopUp : Mopups.Pages.PopupPage, Mopups.PreBaked.Interfaces.IGenericViewModel<TestCutPopUpViewModel>
{
    /// <summary>
    /// Read only in OnAppearing, so a theme change while the popup is open is not picked up until
    /// it appears again.
    /// </summary>
    private bool isUIInDarkMode;
    
    public TestCutPopUp()
    {
        InitializeComponent();
    }

   

    /// <summary>
    /// Runs on every appearance, so reopening the same page instance drops any earlier pick and
    /// selects TopLeft again, matching the TopLeft case of the tap handler.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        isUIInDarkMode = Application.Current.RequestedTheme == AppTheme.Dark;
        TopLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonPressedBackground;
        TopRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
        BottomLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
        BottomRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;


        // In dark mode the highlighted label uses black rather than the accent colour, presumably
        // to contrast with the pressed background.
        TopLeft.TextColor = isUIInDarkMode
                                               ? Colors.Black
                                               : quasaBex.App.Shared.Models.AppColors.AccentTextColor;
        TopRight.TextColor = AppColors.PrimaryTextColor;
        BottomLeft.TextColor = AppColors.PrimaryTextColor;
        BottomRight.TextColor = AppColors.PrimaryTextColor;

        // If BindingContext is not a TestCutPopUpViewModel, ViewModel is null and this assignment
        // throws NullReferenceException.
        ViewModel.selectedLabel = "TopLeft";
    }

    /// <summary>
    /// Wraps BindingContext with an `as` cast, so a context of any other type reads back as null
    /// rather than throwing.
    /// </summary>
    public TestCutPopUpViewModel ViewModel
    {
        get => base.BindingContext as TestCutPopUpViewModel;
        set => base.BindingContext = value;
    }

    /// <summary>
    /// Satisfies IGenericViewModel so that Mopups code can attach the view model, which also
    /// becomes the XAML binding source.
    /// </summary>
    public void SetViewModel(TestCutPopUpViewModel viewModel)
    {
        
        this.ViewModel = viewModel;
    }
    public TestCutPopUpViewModel GetViewModel()
    {
        return this.ViewModel;
    }

    /// <summary>
    /// Each case repaints all four tiles, not just the old and new ones, so the page never needs to
    /// remember the previous selection.
    /// </summary>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Parameter is set per tile in the XAML and compared as a string; a value outside the four
        // names matches no case and leaves the selection unchanged. A null Parameter would throw
        // here.
        switch (e.Parameter.ToString())
        {
            // For example, tapping TopLeft in dark mode gives TopLeftF the pressed background and
            // a black TopLeft label, while the other three get the normal background and primary
            // text.
            case "TopLeft":
                TopLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonPressedBackground;
                TopRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                TopLeft.TextColor = isUIInDarkMode
                                               ? Colors.Black
                                               : quasaBex.App.Shared.Models.AppColors.AccentTextColor;
                TopRight.TextColor = AppColors.PrimaryTextColor;
                BottomLeft.TextColor = AppColors.PrimaryTextColor;
                BottomRight.TextColor = AppColors.PrimaryTextColor;
                // The stored string is the same as the case name, so the view model sees exactly
                // one of four fixed values.
                ViewModel.selectedLabel = "TopLeft";
                    break;
            case "TopRight":
                TopRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonPressedBackground;
                TopLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                TopRight.TextColor = isUIInDarkMode
                                               ? Colors.Black
                                               : quasaBex.App.Shared.Models.AppColors.AccentTextColor;
                TopLeft.TextColor = AppColors.PrimaryTextColor;
                BottomLeft.TextColor = AppColors.PrimaryTextColor;
                BottomRight.TextColor = AppColors.PrimaryTextColor;

                ViewModel.selectedLabel = "TopRight";
                break;
            case "BottomLeft":
                BottomLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonPressedBackground;
                TopRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                TopLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomLeft.TextColor = isUIInDarkMode
                                               ? Colors.Black
                                               : quasaBex.App.Shared.Models.AppColors.AccentTextColor;
                TopLeft.TextColor = AppColors.PrimaryTextColor;
                TopRight.TextColor = AppColors.PrimaryTextColor;
                BottomRight.TextColor = AppColors.PrimaryTextColor;
                ViewModel.selectedLabel = "BottomLeft";
                break;
            // The BottomRight case follows the same pattern with BottomRightF pressed and the
            // other three frames reset.
            case "BottomRight":
                BottomRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonPressedBackground;
                TopRightF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                TopLeftF.BackgroundColor = quasaBex.App.Shared.Models.AppColors.PanelButtonBackground;
                BottomRight.TextColor = isUIInDarkMode
                                               ? Colors.Black
                                               : quasaBex.App.Shared.Models.AppColors.AccentTextColor;
                TopLeft.TextColor = AppColors.PrimaryTextColor;
                TopRight.TextColor = AppColors.PrimaryTextColor;
                BottomLeft.TextColor = AppColors.PrimaryTextColor;
                ViewModel.selectedLabel = "BottomRight";
                break;
        }
    }
}
