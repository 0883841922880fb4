using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Extensions;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Handlers;
using quasaBex.SewingAssistant;
using System;
#if __MACCATALYST__
using UIKit;
#endif

namespace EmbroideryApp.Views.PrepareProject;

public partial class PrepareProjectPopup : ContentPage
{
    #region data

    private PrepareProjectViewModel? _viewModel;

    #endregion data

    #region constructor

    public PrepareProjectPopup(PrepareProjectViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
    }

    #endregion constructor

    #region methods

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as PrepareProjectViewModel;
    }

    protected async override void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel!.Initialize();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainFrame.Height;
            helpView.WidthRequest = mainFrame.Width;
        }
    }
    #endregion methods
}
