/*
 * Shows a popup page for adding a border, taking its view model from the app's service container
 * and using it as the binding context. The constructor passes the parameters to the view model
 * only when they are non-null, then hands it the close callback. On iOS and Mac Catalyst, the help
 * view is sized to match the frame whenever the page or the frame changes size. Showing and hiding
 * the popup sends string messages that turn the top menu off and back on. On WinUI, a tap removes
 * focus from the margin control's entry.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.CustomControls;
using Mopups.Pages;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

public partial class CraftingAddBorderPopup : PopupPage
{
    private CraftingAddBorderViewModel _viewModel;
    private Dictionary<string, object> _params;

    public CraftingAddBorderPopup(Dictionary<string, object> parameter, Action<(AppEnums.PopupOptions, Dictionary<string, object>)> closeOptions)
    {
        InitializeComponent();
        BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<CraftingAddBorderViewModel>();

        _params = parameter;
        // Skipped when no parameters are given; the close callback below is registered either way.
        if (_params != null)
        {
            _viewModel.InitializeAsync(_params);
        }

        _viewModel.InitialiseCloseAction(closeOptions);
    }


    public CraftingAddBorderViewModel ViewModel
    {
        // Returns null if the binding context has been set to an object of another type.
        get => BindingContext as CraftingAddBorderViewModel;
        set => BindingContext = value;
    }

    public void SetViewModel(CraftingAddBorderViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public CraftingAddBorderViewModel GetViewModel()
    {
        return ViewModel;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Call the adjustment logic based on the frame width and height
        AdjustHelpViewToMainFrameSizeIfNonEmpty();

    }

    void AdjustHelpViewToMainFrameSizeIfNonEmpty()
    {
        // Only apply the adjustment for specific platforms
        if (DeviceInfo.Platform != DevicePlatform.iOS && DeviceInfo.Platform != DevicePlatform.MacCatalyst)
            return;

        // Before layout the frame's size is not positive, so the help view keeps its own size
        // until real dimensions exist.
        if (frame.Width > 0 && frame.Height > 0)
        {
            helpView.WidthRequest = frame.Width;
            helpView.HeightRequest = frame.Height;
        }
    }

    /// <summary>
    /// Frame resizes can happen after the page's own size allocation, so the help view also follows
    /// those later changes.
    /// </summary>
    private void Frame_SizeChanged(object sender, EventArgs e)
    {
        AdjustHelpViewToMainFrameSizeIfNonEmpty();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        WeakReferenceMessenger.Default.Send<string>("disableTopMenu");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        WeakReferenceMessenger.Default.Send<string>("enableTopMenu");
    }

    void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            margin_control.UnFocusEntry();
        }
    }
}
