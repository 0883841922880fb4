using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace quasaBex.App.Shared.Services;

///   <summary>
/// The service that reads JSON files from the app package and returns a variety of objects
/// </summary>
public class JsonService : IJsonService
{
	/// <summary>
	/// Reads a given JSON file from the app's package and returns the JSON string
	/// </summary>
	public async Task<string> ReadJsonString(string filename)
	{
		try
		{
			// OpenAppPackageFileAsync reads only files bundled with the app, not arbitrary paths.
			await using var stream = await FileSystem.OpenAppPackageFileAsync(filename);
			using var reader = new StreamReader(stream);
			return await reader.ReadToEndAsync();
		}
		catch (Exception ex)
		{
			Console.WriteLine($"Error reading JSON: {ex.Message}");
			// Any failure, including a missing file, yields "{}" so callers can still deserialize
			// to an empty object instead of handling an exception.
			return "{}"; // returning empty JSON object
		}
	}
}
