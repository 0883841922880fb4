using System.IO;
using quasaBex.App.Shared.Services;
using Camera.MAUI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Services;
using EmbroideryApp.Shared;
using EmbroideryApp.Views;
#if WINDOWS
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Extensions;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Microsoft.Maui.Platform;
#endif
using SkiaSharp.Extended.UI.Controls;

namespace EmbroideryApp.ViewModels;

public partial class DesignPlacementCameraPageViewModel : ViewModelBase, INavigatedFrom
{
	private readonly INavigationService _navigation;

	private MachineDescription _machine;
	private byte[] _imageBytes;
	public byte[] ImageBytes
	{
		get { return _imageBytes; }
		set { _imageBytes = value;
			OnPropertyChanged(nameof(ImageBytes));
		}
	}
	
	[ObservableProperty] private bool _IsTakePhotoAvailable;
	[ObservableProperty] private bool _IsCameraViewStarted;
	[ObservableProperty] public bool _doneWithCamera = false;

	public DesignPlacementCameraPageViewModel(IAnalytics analytics, INavigationService navigation) : base(analytics)
	{
		_navigation = navigation;
	}
	
	public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
	private async Task OnGoBackCommand()
	{
		await _navigation.NavigateAsync($"..");
	}

	public IAsyncRelayCommand MediaCaptured => new AsyncRelayCommand(OnMediaCaptured);

	public Task InitializeAsync()
	{
		base.Initialize();

		_navigation.GetParameters().TryGetValue("MachineDescription", out MachineDescription machine);
		_machine = machine;
		
		return Task.CompletedTask;
	}

	private async Task OnMediaCaptured()
	{
		var d = ImageBytes;
		var path = Path.GetTempFileName();
		using var fs = new FileStream(path, FileMode.Create);
		await fs.WriteAsync(d, 0, d.Length);
		await fs.FlushAsync();
		fs.Close();
		await _navigation.NavigateAsync($"../DesignPlacementPage",
			new Dictionary<string, object> { { "ImagePath", path }, {"MachineDescription", _machine } });
	}

	public IAsyncRelayCommand<object> OnUsePhotoClicked => new AsyncRelayCommand<object>(page => OnUsePhotoClickedFn(page));

	private async Task OnUsePhotoClickedFn(Object obj)
	{
		if (obj is DesignPlacementCameraPage page && page != null && MediaCaptured != null)
			await MediaCaptured.ExecuteAsync(page);
	}

	public Task OnNavigatedFrom(NavigationType navigationType) {
		if (navigationType == NavigationType.Back) {
			DoneWithCamera = true;
		}
		return Task.CompletedTask;
	}
}
