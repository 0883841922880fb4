/*
 * Builds five help items, each with a localized title and a Lottie animation loaded from embedded
 * JSON. The "_dark" variants are picked when the app's requested theme is dark. The theme is read
 * only while the items are built in the constructor, so a later theme change does not reload them.
 * CurrentItemChanged enables only the item now shown and notes when the last item has been
 * reached. Animation0 exposes the first item's animation for direct binding.
 */
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.Services;
using quasaBex.App.Shared.Services;
using SkiaSharp.Extended.UI.Controls;

namespace EmbroideryApp.ViewModels;

public partial class DesignPlacementHelpPageViewModel : ViewModelBase
{
	private readonly II18n _i18n;
	private readonly INavigationService _navigation;
	
	[ObservableProperty] private ICollection<DesignPlacementCameraPageIntroItem> _intro;

	public DesignPlacementHelpPageViewModel(IAnalytics analytics, II18n i18n, INavigationService navigation) : base(analytics)
	{
		_i18n = i18n;
		_navigation = navigation;
		// Intro is filled before the change notifications below, so Animation0 reads a populated
		// collection.
		Intro = MakeAnimations();
		this.RaisePropertyChanged(nameof(Intro));
		this.RaisePropertyChanged(nameof(Animation0));
	}
	
	/// <summary>
	/// Set once when the last item is shown and never reset.
	/// </summary>
	bool _didComplete = false;
	/// <summary>
	/// Null when there are no items; otherwise the first item's animation, which is itself null if
	/// its resource was not found.
	/// </summary>
	public SKLottieImageSource? Animation0 => Intro.Count() > 0 ? Intro.ElementAt(0).Animation : null;

	private string Theme
	{
		get
		{
			if (Application.Current.RequestedTheme == AppTheme.Dark)
			{
				// Appended to each resource base name, so "dp_1" becomes "dp_1_dark".
				return "_dark";
			}

			return string.Empty;
		}
	}
	
	protected override string ScreenName => "design_placement_help";
	
	public IAsyncRelayCommand GoBackCommand => new AsyncRelayCommand(OnGoBackCommand);
	private async Task OnGoBackCommand()
	{
		await _navigation.NavigateAsync($"..");
	}

	public ICommand CurrentItemChanged => new Command<DesignPlacementCameraPageIntroItem>(OnCurrentItemChanged);

	private void OnCurrentItemChanged(DesignPlacementCameraPageIntroItem item)
	{
		foreach (var ii in Intro.Select((c, index) => (c, index)))
		{
			// Reference comparison: exactly the passed item becomes enabled and all others are
			// disabled; an item not in Intro leaves every item disabled.
			ii.c.IsEnabled = item == ii.c;
		}

		// The last item is recognized by its animation reference, not by its position in the
		// carousel.
		if (!_didComplete && item.Animation == Intro.Last().Animation)
		{
			_didComplete = true;
		}
	}
	
	private ICollection<DesignPlacementCameraPageIntroItem> MakeAnimations()
	{
		return new []
			{
				new DesignPlacementCameraPageIntroItem
				{
					// A missing resource for this name leaves Animation null without failing the
					// whole list.
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_1{Theme}")
					, Title = _i18n.GetString("design_placement_help_page_item_title_1")
				}
				,
				new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_2{Theme}")
					, Title = _i18n.GetString("design_placement_help_page_item_title_2")
				}
				,
				new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_3{Theme}")
					, Title = _i18n.GetString("design_placement_help_page_item_title_3")
				}
				,
				new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_4{Theme}")
					, Title = _i18n.GetString("design_placement_help_page_item_title_4")
				}
				,
				new DesignPlacementCameraPageIntroItem
				{
					Animation = MakeSKLottieImageSourceInThisAssembly($"dp_5{Theme}")
					, Title = _i18n.GetString("design_placement_help_page_item_title_5")
				}
				,
			}
			.ToArray();
	}

	SKLottieImageSource? MakeSKLottieImageSourceInThisAssembly(string name)
	{
		var a = this.GetType().Assembly;
		// For example, "dp_2_dark" gives
		// "quasaBex.DesignPlacement.Resources.Animations.dp_2_dark.json", which must match the
		// manifest name exactly.
		var r = $"quasaBex.DesignPlacement.Resources.Animations.{name}.json";
		var resx = a.GetManifestResourceStream(r);
		if (resx == null)
		{
			return null;
		}
		var ms = new MemoryStream();
		resx.CopyTo(ms);
		// Keeping the bytes lets every Stream call return a new stream, so the animation can be
		// loaded more than once.
		var bytes = ms.ToArray();
		return new SKStreamLottieImageSource
		{
			Stream = cancellationToken => Task.FromResult<Stream>(new MemoryStream(bytes))
		};
	}
}

public partial class DesignPlacementCameraPageIntroItem : ObservableObject
{
	public SKLottieImageSource? Animation { get; set; }

	public string Title { get; set; }

	public string Description { get; set; }
	
	/// <summary>
	/// The generated IsEnabled property raises change notifications, so the view can react when the
	/// current item changes.
	/// </summary>
	[ObservableProperty]
	private bool _isEnabled;
}
