using System.Globalization;
using Cyvarix.FabricStash.Helpers;

namespace Cyvarix.FabricStash.Converters;

/// <summary>
/// Reads the property named by the parameter from the value (or the value itself without a parameter) and answers
/// whether it is set: not null, not empty, not false, not zero.
/// </summary>
public class GenericPropertyConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		if (parameter is string name && value is not null)
			value = value.GetType().GetProperty(name)?.GetValue(value);
		return value switch { null => false, string s => s.Length > 0, bool b => b, int i => i != 0, double d => d != 0, System.Collections.ICollection c => c.Count > 0, _ => true };
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A size in millimetres shown in the unit given as second value ("mm" or "in").</summary>
public class FabricUnitConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
	{
		if (values?.Length < 2 || values[0] is not double millimeters)
			return string.Empty;
		return values[1] as string == "in"
			? $"{FabricUnitHelper.MilliMetersToInches(millimeters).ToString("0.##", culture)}\""
			: $"{Math.Ceiling(millimeters).ToString(culture)} mm";
	}

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
