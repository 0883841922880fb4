// Stand-in for CommunityToolkit.Maui.Views: Popup (shown through IPopupService, closed with a result),
// AvatarView, Expander, and MediaElement (a plain stand-in: there is no media playback here).
using System.ComponentModel;
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using MediaElementState = CommunityToolkit.Maui.Core.Primitives.MediaElementState;

namespace CommunityToolkit.Maui.Views
{
	/// <summary>A popup: content shown above the page until <see cref="Close"/> gives its result.</summary>
	public class Popup : ContentView
	{
		TaskCompletionSource<object?> result = new();
		bool parentSet;

		public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.LightGray);
		public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));
		public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty = BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
		public Size Size { get => (Size)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
		public bool CanBeDismissedByTappingOutsideOfPopup { get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty); set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value); }

		/// <summary>True from <see cref="Open"/> until the popup is closed.</summary>
		public bool IsOpen { get; private set; }
		/// <summary>Completes with the value the popup is closed with.</summary>
		public Task<object?> Result => result.Task;

		public event EventHandler? Opened;
		public event EventHandler<PopupClosedEventArgs>? Closed;

		/// <summary>Shows the popup over <paramref name="owner"/> (the current page when null).</summary>
		public Task<object?> Open(Element? owner = null)
		{
			if (IsOpen) return Result;
			if (result.Task.IsCompleted) result = new();
			owner ??= Application.Current?.Windows.FirstOrDefault()?.Page;
			if (owner is not null && Parent is null) { Parent = owner; parentSet = true; }
			IsOpen = true;
			Opened?.Invoke(this, EventArgs.Empty);
			return Result;
		}

		/// <summary>Closes an open popup with <paramref name="result"/>; closing one not open does nothing.</summary>
		public void Close(object? result = null)
		{
			if (!IsOpen) return;
			IsOpen = false;
			if (parentSet) { Parent = null; parentSet = false; }
			// Nothing here closes the popup on a tap outside, so this flag is always false. The
			// toolkit passes true when such a tap closes the popup.
			Closed?.Invoke(this, new PopupClosedEventArgs(result, false));
			this.result.TrySetResult(result);
		}
	}

	/// <summary>A round badge showing a short text (initials or a symbol).</summary>
	public class AvatarView : Border
	{
		readonly Label label = new() { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };

		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AvatarView), "?",
			propertyChanged: (b, _, n) => ((AvatarView)b).label.Text = (string)n);
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AvatarView), Colors.Black,
			propertyChanged: (b, _, n) => ((AvatarView)b).label.TextColor = (Color)n);
		public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(AvatarView), Colors.White,
			propertyChanged: (b, _, n) => ((AvatarView)b).Stroke = (Color)n);

		public AvatarView()
		{
			label.Text = Text;
			label.TextColor = TextColor;
			Stroke = BorderColor;
			Content = label;
		}

		public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
		public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
		public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
	}

	/// <summary>A header that shows or hides its content when tapped.</summary>
	[ContentProperty(nameof(Content))]
	public class Expander : ContentView
	{
		readonly VerticalStackLayout stack = new();

		public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander),
			propertyChanged: (b, _, _) => ((Expander)b).Rebuild());
		public static new readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander),
			propertyChanged: (b, _, _) => ((Expander)b).Rebuild());
		public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false,
			BindingMode.TwoWay, propertyChanged: (b, _, n) => ((Expander)b).OnExpandedChanged((bool)n));

		public Expander()
		{
			base.Content = stack;
			var tap = new TapGestureRecognizer();
			tap.Tapped += (_, _) => IsExpanded = !IsExpanded;
			// The tap sits on the whole stack, so tapping the content toggles it too. The
			// toolkit's Expander toggles only on a header tap.
			stack.GestureRecognizers.Add(tap);
		}

		public View? Header { get => (View?)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
		public new View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
		public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

		public event EventHandler<ExpandedChangedEventArgs>? ExpandedChanged;

		void Rebuild()
		{
			stack.Children.Clear();
			if (Header is not null) stack.Children.Add(Header);
			if (Content is not null) { Content.IsVisible = IsExpanded; stack.Children.Add(Content); }
		}

		void OnExpandedChanged(bool expanded)
		{
			if (Content is not null) Content.IsVisible = expanded;
			ExpandedChanged?.Invoke(this, new ExpandedChangedEventArgs(expanded));
		}
	}

	public class ExpandedChangedEventArgs(bool isExpanded) : EventArgs
	{
		public bool IsExpanded { get; } = isExpanded;
	}

	/// <summary>
	/// Media player view. Nothing decodes or plays media here: Play, Pause and Stop move
	/// <see cref="CurrentState"/> and raise <see cref="StateChanged"/> as a player would.
	/// </summary>
	public class MediaElement : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(MediaSource), typeof(MediaElement));
		public static readonly BindableProperty ShouldAutoPlayProperty = BindableProperty.Create(nameof(ShouldAutoPlay), typeof(bool), typeof(MediaElement), false);
		public static readonly BindableProperty ShouldLoopPlaybackProperty = BindableProperty.Create(nameof(ShouldLoopPlayback), typeof(bool), typeof(MediaElement), false);
		public static readonly BindableProperty ShouldShowPlaybackControlsProperty = BindableProperty.Create(nameof(ShouldShowPlaybackControls), typeof(bool), typeof(MediaElement), true);
		public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(MediaElement), Aspect.AspectFit);
		public static readonly BindableProperty SpeedProperty = BindableProperty.Create(nameof(Speed), typeof(double), typeof(MediaElement), 1.0);
		public static readonly BindableProperty CurrentStateProperty = BindableProperty.Create(nameof(CurrentState), typeof(MediaElementState), typeof(MediaElement), MediaElementState.None,
			propertyChanged: (b, o, n) => ((MediaElement)b).StateChanged?.Invoke(b, new MediaStateChangedEventArgs((MediaElementState)o, (MediaElementState)n)));

		public MediaSource? Source { get => (MediaSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
		public bool ShouldAutoPlay { get => (bool)GetValue(ShouldAutoPlayProperty); set => SetValue(ShouldAutoPlayProperty, value); }
		public bool ShouldLoopPlayback { get => (bool)GetValue(ShouldLoopPlaybackProperty); set => SetValue(ShouldLoopPlaybackProperty, value); }
		public bool ShouldShowPlaybackControls { get => (bool)GetValue(ShouldShowPlaybackControlsProperty); set => SetValue(ShouldShowPlaybackControlsProperty, value); }
		public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
		public double Speed { get => (double)GetValue(SpeedProperty); set => SetValue(SpeedProperty, value); }
		public MediaElementState CurrentState { get => (MediaElementState)GetValue(CurrentStateProperty); private set => SetValue(CurrentStateProperty, value); }

		public event EventHandler<MediaStateChangedEventArgs>? StateChanged;
		/// <summary>The same event as <see cref="StateChanged"/>, under its older name.</summary>
		public event EventHandler<MediaStateChangedEventArgs>? CurrentStateChanged { add => StateChanged += value; remove => StateChanged -= value; }
		/// <summary>
		/// This stub never opens any media, so this event is never raised. The toolkit raises it
		/// once a source has loaded.
		/// </summary>
		public event EventHandler? MediaOpened;

		public void Play() => CurrentState = MediaElementState.Playing;
		public void Pause() => CurrentState = MediaElementState.Paused;
		public void Stop() => CurrentState = MediaElementState.Stopped;
	}

	/// <summary>Where a <see cref="MediaElement"/> reads its media from: a URI, an app resource or a file.</summary>
	[TypeConverter(typeof(MediaSourceConverter))]
	public class MediaSource
	{
		/// <summary>
		/// Here one class holds every kind of source. The toolkit uses the subclasses
		/// UriMediaSource, FileMediaSource and ResourceMediaSource, which callers can test by type.
		/// </summary>
		public string? Uri { get; init; }
		public string? Path { get; init; }
		public bool IsResource { get; init; }

		public static MediaSource FromUri(string uri) => new() { Uri = uri };
		public static MediaSource FromUri(Uri uri) => new() { Uri = uri.OriginalString };
		public static MediaSource FromResource(string path) => new() { Path = path, IsResource = true };
		public static MediaSource FromFile(string path) => new() { Path = path };

		/// <summary>A string is a URI when it parses as an absolute one, else a file path.</summary>
		public static implicit operator MediaSource?(string? source) =>
			string.IsNullOrWhiteSpace(source) ? null
			: System.Uri.TryCreate(source, UriKind.Absolute, out var u) && u.Scheme != "file" ? FromUri(u) : FromFile(source);

		public override string ToString() => Uri ?? Path ?? "";
	}

	public class MediaSourceConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string);
		public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) => (MediaSource?)(value as string);
	}
}
