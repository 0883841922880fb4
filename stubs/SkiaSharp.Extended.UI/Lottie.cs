// Stand-in for SkiaSharp.Extended.UI.Controls' Lottie view: a plain view holding the animation source and
// its repeat settings (nothing plays animations here).
using System.ComponentModel;
using System.Globalization;

namespace SkiaSharp.Extended.UI.Controls
{
	public enum SKLottieRepeatMode { Restart, Reverse }

	/// <summary>Where a Lottie animation is read from; a string in XAML names a file.</summary>
	[TypeConverter(typeof(SKLottieImageSourceConverter))]
	public abstract class SKLottieImageSource : Element
	{
		public abstract bool IsEmpty { get; }
	}

	public class SKFileLottieImageSource : SKLottieImageSource
	{
		public string? File { get; set; }
		public override bool IsEmpty => string.IsNullOrEmpty(File);
	}

	public class SKStreamLottieImageSource : SKLottieImageSource
	{
		public Func<CancellationToken, Task<Stream?>>? Stream { get; set; }
		public override bool IsEmpty => Stream is null;
	}

	public class SKLottieImageSourceConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType) => sourceType == typeof(string);
		public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value) =>
			value is string s && s.Length > 0 ? new SKFileLottieImageSource { File = s } : null;
	}

	public class SKLottieView : ContentView
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(SKLottieImageSource), typeof(SKLottieView));
		public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(SKLottieView), 0);
		public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(nameof(RepeatMode), typeof(SKLottieRepeatMode), typeof(SKLottieView), SKLottieRepeatMode.Restart);
		public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(SKLottieView), true);

		public SKLottieImageSource? Source { get => (SKLottieImageSource?)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
		public int RepeatCount { get => (int)GetValue(RepeatCountProperty); set => SetValue(RepeatCountProperty, value); }
		public SKLottieRepeatMode RepeatMode { get => (SKLottieRepeatMode)GetValue(RepeatModeProperty); set => SetValue(RepeatModeProperty, value); }
		public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
	}
}
