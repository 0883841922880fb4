using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.FabricStash.Helpers;
using Cyvarix.FabricStash.ModelsBase;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Services;
using SkiaSharp;

namespace Cyvarix.FabricStash.ViewModels;

/// <summary>A unit of the scale line; its Id is "Millimeter" or "Inch".</summary>
public partial class MeasurementUnitOption : OptionItem
{
	public string Id { get; init; }
}

/// <summary>
/// The fabric photo editor: a scale line set to a known length gives the photo its real size, then the photo is cropped.
/// </summary>
public partial class FabricStashImageEditPageViewModel : BaseViewModel, INavigationParameterReceiver
{
	public const string ImageParameter = "FabricImage";

	private readonly IFabricStashService _fabricStashService;
	private readonly INavigationService _navigationService;

	public FabricStashImageEditPageViewModel(IFabricStashService fabricStashService, INavigationService navigationService)
	{
		_fabricStashService = fabricStashService;
		_navigationService = navigationService;
		SelectedMeasurementUnit = MeasurementUnits[0];
		ScaleRestore();
	}

	public List<MeasurementUnitOption> MeasurementUnits { get; } = [new() { Id = "Millimeter", Title = "mm" }, new() { Id = "Inch", Title = "in" }];

	[ObservableProperty] private MeasurementUnitOption _selectedMeasurementUnit;
	[ObservableProperty] private double _scaleDimension;
	[ObservableProperty] private double _scaleMaxSize = 4000d;
	[ObservableProperty] private double _scaleMinSize = 1d;
	[ObservableProperty] private bool _isScaleDimensionPlusIconEnabled = true;
	[ObservableProperty] private bool _isScaleDimensionMinusIconEnabled = true;
	[ObservableProperty] private SKBitmap _image;
	[ObservableProperty] private byte[] _croppedImage;
	[ObservableProperty] private FabricDimensions _dimensions;
	[ObservableProperty] private string _fabricName;

	public float MinZoomFactor => 1f;
	public float MaxZoomFactor => 8f;
	public List<CoachMarkItem> CoachMarkItems { get; set; }

	/// <summary>Length of the scale line in photo pixels; set by the page as the line is moved.</summary>
	public double ScaleLinePixels { get; set; }

	/// <summary>Updates the zoom buttons; set by the page.</summary>
	public Action<bool, bool, bool> SetZoomControlsButtonsState { get; set; }

	/// <summary>Crops to the crop tool's rectangle; set by the page.</summary>
	public Action PerformCrop { get; set; }

	public Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		if (parameters?.TryGetValue(ImageParameter, out var image) == true && image is byte[] bytes)
			Image = SKBitmap.Decode(bytes);
		return Task.CompletedTask;
	}

	/// <summary>The scale line back to its start: 100 mm (or the same in inches).</summary>
	public void ScaleRestore() => ScaleDimension = SelectedMeasurementUnit?.Id == "Millimeter" ? 100d : FabricUnitHelper.MilliMetersToInches(100d);

	/// <summary>Millimetres per photo pixel, from the scale line.</summary>
	public double MillimetersPerPixel =>
		ScaleLinePixels <= 0 ? 0 : (SelectedMeasurementUnit.Id == "Millimeter" ? ScaleDimension : FabricUnitHelper.InchesToMilliMeters(ScaleDimension)) / ScaleLinePixels;

	/// <summary>Cuts the photo to the rectangle (photo pixels); the cut gets its real size from the scale.</summary>
	public void Crop(SKRectI rect)
	{
		rect.Intersect(new SKRectI(0, 0, Image.Width, Image.Height));
		using var cropped = new SKBitmap(rect.Width, rect.Height);
		Image.ExtractSubset(cropped, rect);
		using var data = SKImage.FromBitmap(cropped).Encode(SKEncodedImageFormat.Png, 100);
		CroppedImage = data.ToArray();
		Dimensions = new FabricDimensions { WidthInMm = rect.Width * MillimetersPerPixel, HeightInMm = rect.Height * MillimetersPerPixel };
	}

	[RelayCommand]
	private void CropTapped() => PerformCrop?.Invoke();

	/// <summary>Adds the cropped fabric to the stash.</summary>
	[RelayCommand]
	private async Task Save()
	{
		var fabric = new FabricDataModel
		{
			Name = FabricName, IsCustom = true, Dimensions = Dimensions, CreatedAt = DateTime.UtcNow, LastModified = DateTime.UtcNow,
			Pattern = new FabricPattern { ImageSource = CroppedImage is null ? null : Convert.ToBase64String(CroppedImage) },
		};
		if ((await _fabricStashService.SaveFabricAsync(fabric))?.IsValid == true)
			await _navigationService.GoBackAsync();
	}
}
