// Stand-in for CommunityToolkit.Maui.Core: the popup service contract, popup/snackbar/status bar types,
// the media element states and the colour helpers the callers use.
using System.ComponentModel;
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Layouts")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "CommunityToolkit.Maui.Behaviors")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "CommunityToolkit.Maui.Converters")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "CommunityToolkit.Maui.Layouts")]

namespace CommunityToolkit.Maui.Core
{
	/// <summary>Shows the popup registered for a view model and completes with the result it closes with.</summary>
	public interface IPopupService
	{
		Task<object?> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default);
	}

	public class PopupClosedEventArgs(object? result, bool wasDismissedByTappingOutsideOfPopup) : EventArgs
	{
		public object? Result { get; } = result;
		public bool WasDismissedByTappingOutsideOfPopup { get; } = wasDismissedByTappingOutsideOfPopup;
	}

	public class SnackbarOptions
	{
		public Color BackgroundColor { get; set; } = Colors.LightGray;
		public Color TextColor { get; set; } = Colors.Black;
		public Color ActionButtonTextColor { get; set; } = Colors.Black;
		public CornerRadius CornerRadius { get; set; } = new(4);
		public Microsoft.Maui.Font Font { get; set; } = Microsoft.Maui.Font.SystemFontOfSize(14);
		public double CharacterSpacing { get; set; }
	}

	public enum StatusBarStyle { Default, LightContent, DarkContent }

	/// <summary>The states under this older name are the same values as <see cref="Primitives.MediaElementState"/>.</summary>
	public static class MediaElementState
	{
		public const Primitives.MediaElementState None = Primitives.MediaElementState.None, Opening = Primitives.MediaElementState.Opening,
			Buffering = Primitives.MediaElementState.Buffering, Playing = Primitives.MediaElementState.Playing,
			Paused = Primitives.MediaElementState.Paused, Stopped = Primitives.MediaElementState.Stopped, Failed = Primitives.MediaElementState.Failed;
	}
}

namespace CommunityToolkit.Maui.Core.Primitives
{
	public enum MediaElementState { None, Opening, Buffering, Playing, Paused, Stopped, Failed }

	public class MediaStateChangedEventArgs(MediaElementState oldState, MediaElementState newState) : EventArgs
	{
		public MediaElementState OldState { get; } = oldState;
		public MediaElementState NewState { get; } = newState;
	}
}

namespace CommunityToolkit.Maui.Core.Extensions
{
	public static class ColorConversionExtensions
	{
		/// <summary>
		/// WithRed, WithGreen and WithBlue take any value unchecked in this stub. The toolkit
		/// throws ArgumentOutOfRangeException for values outside 0 to 1.
		/// </summary>
		public static Color WithRed(this Color c, double red) => new((float)red, c.Green, c.Blue, c.Alpha);
		public static Color WithGreen(this Color c, double green) => new(c.Red, (float)green, c.Blue, c.Alpha);
		public static Color WithBlue(this Color c, double blue) => new(c.Red, c.Green, (float)blue, c.Alpha);
	}
}

// Namespaces of the package that callers import but take no type from.
namespace CommunityToolkit.Maui.Core.Platform { internal static class NamespaceAnchor { } }
namespace CommunityToolkit.Maui.Core.Services { internal static class NamespaceAnchor { } }
namespace CommunityToolkit.Maui.Core.Views { internal static class NamespaceAnchor { } }
namespace CommunityToolkit.Maui.Extensions { internal static class NamespaceAnchor { } }
namespace CommunityToolkit.Maui.ImageSources { internal static class NamespaceAnchor { } }
namespace CommunityToolkit.Maui.MediaElement { internal static class NamespaceAnchor { } }
