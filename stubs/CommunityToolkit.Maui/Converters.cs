// Stand-in for CommunityToolkit.Maui.Converters: the converters the callers use, usable as resources
// or inline as markup extensions.
using System.Globalization;
using Microsoft.Maui.Controls.Xaml;

namespace CommunityToolkit.Maui.Converters
{
	[AcceptEmptyServiceProvider]
	public abstract class BaseConverter : IValueConverter, IMarkupExtension<IValueConverter>
	{
		public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
		public virtual object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
		public IValueConverter ProvideValue(IServiceProvider serviceProvider) => this;
		object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
	}

	/// <summary>true to false and back.</summary>
	public class InvertedBoolConverter : BaseConverter
	{
		public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
			value is bool b ? !b : throw new ArgumentException("Value must be a bool", nameof(value));
		public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Convert(value, targetType, parameter, culture);
	}

	/// <summary>Whether the value is a string with at least one character.</summary>
	public class IsStringNotNullOrEmptyConverter : BaseConverter
	{
		public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);
	}

	/// <summary>Whether the value differs from the converter parameter.</summary>
	public class IsNotEqualConverter : BaseConverter
	{
		public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => !Equals(value, parameter);
	}
	/// <summary>Whether the value is null or an empty string.</summary>
	public class IsStringNullOrEmptyConverter : BaseConverter
	{
		public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => string.IsNullOrEmpty(value as string);
	}

	public enum TextCaseType { None, Upper, Lower, FirstUpper }

	/// <summary>Changes the case of a text: by <see cref="Type"/>, or by a <see cref="TextCaseType"/> given as the parameter.</summary>
	public class TextCaseConverter : BaseConverter
	{
		public TextCaseType Type { get; set; }

		public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
		{
			if (value is not string text) return value;
			culture ??= CultureInfo.CurrentCulture;
			var type = parameter is TextCaseType t ? t : parameter is string s && Enum.TryParse<TextCaseType>(s, true, out var p) ? p : Type;
			return type switch
			{
				TextCaseType.Upper => text.ToUpper(culture),
				TextCaseType.Lower => text.ToLower(culture),
				TextCaseType.FirstUpper when text.Length > 0 => char.ToUpper(text[0], culture) + text[1..],
				_ => text
			};
		}
	}
}
