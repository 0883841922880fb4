/*
 * Shows left and right tool images for a SendToCutterPopupPageViewModel and sizes them to fit.
 * When the binding context becomes that view model, the view subscribes to its PropertyChanged and
 * reloads the images as their names change. On each size allocation it computes a column width and
 * sets each image's height from the image's aspect ratio. That ratio is read with SkiaSharp and
 * cached by resource name in a static dictionary shared by all instances.
 */
using Cyvarix.Crafting.Converters;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace Cyvarix.Crafting.Views.SendToCutter;

[global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class SendToCutterInsertTools : ContentView
{
	/// <summary>
	/// Null whenever the binding context is not this view model type, so every caller uses
	/// null-conditional access.
	/// </summary>
	private SendToCutterPopupPageViewModel _viewModel
	{
		get { return BindingContext as SendToCutterPopupPageViewModel; }
	}

	public SendToCutterInsertTools()
	{
		InitializeComponent();
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();

		if (_viewModel != null)
		{
			_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		}
	}

	protected override void OnSizeAllocated(double width, double height)
	{
		base.OnSizeAllocated(width, height);

		// Width of one image column, with 222 reserved in landscape; e.g. width 1000 and height
		// 600 give (1000 - 222 - 4) / 2 = 387.
		double GRID_SIZE = width;
		if (width > height)
		{
			GRID_SIZE -= 222;
		}
		GRID_SIZE -= 4;
		GRID_SIZE /= 2;

		WidthHeight wh;
		if (ResolveResourceImageSize(_viewModel?.LeftToolImage, out wh))
		{
			// Keeps the aspect ratio: a 700x600 image in a 387 column gets height 387 * 600 / 700
			// ≈ 331.7.
			leftImage.HeightRequest = ((GRID_SIZE * wh.H) / wh.W);
		}

		if (ResolveResourceImageSize(_viewModel?.RightToolImage, out wh))
		{
			rightImage.HeightRequest = ((GRID_SIZE * wh.H) / wh.W);
		}
	}

	void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "LeftToolImage" || e.PropertyName == "LeftToolColor")
		{
			// A colored image from the view model takes priority; a null result falls back to the
			// plain resource.
			var newSource = _viewModel?.MakeColoredLeftPenToolImage();
			if (newSource != null)
			{
				leftImage.Source = newSource;
			}
			else
			{
				SafeSetImageSourceFromResName(leftImage, _viewModel?.LeftToolImage);
			}
		}
		if (e.PropertyName == "RightToolImage")
		{
			SafeSetImageSourceFromResName(rightImage, _viewModel?.RightToolImage);
		}
	}

	public static bool SafeSetImageSourceFromResName(Image img, string resName)
	{
		try
		{
			if (resName != null)
			{
				// Extensions are matched case-insensitively; any other extension goes to the
				// generic resource loader.
				if (resName.ToLowerInvariant().EndsWith(".svg"))
				{
					img.Source = ImageNameToImageSourceConverter.ImageSourceFromSvgResourceName(resName);
					return true;
				}
				else if (resName.ToLowerInvariant().EndsWith(".png"))
				{
					img.Source = ImageNameToImageSourceConverter.ImageSourceFromPngResourceName(resName);
					return true;
				}
				else
				{
					img.Source = ImageSource.FromResource(resName, (Type)null); // hope for the best...
					return true;
				}
			}
		}
		catch
		{
		}
		// Reached for a null name or any exception; the image keeps its previous source.
		return false;
	}

	struct WidthHeight { public double W; public double H; }
	static Dictionary<string, WidthHeight> _widthHeightCache = new Dictionary<string, WidthHeight>();

	bool ResolveResourceImageSize(string resName, out WidthHeight wh)
	{
		if (string.IsNullOrEmpty(resName))
		{
			// Returning false tells OnSizeAllocated to leave that image's height unchanged.
			wh = new WidthHeight() { W = 1, H = 1 };
			return false;
		}
		var defaultPlacement = new WidthHeight() { W = 700, H = 600 };
		try
		{
			WidthHeight aux;
			if (_widthHeightCache.TryGetValue(resName, out aux))
			{
				wh = aux;
				return true;
			}
			using (var skSvgImage = SkiaSharp.SKImage.FromEncodedData(GetType().Assembly.GetManifestResourceStream(resName)))
			{
				WidthHeight newWH = new WidthHeight() { W = skSvgImage.Width, H = skSvgImage.Height };
				_widthHeightCache.Add(resName, newWH);
				wh = newWH;
				return true;
			}
		}
		catch (Exception)
		{
		}
		// A missing stream or failed decode still returns true, with the 700x600 proportions.
		wh = defaultPlacement;
		return true;
	}

	void ScrollViewTapped(object sender, TappedEventArgs e)
	{
		if (DeviceInfo.Platform == DevicePlatform.WinUI)
		{
			force_control.UnFocusEntry();
			speed_control.UnFocusEntry();
			cutting_force_control.UnFocusEntry();
			cutting_speed_control.UnFocusEntry();
		}
	}
}
