/*
 * Popup page for entering material width and height, bound to the given PrepareProjectViewModel.
 * Each appearance awaits the view model's Initialize, and value changes in either size control are
 * forwarded to it.
 */
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.PrepareProject;

public partial class PrepareProjectMaterialSizePopUp : ContentPage
{
	private PrepareProjectViewModel? viewModel;

	private PrepareProjectViewModel _viewModel => ((PrepareProjectViewModel)BindingContext);

	public PrepareProjectMaterialSizePopUp(PrepareProjectViewModel vm)
	{
		InitializeComponent();
		// Setting the context runs OnBindingContextChanged, which fills viewModel before
		// OnAppearing dereferences it.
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

		await viewModel!.Initialize();
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);


		// Outside WinUI and Android, the help view is resized to the frame's current size after
		// each allocation.
		if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
		{
			this.helpView.HeightRequest = this.mainFrame.Height;
			this.helpView.WidthRequest = this.mainFrame.Width;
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
        // Only on WinUI does tapping the scroll view drop focus from both size entries.
        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            this.height_control.UnFocusEntry();
            this.width_control.UnFocusEntry();
        }
    }
}
