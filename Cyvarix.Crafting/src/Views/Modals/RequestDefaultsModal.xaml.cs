/*
 * A modal page whose view model lives in BindingContext and is exposed through the
 * IGenericViewModel methods. On iOS and Mac Catalyst only, helpView is sized to match mainFrame
 * after page or frame size changes.
 */
using Cyvarix.Crafting.ViewModels.Modals;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views.Modals;

public partial class RequestDefaultsModal : IGenericViewModel<RequestDefaultsModalViewModel>
{
    public RequestDefaultsModalViewModel ViewModel
    {
        // Yields null when BindingContext is unset or holds another type, since "as" doesn't
        // throw.
        get => BindingContext as RequestDefaultsModalViewModel;
        set => BindingContext = value;
    }

    public void SetViewModel(RequestDefaultsModalViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public RequestDefaultsModalViewModel GetViewModel()
    {
        return ViewModel;
    }

    public RequestDefaultsModal()
    {
        InitializeComponent();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        AdjustHelpViewToMainFrameSizeIfNonEmpty();
    }

    private void AdjustHelpViewToMainFrameSizeIfNonEmpty()
    {
        // All other platforms return here, leaving helpView's requested size unchanged.
        if (DeviceInfo.Platform != DevicePlatform.iOS &&
        DeviceInfo.Platform != DevicePlatform.MacCatalyst) return;

        // Skips copying while mainFrame has no positive size, so helpView never receives a zero or
        // unset dimension.
        if (mainFrame.Width > 0 && mainFrame.Height > 0)
        {
            helpView.WidthRequest = mainFrame.Width;
            helpView.HeightRequest = mainFrame.Height;
        }
    }

    private void mainFrame_SizeChanged(object sender, EventArgs e)
    {
        AdjustHelpViewToMainFrameSizeIfNonEmpty();
    }
}
