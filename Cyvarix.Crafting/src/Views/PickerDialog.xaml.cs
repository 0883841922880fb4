/*
 * A popup view whose view model lives in its binding context; on Android it sizes its main frame
 * to fit the item list, capped to the space it is given.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Devices;
using Mopups.Interfaces;
using Mopups.PreBaked.Interfaces;
using Mopups.Services;
using System.Linq;

using quasaBex.App.Shared.ViewModels;
namespace Cyvarix.Crafting.Views;

public partial class PickerDialog : IGenericViewModel<PickerDialogViewModel>
{
    /// <summary>
    /// Reads through `as`, so this is null when the binding context holds any other type.
    /// </summary>
    public PickerDialogViewModel ViewModel
    {
        get => BindingContext as PickerDialogViewModel;
        set => BindingContext = value;
    }

    public void SetViewModel(PickerDialogViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public PickerDialogViewModel GetViewModel()
    {
        return ViewModel;
    }

    public PickerDialog()
	{
		InitializeComponent();
	}

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Other platforms keep the frame height from the layout.
        if (DeviceInfo.Platform != DevicePlatform.Android)
        {
            return;
        }

        var marginY = mainFrame.Margin.VerticalThickness;
        var paddingY = mainFrame.Padding.VerticalThickness;
        var scrollY = mainScroll.Margin.VerticalThickness;
        var stackY = itemsStack.Padding.VerticalThickness;
        // Counts 48 units per item, so 5 items give 240.
        int itemsY = 48 * GetViewModel().Items.Count();
        double frameHeight = paddingY + scrollY + stackY + itemsY;
        // With height 600, marginY 40 and a sum of 700, the frame is cut to 560, so frame plus
        // margins fit the allocated height.
        if ((frameHeight + marginY) > height)
        {
            frameHeight = height - marginY;
        }
        mainFrame.HeightRequest = frameHeight;
    }
}
