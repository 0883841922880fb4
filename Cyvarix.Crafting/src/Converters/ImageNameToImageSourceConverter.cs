/*
 * Resolves image names to ImageSource objects, either from this assembly's embedded resources or
 * through a pluggable SVG loader. Convert takes the name from its parameter. When the parameter is
 * a Binding, it instead takes the name from the property of the value named by the binding's Path.
 * Only names ending in .svg produce an image there. The static helpers wrap both lookups for use
 * from code.
 */
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Reflection;
using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Converters;

public class ImageNameToImageSourceConverter : IValueConverter
{
	/// <summary>
	/// When set, it loads the SVG names on every platform; otherwise they load as resources only on
	/// Android or iOS.
	/// </summary>
	public static Func<string, ImageSource> LoadSvgImageFromResourceName;
	


	private static void OnAndroidOrIOS(Action action)
	{
		if (DeviceInfo.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Platform.Equals(DevicePlatform.iOS))
			action();
	}
	private static void OnWindows(Action action)
	{
		if (DeviceInfo.Platform.Equals(DevicePlatform.WinUI))
			action();
	}

	public static ImageSource ImageSourceFromPngResourceName(string resourceName)
	{
		// The instance only serves to reach this class's assembly. The first manifest resource
		// whose name ends with the given name, ignoring case, is used; otherwise the result is
		// null.
		var assemply = new ImageNameToImageSourceConverter().GetType().Assembly;
		var names = assemply.GetManifestResourceNames().Where(x => x.EndsWith(resourceName,StringComparison.InvariantCultureIgnoreCase));

		if (names.Any())
			return ImageSource.FromResource(names.First(),assemply);

		return null;
	}

	public static ImageSource ImageSourceFromSvgResourceName(string resourceName)
	{
		var instance = new ImageNameToImageSourceConverter();

		// The name goes in as the parameter, because Convert reads the name from the parameter,
		// not from value.
		return instance.Convert(resourceName, null, resourceName, CultureInfo.InvariantCulture) as ImageSource;
	}

	public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
	{
		string imageName;
		ImageSource imageSource = null;

		if (parameter is Binding binding)
		{
			try
			{
				// A failure here, such as a null value or a missing property, is swallowed. The
				// parameter then stays the Binding, is not a string, and the result is null.
				parameter = value.GetType().GetProperty(binding.Path).GetValue(value, null);
			}
			catch
			{
			}
		}

		if (parameter is string)
		{
			imageName = (string)parameter;

			// Any other extension yields null.
			if (imageName.ToLowerInvariant().EndsWith(".svg"))
			{
				try
				{
					if (LoadSvgImageFromResourceName != null)
					{
						imageSource = LoadSvgImageFromResourceName(imageName);
					}
					else
					{
						// Without a custom loader, platforms other than Android and iOS get null.
						OnAndroidOrIOS(() =>
						{
							imageSource = ImageSource.FromResource(imageName);
						});
					}
				}
				catch { }
			}
		}
		return imageSource;
	}

	public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
	{
		throw new NotImplementedException();
	}
}
