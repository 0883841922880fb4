/*
 * Shows a popup page whose view model is taken from the app's service container, given the preset
 * values and a close callback, and bound as the page's binding context. On platforms other than
 * WinUI and Android, each layout pass sizes the help overlay to the main frame and shows it. On
 * WinUI, tapping the outer border takes focus from the speed and force entries.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;
using Mopups.Pages;
using EmbroideryApp.Utility;
using Microsoft.Maui.Controls.Shapes;
using System;
using System.Collections.Generic;
namespace EmbroideryApp.Views.PrepareProject;

public partial class CustomSettings : Mopups.Pages.PopupPage
{
        private ViewModels.CustomSettingsViewModel? _viewModel;


        public CustomSettings(Dictionary<string, object> presets, Action<(AppEnums.PopupOptions, Dictionary<string, object>)> closeOptions)
        {
            InitializeComponent();


            // The view model's lifetime depends on its registration in the container, so state may
            // carry over between openings.
            BindingContext = _viewModel = Application.Current.Handler.MauiContext.Services.GetService<ViewModels.CustomSettingsViewModel>();
            _viewModel.OnDialogOpened(presets);
            _viewModel.InitialiseCloseAction(closeOptions);




        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

        }


        /// <summary>
        /// Setting this replaces only the binding context, while _viewModel keeps the instance from
        /// the constructor.
        /// </summary>
        public ViewModels.CustomSettingsViewModel? ViewModel
        {
            get => BindingContext as ViewModels.CustomSettingsViewModel;
            set => BindingContext = value;
        }

        public void SetViewModel(ViewModels.CustomSettingsViewModel viewModel)
        {
            ViewModel = viewModel;
        }


        public ViewModels.CustomSettingsViewModel? GetViewModel()
        {
            return ViewModel;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
            {
                // Uses mainFrame's current measured size, so the overlay follows every
                // reallocation.
                helpView.HeightRequest = mainFrame.Height;
                helpView.WidthRequest = mainFrame.Width;
                helpView.IsVisible = true;
            }
        }

    


        private void OuterBorderTapped(object? sender, TappedEventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                custom_speed_control.UnFocusEntry();
                custom_force_control.UnFocusEntry();
            }

        }
    }
