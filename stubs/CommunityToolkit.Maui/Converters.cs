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
}
