/*
 * Shows a popup whose view model comes from the app's service provider and also serves as its
 * binding context. The view model receives the optional parameters and the close callback. While
 * the popup is visible, it sends string messages that turn the top menu off and then back on. On
 * iOS and Mac Catalyst, the help view is sized to match the frame after each layout pass. On
 * Windows, a tap clears focus from the margin control's entry.
 */
using Mopups.Pages;
using Microsoft.Extensions.DependencyInjection;
using EmbroideryApp.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Models;
using EmbroideryApp.Utility;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingAddBorderPopup : PopupPage
{
    private CraftingAddBorderViewModel _viewModel;
    private Dictionary<string, object> _params;

    public CraftingAddBorderPopup(Dictionary<string, object> parameter, Action<(AppEnums.PopupOptions, Dictionary<string, object>)> closeOptions)
    {
        InitializeComponent();

        //Controller
        ViewModel = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<CraftingAddBorderViewModel>();

        _params = parameter;

        // Only supplied parameters trigger initialization; the close action is wired either way.
        if (_params != null)
        {
            _viewModel.InitializeAsync(_params);
        }

        _viewModel.InitialiseCloseAction(closeOptions);

    }

    #region // Bindings

    public CraftingAddBorderViewModel ViewModel
    {
        get
        {
            return BindingContext as CraftingAddBorderViewModel;
        }
        set
        {
            BindingContext = value;
        }
    }

    public void SetViewModel(CraftingAddBorderViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public CraftingAddBorderViewModel GetViewModel()
    {
        return ViewModel;
    }

    #endregion

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        AdjustHelpViewToMainFrameSizeIfNonEmpty();
    }

    private void AdjustHelpViewToMainFrameSizeIfNonEmpty()
    {
        // Other platforms return at once and keep the help view's own size.
        if (DeviceInfo.Platform != DevicePlatform.iOS && DeviceInfo.Platform != DevicePlatform.MacCatalyst)
        {
            return;
        }

        // This skips zero sizes reported before layout, which would otherwise shrink the help view
        // to nothing.
        if (frame.Width > 0 && frame.Height > 0)
        {
            helpView.WidthRequest = frame.Width;
            helpView.HeightRequest = frame.Height;
        }
    }

    /// <summary>
    /// Reapplies the same sizing, so the help view follows frame resizes as well as page
    /// allocation.
    /// </summary>
    private void Frame_SizeChanged(object sender, EventArgs e)
    {
        AdjustHelpViewToMainFrameSizeIfNonEmpty();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        //If are are on the main page we need to disable the main menu, otherwise the menu on the main will get still clicked in in full screen mode
        WeakReferenceMessenger.Default.Send<string>("disableTopMenu");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        //If are are on the main page we need to re-enable the main menu
        WeakReferenceMessenger.Default.Send<string>("enableTopMenu");
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            margin_control.UnFocusEntry();
        }
    }

}
