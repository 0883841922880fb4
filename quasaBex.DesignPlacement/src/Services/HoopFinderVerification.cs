/*
 * Copies an embedded JPEG resource to the app's local data folder and runs the hoop finder on the
 * copied file. The corner result is read and then discarded.
 */
using Microsoft.Maui.Graphics;
using System.Linq;
using quasaBex.EmbSupport.Interfaces;

namespace quasaBex.DesignPlacement.Services;

public static class HoopFinderVerification
{
	public static void TestCase1(this IHoopFinder hf)
	{
		// Dummy serves only to reach the assembly that holds the embedded image.
		var assembly = (new Dummy()).GetType().Assembly;
		var imageName = "1716367086742-best.jpg";
		// First throws InvalidOperationException if no resource name contains the image name.
		var resourceName = assembly.GetManifestResourceNames().Where(x => x.Contains(imageName)).First();
		Stream stream = assembly.GetManifestResourceStream(resourceName);
		var filePath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
			imageName);
		
		MemoryStream memStream = new MemoryStream();
		stream.CopyTo(memStream);
		byte[] data = memStream.ToArray();
		File.WriteAllBytes(filePath, data);

		
		// Not awaited; x.Result rethrows any failure as an AggregateException inside the
		// continuation.
		hf.FindHoopAsync(filePath).ContinueWith(x =>
		{
			Point[] result = x.Result;
		});
	}

	class Dummy { }
}
