/*
 * Hosts material-size inputs bound to the PrepareProjectViewModel given to the constructor. Each
 * time the page appears, it awaits the view model's Initialize. Width and height value changes are
 * forwarded to that view model. On some platforms the help view is sized to match the main frame.
 */
using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Behaviors;

namespace Cyvarix.Crafting.Views.PrepareProject;

public partial class PrepareProjectMaterialSizePopUp : ContentPage
{
    /// <summary>
    /// Filled in by OnBindingContextChanged, which runs when the constructor assigns
    /// BindingContext, so OnAppearing can use it. It is null if the context is another type.
    /// </summary>
    private PrepareProjectViewModel viewModel;

    /// <summary>
    /// A direct cast, so it throws for a context of another type; a null context yields null, which
    /// the handlers' null checks skip.
    /// </summary>
    private PrepareProjectViewModel _viewModel => (PrepareProjectViewModel)BindingContext;

    public PrepareProjectMaterialSizePopUp(PrepareProjectViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        viewModel = BindingContext as PrepareProjectViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await viewModel.Initialize();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Applies everywhere except WinUI and Android, copying the frame's current measured size
        // on each allocation.
        if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
        {
            helpView.HeightRequest = mainFrame.Height;
            helpView.WidthRequest = mainFrame.Width;
        }
    }

    private void MaterialSizeWidthValueChanged(object sender, EventArgs e)
    {
        _viewModel?.OnMaterialSizeWidthChanged();
    }

    private void MaterialSizeHeightValueChanged(object sender, EventArgs e)
    {
        _viewModel?.OnMaterialSizeHeightChanged();
    }

    private void ScrollViewTapped(object sender, TappedEventArgs e)
    {
        // Only on WinUI does a tap on the scroll view take focus away from both size entries.
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            this.height_control.UnFocusEntry();
            this.width_control.UnFocusEntry();
        }
    }
}
