/*
 * Builds the design placement help carousel. Five Lottie animations with localized titles are
 * loaded from embedded JSON resources once, in the constructor, using dark-theme variants when the
 * app theme is dark. CurrentItemChanged enables only the item the carousel reports, disables the
 * rest, and notes when the last item has been reached.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;
using SkiaSharp.Extended.UI.Controls;
using System.Windows.Input;

namespace Cyvarix.Crafting.ViewModels
{
	public partial class DesignPlacementHelpPageViewModel : ViewModelBase
	{
		private readonly II18n _i18n;
		private readonly INavigationService _navigation;

		[ObservableProperty]
		private ICollection<DesignPlacementCameraPageIntroItem> _intro;

		/// <summary>
		/// Null when Intro is empty; otherwise the first item's animation.
		/// </summary>
		public SKLottieImageSource Animation0 => Intro.Count() > 0 ? Intro.ElementAt(0).Animation : null;

		public DesignPlacementHelpPageViewModel(IAnalytics analytics, II18n i18n, INavigationService navigation) : base(analytics)
		{
			_i18n = i18n;
			_navigation = navigation;
			Intro = MakeAnimations();
			RaisePropertyChanged(nameof(Intro));
			RaisePropertyChanged(nameof(Animation0));
		}

		/// <summary>
		/// Set once the last item has been shown and never reset.
		/// </summary>
		private bool _didComplete = false;

		/// <summary>
		/// Supplies the resource suffix: under the dark theme dp_2 becomes dp_2_dark, and any other
		/// theme leaves the name unchanged. It is read only while the items are built, so a later
		/// theme change does not swap the animations.
		/// </summary>
		string Theme => Microsoft.Maui.Controls.Application.Current.RequestedTheme != AppTheme.Dark ? string.Empty : "_dark";
		protected override string ScreenName => "design_placement_help";

		public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
		private async Task OnGoBackCommand()
		{
			await _navigation.NavigateAsync("..");
		}

		public ICommand CurrentItemChanged => new Command<DesignPlacementCameraPageIntroItem>(OnCurrentItemChanged);
		void OnCurrentItemChanged(DesignPlacementCameraPageIntroItem item)
		{
			foreach (var i in Intro.Select((c, index) => (c, index)))
				i.c.IsEnabled = item == i.c;

			// Compares animations rather than items, so the last item is recognized by its
			// animation instance.
			if (!_didComplete && item.Animation == Intro.Last().Animation)
			{
				_didComplete = true;
			}
		}

		ICollection<DesignPlacementCameraPageIntroItem> MakeAnimations()
		{
			// ToArray runs the iterator once, so each resource is loaded a single time and each
			// item keeps one animation instance.
			return AllAnimations().ToArray();

			IEnumerable<DesignPlacementCameraPageIntroItem> AllAnimations()
			{
				yield return new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_1{Theme}"),
					Title = _i18n.GetString("design_placement_help_page_item_title_1"),
				};

				yield return new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_2{Theme}"),
					Title = _i18n.GetString("design_placement_help_page_item_title_2"),
				};

				yield return new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_3{Theme}"),
					Title = _i18n.GetString("design_placement_help_page_item_title_3"),
				};

				yield return new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_4{Theme}"),
					Title = _i18n.GetString("design_placement_help_page_item_title_4"),
				};

				yield return new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_5{Theme}"),
					Title = _i18n.GetString("design_placement_help_page_item_title_5"),
				};
			}
		}

		SKLottieImageSource MakeSKLottieImageSourceInThisAssembly(string name)
		{
			{
				var assembly = GetType().Assembly;
				var fileStream = assembly.GetManifestResourceStream($"quasaBex.DesignPlacement.Resources.Animations.{name}.json");
				// Returns null for a missing resource, which leaves that item without an
				// animation.
				if (fileStream is null)
					return null;

				var ms = new MemoryStream();
				fileStream.CopyTo(ms);
				// The bytes are buffered so every Stream call gets a new MemoryStream at position
				// zero, which lets the animation be loaded more than once.
				var rawBytes = ms.ToArray();

				return new SKStreamLottieImageSource()
				{
					Stream = (cancellationToken) =>
					{
						var bytes = new MemoryStream(rawBytes);
						return Task.FromResult<Stream>(bytes);
					}
				};
			}
		}
	}

	public partial class DesignPlacementCameraPageIntroItem : ObservableObject
	{
		[ObservableProperty]
		private bool _isEnabled;

		public SKLottieImageSource? Animation { get; set; }
		public string? Title { get; set; }
		/// <summary>
		/// Not set by the help page view model.
		/// </summary>
		public string? Description { get; set; }
	}
}
