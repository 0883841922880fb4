/*
 * Popup page for a picker dialog whose binding context is its view model. On Android, each size
 * allocation sets the main frame's height to fit the items at 48 units each plus vertical paddings
 * and margins, capped so the frame and its outer margins fit the page.
 */
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.ViewModels;
using System.Linq;

namespace quasaBex.App.Shared.Views;

public
  partial class PickerDialog : global::Mopups.Pages.PopupPage
  , global::Mopups.PreBaked.Interfaces.IGenericViewModel<global::quasaBex.App.Shared.ViewModels.PickerDialogViewModel>
{
  public global::quasaBex.App.Shared.ViewModels.PickerDialogViewModel ViewModel
  {
    // Yields null when the binding context is unset or of another type.
    get { return BindingContext as global::quasaBex.App.Shared.ViewModels.PickerDialogViewModel; }
    set { BindingContext = value; }
  }

  public void SetViewModel(global::quasaBex.App.Shared.ViewModels.PickerDialogViewModel viewModel)
  {
    this.ViewModel = viewModel;
  }

  public global::quasaBex.App.Shared.ViewModels.PickerDialogViewModel GetViewModel()
  {
    return this.ViewModel;
  }
}

public partial class PickerDialog
{
  public PickerDialog()
  {
    InitializeComponent();
  }

  protected override void OnSizeAllocated(double width, double height)
  {
    base.OnSizeAllocated(width, height);

    if (DeviceInfo.Platform != DevicePlatform.Android)
    {
      return;
    }

    // Outer margins are excluded from the frame's height but still counted against the page
    // height.
    var outerMargins = mainFrame.Margin.VerticalThickness;
    var framePadding = mainFrame.Padding.VerticalThickness;
    var itemsScrollMargins = mainScroll.Margin.VerticalThickness;
    var itemsStackPadding = itemsStack.Padding.VerticalThickness;
    // A view model must be set before layout, or this call throws.
    var itemsHeights = 48 * GetViewModel().Items.Count();

    var heightRequest
      = framePadding
      + itemsScrollMargins
      + itemsStackPadding
      + itemsHeights;
    // Example: page height 600 with outer margins 40 and a 700 request caps the request at 560.
    if (heightRequest + outerMargins > height)
    {
      heightRequest = height - outerMargins;
    }

    mainFrame.HeightRequest = heightRequest;
  }
}
