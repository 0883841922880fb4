/*
 * Value converters for the quilting pages: a base64 image string to an image source, sizes with
 * units or as "H x W" text, and a count with a label. Each multi-value converter returns an empty
 * string unless it gets at least two values of the expected types. All of them are one-way, since
 * every ConvertBack throws. QuiltingConverters registers one shared instance of each.
 */
using System.Globalization;
using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Converters;

/// <summary>A base64 image (PNG/JPEG) to an image source.</summary>
public class Base64ToImageSourceConverter : IValueConverter
{
	/// <summary>
	/// Decoding happens inside the stream factory, so invalid base64 throws when the image opens
	/// its stream, not here; a null, empty or non-string value gives no image.
	/// </summary>
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
		value is string base64 && base64.Length > 0 ? ImageSource.FromStream(() => new MemoryStream(System.Convert.FromBase64String(base64))) : null;

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A size and its unit, e.g. "10.5 in".</summary>
public class QuiltUnitsConverter : IMultiValueConverter
{
	/// <summary>
	/// Any unit other than centimetre or millimetre, Inch included, falls back to "in".
	/// </summary>
	public static string Symbol(MeasurementUnits units) => units switch { MeasurementUnits.Centimeter => "cm", MeasurementUnits.Millimeter => "mm", _ => "in" };

	/// <summary>
	/// The culture sets the decimal separator, and "0.##" drops trailing zeros, so 10.0 with
	/// Centimeter gives "10 cm".
	/// </summary>
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
		values?.Length > 1 && values[0] is double size && values[1] is MeasurementUnits units ? $"{size.ToString("0.##", culture)} {Symbol(units)}" : string.Empty;

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Height and width as "H x W".</summary>
public class FormatUnitConverter : IMultiValueConverter
{
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
		values?.Length > 1 && values[0] is double height && values[1] is double width ? $"{height.ToString("0.##", culture)} x {width.ToString("0.##", culture)}" : string.Empty;

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A count followed by the text given as parameter, e.g. "3 pieces selected".</summary>
public class CountToTextConverter : IValueConverter
{
	/// <summary>
	/// Trim removes the joining space when either part is empty, so a null count with parameter
	/// "pieces" gives "pieces".
	/// </summary>
	public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => $"{value} {parameter}".Trim();

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>A document's size in millimetres, "H x W mm".</summary>
public class CraftingMaterialConverter : IMultiValueConverter
{
	/// <summary>
	/// Only float values match, so doubles give an empty string. Math.Round rounds halves to even,
	/// so 210.5 and 297.4 give "210 x 297 mm".
	/// </summary>
	public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
		values?.Length > 1 && values[0] is float height && values[1] is float width ? $"{Math.Round(height)} x {Math.Round(width)} mm" : string.Empty;

	public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>The quilting converters under the keys the pages use; the app merges it into its resources.</summary>
public class QuiltingConverters : ResourceDictionary
{
	/// <summary>
	/// Keys equal the class names, so pages look converters up by type name.
	/// </summary>
	public QuiltingConverters()
	{
		Add(nameof(Base64ToImageSourceConverter), new Base64ToImageSourceConverter());
		Add(nameof(QuiltUnitsConverter), new QuiltUnitsConverter());
		Add(nameof(FormatUnitConverter), new FormatUnitConverter());
		Add(nameof(CountToTextConverter), new CountToTextConverter());
		Add(nameof(CraftingMaterialConverter), new CraftingMaterialConverter());
	}
}
