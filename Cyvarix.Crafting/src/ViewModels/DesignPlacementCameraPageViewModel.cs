/*
 * Backs the camera step of design placement. It picks up the machine description passed in
 * navigation and holds the captured photo bytes. When a photo is used, it writes those bytes to a
 * temporary file and moves on to the placement page with the file path and the machine.
 * OnUsePhotoClicked forwards to MediaCaptured only when its argument is the camera page.
 * InitializeAsync must run first so there is a machine to pass along.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels
{
	public partial class DesignPlacementCameraPageViewModel : ViewModelBase, INavigatedFrom
	{
		private readonly INavigationService _navigation;
		private Services.MachineDescription _machine;

		/// <summary>
		/// Raw bytes of the captured photo; OnMediaCaptured writes exactly these bytes, so they
		/// must be set before a photo is used.
		/// </summary>
		byte[]? _imageBytes;
		public byte[]? ImageBytes
		{
			get => _imageBytes;
			set
			{
				_imageBytes = value;
				OnPropertyChanged();
			}
		}

		public DesignPlacementCameraPageViewModel(IAnalytics analytics, INavigationService navigation) : base(analytics)
		{
			_navigation = navigation;
		}

		public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
		private async Task OnGoBackCommand()
		{
			await _navigation.NavigateAsync("..");
		}

		/// <summary>
		/// Each read builds a new command instance, so no running state carries over between reads.
		/// </summary>
		public IAsyncRelayCommand MediaCaptured => new AsyncRelayCommand(OnMediaCaptured);

		public Task InitializeAsync()
		{
			base.Initialize();

			_navigation.GetParameters().TryGetValue("MachineDescription", out _machine);

			return Task.CompletedTask;
		}

		async Task OnMediaCaptured()
		{
			var imageBytes = ImageBytes;
			// GetTempFileName creates an empty, uniquely named file that FileMode.Create then
			// overwrites; only the path, not the bytes, goes to the next page.
			var file = Path.GetTempFileName();
			using (FileStream fs = new FileStream(file, FileMode.Create))
			{
				await fs.WriteAsync(imageBytes, 0, imageBytes.Length);
				await fs.FlushAsync();
				fs.Close();
			}

			await _navigation.NavigateAsync($"../DesignPlacementPage", new Dictionary<string, object>
			{
				["ImagePath"] = file,
				["MachineDescription"] = _machine,
			});
		}

		[ObservableProperty]
        bool _IsTakePhotoAvailable;

        [ObservableProperty]
        bool _IsCameraViewStarted;

        public IAsyncRelayCommand<object> OnUsePhotoClicked => new AsyncRelayCommand<object>((page) => OnUsePhotoClickedFn(page));
        private async Task OnUsePhotoClickedFn(object? obj)
        {
            if (obj is Views.DesignPlacementCameraPage photoPage &&
                photoPage is Views.DesignPlacementCameraPage &&
                MediaCaptured is not null)
            {
                await MediaCaptured.ExecuteAsync(photoPage);
            }
        }

		[ObservableProperty]
		public bool _doneWithCamera = false;

		/// <summary>
		/// Only a device back navigation marks the camera as done; any other navigation type leaves
		/// DoneWithCamera unchanged.
		/// </summary>
		public Task OnNavigatedFrom(NavigationType navigationType)
		{
			if (navigationType == NavigationType.DevicePop)
			{
				DoneWithCamera = true;
			}

			return Task.CompletedTask;
		}
	}
}
