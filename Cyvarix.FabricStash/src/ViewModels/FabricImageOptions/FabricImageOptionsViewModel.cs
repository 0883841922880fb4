using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;

namespace Cyvarix.FabricStash.ViewModels.FabricImageOptions;

/// <summary>Where the photo of a new fabric comes from: camera, file, clipboard or the default fabric.</summary>
public partial class FabricImageOptionsViewModel : BaseViewModel
{
	private readonly INavigationService _navigationService;

	public FabricImageOptionsViewModel(INavigationService navigationService) => _navigationService = navigationService;

	/// <summary>Route of the page that scales and crops the photo.</summary>
	public const string ImageEditRoute = "FabricStashImageEditPage";

	[ObservableProperty]
	private bool _isAddFabricOption = true;

	[ObservableProperty]
	private bool _isInHelpMode;

	[RelayCommand]
	private async Task CaptureFromCamera()
	{
		// Capture is skipped where the device cannot capture. A cancelled capture or pick gives
		// null and nothing happens.
		if (MediaPicker.Default.IsCaptureSupported && await MediaPicker.Default.CapturePhotoAsync() is { } photo)
			await EditAsync(await ReadAsync(photo));
	}

	[RelayCommand]
	private async Task LoadImageFromDevice()
	{
		if (await FilePicker.Default.PickAsync(new PickOptions { FileTypes = FilePickerFileType.Images }) is { } file)
			await EditAsync(await ReadAsync(file));
	}

	/// <summary>The clipboard holds text only here: a path to an image file.</summary>
	[RelayCommand]
	private async Task PasteFromClipboardTapped()
	{
		var text = await Clipboard.Default.GetTextAsync();
		// The trimmed text must name an existing file. Its bytes go on as they are, with no check
		// that they form an image.
		if (!string.IsNullOrWhiteSpace(text) && File.Exists(text.Trim()))
			await EditAsync(await File.ReadAllBytesAsync(text.Trim()));
	}

	[RelayCommand]
	private Task ChooseDefaultFabric() => EditAsync(null);

	[RelayCommand]
	private Task BackButtonTapped() => _navigationService.GoBackAsync();

	[RelayCommand]
	private void HelpButtonTapped() => IsInHelpMode = !IsInHelpMode;

	/// <summary>
	/// Reads the whole file into memory, since the edit page takes the image as one byte array.
	/// </summary>
	private static async Task<byte[]> ReadAsync(FileResult file)
	{
		await using var stream = await file.OpenReadAsync();
		using var memory = new MemoryStream();
		await stream.CopyToAsync(memory);
		return memory.ToArray();
	}

	private Task EditAsync(byte[] image) => _navigationService.NavigateAsync(ImageEditRoute, new() { [FabricStashImageEditPageViewModel.ImageParameter] = image });
}
