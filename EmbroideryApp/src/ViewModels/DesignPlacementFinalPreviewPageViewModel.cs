/*
 * Reads the machine, hoop and preview image path from the navigation parameters, then lets the
 * user send that preview to the machine as base64 JPEG data together with a hoop identifier.
 * HoopImage finds an embedded PNG whose resource name ends with ".{hoop type}.png" and caches the
 * result for one hoop type. A send records an analytics event, queues a success popup on the main
 * thread and then requests a review. Any exception in that chain shows an error popup instead.
 * InitializeAsync has to run before SendImage, because sending reads Machine, Hoop and
 * PreviewImagePath.
 */
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Services;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;

namespace EmbroideryApp.ViewModels;

public class DesignPlacementFinalPreviewPageViewModel : ViewModelBase
{
	private readonly INavigationService _navigation;
	private readonly IApi _api;
	private readonly II18n _i18n;
	private readonly IReviewService _reviewService;

	private Hoop _hoop;
	private MachineDescription _machine;
	private string _previewImagePath;
	
	public DesignPlacementFinalPreviewPageViewModel(IAnalytics analytics, INavigationService navigation, IApi api, II18n i18n, IReviewService reviewService) : base(analytics)
	{
		_navigation = navigation;
		_api = api;
		_i18n = i18n;
		_reviewService = reviewService;
	}

	public Hoop Hoop
	{
		get => _hoop;
		private set
		{
			// Raising HoopImage only when the hoop actually changes makes bindings re-read the
			// image for the new hoop type.
			if (SetProperty(ref _hoop, value))
			{
				RaisePropertyChanged(nameof(HoopImage));
			}
		}
	}
	public MachineDescription Machine
	{
		get => _machine;
		set => SetProperty(ref _machine, value);
	}
	
	/// <summary>
	/// Holds a single entry, the last hoop type resolved; resolving a different type replaces it.
	/// </summary>
	private (string HoopId, ImageSource Source)? _cachedHoop;
	public ImageSource? HoopImage
	{
		get
		{
			var hoopId = Hoop?.HoopType ?? string.Empty;
			// A null hoop or an empty HoopType yields no image.
			if (hoopId.Equals(""))
			{
				return null;
			}

			if (_cachedHoop.HasValue && hoopId.Equals(_cachedHoop.Value.HoopId))
			{
				return _cachedHoop.Value.Source;
			}

			try
			{
				var hoopIdLc = hoopId.ToLower();
				var asm = this.GetType().Assembly;
				// The match ignores case: HoopType "Hoop1" matches any resource name ending in
				// ".hoop1.png". First throws when nothing matches, and the catch below turns that
				// into null.
				var resource = asm.GetManifestResourceNames()
					.Where(x => x.ToLower().EndsWith($".{hoopIdLc}.png")).First();
				using var s = asm.GetManifestResourceStream(resource);
				using var ms = new MemoryStream();
				s.CopyTo(ms);
				// The bytes are copied out because the resource stream is disposed when the getter
				// returns, so each stream request from the ImageSource gets a fresh MemoryStream
				// over the same array.
				var png = ms.ToArray();
				var src = ImageSource.FromStream(() => new MemoryStream(png));
				// Only successful lookups are cached, so a failed lookup is tried again on the
				// next read.
				_cachedHoop = (hoopId, src);
				return src;
			}
			catch
			{
				return null;
			}
		}
	}
	public string? PreviewImagePath
	{
		get => _previewImagePath;
		private set => SetProperty(ref _previewImagePath, value);
	}

	public IAsyncRelayCommand SendImage => new AsyncRelayCommand(SendImageAsync);
	
	protected override string ScreenName => "design_placement_preview";

	public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
	public IAsyncRelayCommand GoHomePageCommand => new AsyncRelayCommand(OnGoHomePageCommand);
	
	private async Task OnGoBackCommand()
	{
		await _navigation.NavigateAsync($"..");
	}
	
	private async Task OnGoHomePageCommand()
	{
		// Pops three levels of navigation in one step.
		await _navigation.NavigateAsync($"../../../");
	}

	public Task InitializeAsync()
	{
		var d = _navigation.GetParameters();
		d.TryGetValue("MachineDescription", out MachineDescription machine);
		Machine = machine;

		d.TryGetValue("Hoop", out Hoop hoop);
		Hoop = hoop;

		d.TryGetValue("PreviewImagePath", out string imagePath);
		PreviewImagePath = imagePath;

		return Task.CompletedTask;
	}
	
	private async Task SendImageAsync()
	{
		try
		{
			// A null path or a missing file throws here and lands in the catch, which shows the
			// error popup.
			var bytes = File.ReadAllBytes(PreviewImagePath);

			// The hoop-id parameter uses HoopId and falls back to Size when HoopId is null.
			await _api.SendMachineMessageAsync
			(
			"load-embedded-hoop-background",
			Machine.clientId,
			Machine,
			new MachineMessageParameter
			{
				Key = "hoop-id", Value = Hoop.HoopId ?? Hoop.Size
			},
			new MachineMessageParameter
			{
				Key = "jpg-data-in-base64", Value = Convert.ToBase64String(bytes)
			}
			);
			
			base.Analytics.TrackEvent("design_placement_sent", new Dictionary<string, object>
			{
				["item_id"] = Machine.productId,
				["item_variant"] = Hoop.Identifier
			});
			
			// The popup is only queued and is not awaited, so the review request goes ahead
			// without waiting for the popup.
			MainThread.BeginInvokeOnMainThread(async () => { await SuccessPopupPageViewModel.GenerateVM().GeneratePopup(new Dictionary<string, object>()
					{ { "Title", _i18n.GetString("design_placement_final_preview_sent_title") }
						, { "Message", _i18n.GetString("design_placement_final_preview_sent_message") }
						, { "Machine", Machine }
					}
				);
			});
			
			// An exception from the review request is also caught below, even though the success
			// popup is already queued.
			await _reviewService.RequestReviewAsync();
		}
		catch
		{
			await ErrorPopupPageViewModel.GenerateVM().GeneratePopup(new Dictionary<string, object>()
				{ { "Title", _i18n.GetString("design_placement_final_preview_error_title") }
					, { "Message", _i18n.GetString("design_placement_final_preview_error_message") }
				}
			);
		}
	}
}
