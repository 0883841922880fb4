/*
 * Sizes the load-mat image so it fits inside the grid below the label while keeping the picture's
 * aspect ratio. When the bound view model's LoadMatImage changes, the image source is set from
 * that resource name and the height is recomputed. A new layout size also triggers the
 * recomputation. Decoded pixel sizes are kept in a static cache shared by all instances and keyed
 * by resource name.
 */
using System.ComponentModel;
using SkiaSharp;

namespace Cyvarix.Crafting.Views.SendToCutter;

public partial class SendToCutterLoadMat : ContentView
{
	private ViewModels.SendToCutterPopupPageViewModel? _viewModel => BindingContext as ViewModels.SendToCutterPopupPageViewModel;

	public SendToCutterLoadMat()
	{
		InitializeComponent();
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();

		if (_viewModel is not null)
		{
			_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		}
    }

    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        return base.OnMeasure(widthConstraint, heightConstraint);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        CalculateImageControlHeight();
    }

    private static Dictionary<string, WidthHeight> _widthHeightCache = new Dictionary<string, WidthHeight>();

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ViewModels.SendToCutterPopupPageViewModel.LoadMatImage))
        {
            // The height is recomputed only when the helper reports that the source was set.
            if(SendToCutterInsertTools.SafeSetImageSourceFromResName(resourceImage, _viewModel?.LoadMatImage))
                CalculateImageControlHeight();
        }
    }

    private struct WidthHeight
    {
        public double W;
        public double H;
    }

    private bool ResolveResourceImageSize(out WidthHeight wh)
    {
        var resName = _viewModel?.LoadMatImage;

        // With no resource name this returns false, so the caller leaves the aspect-ratio height
        // at double.MaxValue and only the available height limits the image.
        if (string.IsNullOrEmpty(resName))
        {
            wh = new WidthHeight() { W = 1, H = 1 };
            return false;
        }

        // Any exception during lookup or decoding falls through to this default, which is returned
        // as true but not cached, so decoding is tried again on the next call.
        var defWh = new WidthHeight() { W = 1400, H = 600 };

        try
        {
            if(_widthHeightCache.TryGetValue(resName, out wh))
            {
                return true;
            }

            var stream = GetType().Assembly.GetManifestResourceStream(resName);

            using (var image = SKImage.FromEncodedData(stream))
            {
                wh = new WidthHeight() { W = image.Width, H = image.Height };
                _widthHeightCache.Add(resName, wh);
                return true;
            }
        }
        catch (Exception) { }//fallback to default

        wh = defWh;
        return true;
    }

    private void CalculateImageControlHeight()
    {
        // Nothing is done until the grid has a positive height from layout.
        if (grid is not null && grid.Height > 0)
        {
            var labelHeight = label.Height;
            var gridPaddingVert = grid.Padding.Top + grid.Padding.Bottom;
            var heightMax = grid.Height - gridPaddingVert - labelHeight;

            var gridPaddingHorz = grid.Padding.Left + grid.Padding.Right;
            var widthRest = grid.Width - gridPaddingHorz;
            var heightFromAspectRatio = double.MaxValue;
            if (ResolveResourceImageSize(out var wh))
            {
                // For example, 700 of free width and a 1400x600 image give 700 / 1400 * 600 = 300.
                heightFromAspectRatio = widthRest / wh.W * wh.H;
            }

            // With a 500-high grid, a 40-high label and 20 of vertical padding, heightMax is 440,
            // so the 300 from the aspect ratio is used.
            resourceImage.HeightRequest = Math.Min(heightMax, heightFromAspectRatio);
        }
    }
}
