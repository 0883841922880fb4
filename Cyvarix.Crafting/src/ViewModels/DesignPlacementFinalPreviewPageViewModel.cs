/*
 * Shows the final placement preview and sends it to a machine. InitializeAsync reads the machine,
 * hoop and preview image path that the previous page passed in, and HoopImage turns the hoop type
 * into an embedded PNG. SendImageAsync uploads the preview file as base64 together with the hoop
 * id. A successful send is tracked, confirmed with a popup and followed by a review request; a
 * failure anywhere in that sequence shows an error popup instead.
 */
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using System.Reflection;

namespace Cyvarix.Crafting.ViewModels
{
	public class DesignPlacementFinalPreviewPageViewModel : ViewModelBase
	{
		private readonly INavigationService _navigation;
		private readonly IApi _api;
		private readonly II18n _i18n;
		private readonly IReviewService _reviewService;

		Hoop? _hoop;
		public Hoop? Hoop
		{
			get => _hoop;
			private set
			{
				// Changing the hoop also raises HoopImage, since that value is computed from Hoop
				// and has no backing field of its own.
				if (SetProperty(ref _hoop, value))
					RaisePropertyChanged(nameof(HoopImage));
			}
		}

		MachineDescription _machine;
		public MachineDescription Machine
		{
			get => _machine;
			set => SetProperty(ref _machine, value);
		}

		/// <summary>
		/// Remembers the last hoop type and its image so repeated binding reads do not reload the
		/// resource; only one entry is kept at a time.
		/// </summary>
		private (string Hoop, ImageSource? Image)? _cachedHoop;
		public ImageSource? HoopImage
		{
			get
			{
				var hoopType = Hoop?.HoopType ?? string.Empty;
				if (hoopType.Equals(""))
					return null;

				if (_cachedHoop is not null && hoopType.Equals(_cachedHoop.Value.Hoop))
					return _cachedHoop.Value.Image;

				try
				{
					var hoopIdLc = hoopType.ToLower();
					var assembly = GetType().Assembly;
					// Matches by lower-cased suffix, so hoop type H100 selects the first resource
					// whose name ends in .h100.png; with no match, First throws and the catch
					// returns null.
					var resourceName = assembly.GetManifestResourceNames().Where(x => x.ToLower().EndsWith($".{hoopIdLc}.png")).First();
					using var s = assembly.GetManifestResourceStream(resourceName);
					using var ms = new MemoryStream();
					s.CopyTo(ms);
					// The PNG is copied into an array so the stream factory can hand out a fresh
					// stream each time the image is read.
					var png = ms.ToArray();

					var image = ImageSource.FromStream(() => new MemoryStream(png));
					_cachedHoop = (hoopType, image);
					return image;
				}
				catch
				{
					return null;
				}
			}
		}

		string _previewImagePath;
		public string PreviewImagePath
		{
			get => _previewImagePath;
			private set => SetProperty(ref _previewImagePath, value);
		}

		public IAsyncRelayCommand SendImage => new AsyncRelayCommand(SendImageAsync);

		protected override string ScreenName => "design_placement_preview";

		public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
		
		public IAsyncRelayCommand GoHomePageCommand => new AsyncRelayCommand(OnGoHomePageCommand);

		public DesignPlacementFinalPreviewPageViewModel(IAnalytics analytics, INavigationService navigation, IApi api, II18n i18n, IReviewService reviewService) : base(analytics)
		{
			_navigation = navigation;
			_api = api;
			_i18n = i18n;
			_reviewService = reviewService;
		}

		async Task OnGoBackCommand()
		{
			await _navigation.NavigateAsync("..");
		}

		async Task OnGoHomePageCommand()
		{
			// Navigates three levels up with a single relative route.
			await _navigation.NavigateAsync("../../../");
		}

		public Task InitializeAsync()
		{
			var parameter = _navigation.GetParameters();
			parameter.TryGetValue("MachineDescription", out MachineDescription machine);
			Machine = machine;
			parameter.TryGetValue("Hoop", out Hoop hoop);
			Hoop = hoop;
			parameter.TryGetValue("PreviewImagePath", out string previewImagePath);
			PreviewImagePath = previewImagePath;

			return Task.CompletedTask;
		}

		async Task SendImageAsync()
		{
			try
			{
				var imagedata = File.ReadAllBytes(PreviewImagePath);

				await _api.SendMachineMessageAsync("load-embedded-hoop-background", Machine.clientId, Machine, new MachineMessageParameter[]
				{
					new MachineMessageParameter
					{
						Key = "hoop-id",
						Value = Hoop.HoopId ?? Hoop.Size,
					},
					new MachineMessageParameter
					{
						Key = "jpg-data-in-base64",
						Value = Convert.ToBase64String(imagedata),
					}
				});

				Analytics.TrackEvent("design_placement_sent", new Dictionary<string, object>
				{
					["item_id"] = Machine.productId,
					["item_variant"] = Hoop.Identifier,
				});

				// The success popup is queued on the main thread and not awaited, so the review
				// request runs without waiting for it.
				MainThread.BeginInvokeOnMainThread(async () =>
					await SuccessPopupPageViewModel.GenerateVM().GeneratePopup(new Dictionary<string, object>
					{
						["Title"] = _i18n.GetString("design_placement_final_preview_sent_title"),
						["Message"] = _i18n.GetString("design_placement_final_preview_sent_message"),
						["Machine"] = Machine
					}));

				// Sits inside the try, so a failing review request also shows the send error
				// popup.
				await _reviewService.RequestReviewAsync();
			}
			catch
			{
				await ErrorPopupPageViewModel.GenerateVM().GeneratePopup(new Dictionary<string, object>
				{
					["Title"] = _i18n.GetString("design_placement_final_preview_error_title"),
					["Message"] = _i18n.GetString("design_placement_final_preview_error_message")
				});
			}
		}
	}
}
