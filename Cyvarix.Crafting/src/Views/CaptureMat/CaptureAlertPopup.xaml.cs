/*
 * Shows a capture alert page bound to a CaptureRequestViewModel and keeps a typed reference to it
 * whenever the binding context changes. On phones it shrinks the frame, text and buttons each time
 * a size is allocated, and it swallows the hardware back button.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls.PlatformConfiguration.WindowsSpecific;
namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class CaptureAlertPopup : ContentPage
{
    /// <summary>
    /// Null whenever the binding context is not a CaptureRequestViewModel.
    /// </summary>
    CaptureRequestViewModel _viewModel;

    public CaptureAlertPopup(CaptureRequestViewModel viewModel)
    {
        try
        {
            // A failure here is only written to the console, so the page still gets constructed.
            InitializeComponent();
            
            BindingContext = viewModel;

           
        }
        catch (Exception exe)
        {
            Console.WriteLine("Exception in CaptureMatDeviceSelectionPopup : " + exe.Message);
        }
    }

    #region overridden methods
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as CaptureRequestViewModel;

    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Other idioms keep their XAML sizes.
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            mainFrame.WidthRequest = 300;
            mainFrame.HeightRequest = 200;
            
            lblTitle.FontSize = 18;
            lblSubTitle.FontSize = 13;


            okCancelStack.HorizontalOptions = LayoutOptions.Center;
            cancelBtn.WidthRequest = 100;
            cancelBtn.HeightRequest = 34;
            cancelBtn.FontSize = 14;

            okBtn.WidthRequest = 100;
            okBtn.HeightRequest = 34;
            okBtn.FontSize = 14;

           
        }
    }



    protected override bool OnBackButtonPressed()
    {
        
        // Returning true consumes the press, so the back button does not dismiss this page.
        return true;
    }
    #endregion
}
