using Cyvarix.Crafting.ViewModels;


#if ANDROID

using Microsoft.Maui.Platform;
using Android.Content;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Core.Widget;

#endif

namespace Cyvarix.Crafting.Views.PrepareProject
{
    public partial class PrepareProjectMatPopUp : ContentPage
    {
        private PrepareProjectViewModel _viewModel;

        public PrepareProjectMatPopUp(PrepareProjectViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _viewModel = BindingContext as PrepareProjectViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await _viewModel.Initialize();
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
    }
}
