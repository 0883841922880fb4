/*
 * Code-behind for a send-to-cutter page that rearranges three grid children between portrait and
 * landscape each time the page is sized. It sizes a help view to the parent grid on platforms
 * other than WinUI and Android. It also measures the view model's right tool image from an
 * embedded resource through a static cache. The view model is captured when the binding context
 * changes, is read during sizing, and supplies the command that the hardware back button runs.
 */
using Cyvarix.Crafting.ViewModels;
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Cyvarix.Crafting.Views.SendToCutter;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SendToCutterPopupPage : ContentPage
{
	private SendToCutterPopupPageViewModel _viewModel;
	/// <summary>
	/// Static, so every page instance shares it for the life of the process; keyed by manifest
	/// resource name.
	/// </summary>
	private static Dictionary<string, WidthHeight> _widthHeightCache = new Dictionary<string, WidthHeight>();

	public SendToCutterPopupPage(SendToCutterPopupPageViewModel vm)
	{
		InitializeComponent();
		this.BindingContext = vm;
		Console.WriteLine(vm.AllowCut);
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		_viewModel = BindingContext as SendToCutterPopupPageViewModel;
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// A square size such as 600x600 fails this test and takes the landscape layout, as does
		// 800x600.
		if (width < height)
		{
			// Portrait Mode
			MaterialSettings.SetValue(Grid.RowProperty, 0);
			MaterialSettings.SetValue(Grid.RowSpanProperty, 1);
			MaterialSettings.SetValue(Grid.ColumnProperty, 0);
			MaterialSettings.SetValue(Grid.ColumnSpanProperty, 3);
			MaterialSettings.Orientation = StackOrientation.Vertical;

			Divider.SetValue(Grid.RowProperty, 1);
			Divider.SetValue(Grid.RowSpanProperty, 1);
			Divider.SetValue(Grid.ColumnProperty, 0);
			Divider.SetValue(Grid.ColumnSpanProperty, 3);

			CuttingStage.SetValue(Grid.RowProperty, 2);
			CuttingStage.SetValue(Grid.RowSpanProperty, 1);
			CuttingStage.SetValue(Grid.ColumnProperty, 0);
			CuttingStage.SetValue(Grid.ColumnSpanProperty, 3);
		}

		else
		{
			// Landscape Mode
			MaterialSettings.SetValue(Grid.RowProperty, 0);
			MaterialSettings.SetValue(Grid.RowSpanProperty, 3);
			MaterialSettings.SetValue(Grid.ColumnProperty, 0);
			MaterialSettings.SetValue(Grid.ColumnSpanProperty, 1);
			MaterialSettings.Orientation = StackOrientation.Horizontal;

			Divider.SetValue(Grid.RowProperty, 0);
			Divider.SetValue(Grid.RowSpanProperty, 3);
			Divider.SetValue(Grid.ColumnProperty, 1);
			Divider.SetValue(Grid.ColumnSpanProperty, 1);

			CuttingStage.SetValue(Grid.RowProperty, 0);
			CuttingStage.SetValue(Grid.RowSpanProperty, 3);
			CuttingStage.SetValue(Grid.ColumnProperty, 2);
			CuttingStage.SetValue(Grid.ColumnSpanProperty, 1);
		}

		// Runs on every size allocation, so the help view follows the parent grid's current size.
		if (DeviceInfo.Platform != DevicePlatform.WinUI && DeviceInfo.Platform != DevicePlatform.Android)
		{
			helpView.HeightRequest = this.parentGrid.Height;
			helpView.WidthRequest = this.parentGrid.Width;
		}

		// Fills the shared cache for this image name, so later lookups of the same name skip
		// decoding.
		ResolveResourceImageSize(_viewModel?.RightToolImage, out _);
	}

	/// <summary>
	/// Returns false only for a null or empty name, giving 1x1; every other path returns true.
	/// </summary>
	private bool ResolveResourceImageSize(string resName ,out WidthHeight wh)
	{
		if (string.IsNullOrEmpty(resName))
		{
			wh = new WidthHeight
			{
				W = 1.0,
				H = 1.0
			};
			return false;
		}

		WidthHeight fallback = new WidthHeight
		{
			W = 700,
			H = 600
		};

		try
		{
			if (_widthHeightCache.TryGetValue(resName, out var cachedWh))
			{
				wh = cachedWh;
				return true;
			}

			// Any failure while loading or decoding jumps to the 700x600 fallback, which is not
			// cached, so the next call tries again.
			using (var image = SkiaSharp.SKImage.FromEncodedData(GetType().Assembly.GetManifestResourceStream(resName)))
			{
				var newWh = new WidthHeight
				{
					W = image.Width,
					H = image.Height
				};

				// Cache the result
				_widthHeightCache.Add(resName, newWh);

				wh = newWh;
				return true;
			}
		}
		catch (Exception)
		{
			// Fall back to default values if something goes wrong
		}

		wh = fallback;
		return true;
	}

	protected override bool OnBackButtonPressed()
	{
		// When the view model is bound, back is always consumed, even if the command cannot run.
		if (BindingContext is SendToCutterPopupPageViewModel vm)
		{
			var cmd = vm.BackCommand as ICommand;
			if (cmd != null && cmd.CanExecute(null))
			{
				cmd.Execute(null);
			}

			// Prevent default back navigation
			return true;
		}

		return base.OnBackButtonPressed();
	}
}
