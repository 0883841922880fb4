/*
 * Reads crafting material and pen type settings as JSON arrays from remote config, and keeps
 * user-defined material items in a JSON file in the app's local folder. The remote lookups turn
 * any parse failure into an empty array, so callers never get null from them. DeleteCustomSetting
 * reads the file through ReadFromClipDataFile, removes one matching item and writes the whole list
 * back through SaveCustomSettings.
 */
using Newtonsoft.Json;
using EmbroideryApp.Models;
using EmbroideryApp.Views.PrepareProject;

namespace EmbroideryApp.Services;

public class CraftingMaterialsService : ICraftingMaterialsService
{
	private readonly IRemoteConfig _remoteConfig;

	public CraftingMaterialsService(IRemoteConfig remoteConfig)
	{
		_remoteConfig = remoteConfig;
	}

	public ICollection<CraftingMaterialSettings> GetCraftingMaterialSettings()
	{
		ICollection<CraftingMaterialSettings> craftingMaterialSettings = null;

		try
		{
			// Invalid JSON throws and is discarded; a JSON "null" deserializes to null, which the
			// return line replaces with an empty array.
			craftingMaterialSettings = JsonConvert.DeserializeObject<CraftingMaterialSettings[]>
			(
				_remoteConfig.GetString("crafting_material_settings")
			);
		}
		catch (Exception) { }

		return craftingMaterialSettings ?? new CraftingMaterialSettings[] { };
	}

    public async Task SaveCustomSettings(string textToSave)
    {
        var filePath = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "CustomSettings.json"); ;
		// Overwrites the whole file in one call, so the text passed in must be the complete list.
		System.IO.File.WriteAllText(filePath, textToSave);  
		await Task.Delay(5);
    }

	public async Task<List<CraftingMaterialItem>?> ReadFromClipDataFile<T>()
	{
		try
		{
			var filePath = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "CustomSettings.json");
			try
			{
				if(File.Exists(filePath))
				{
					// Read or parse failures land in the catch below and give an empty list; a
					// file holding "null" returns null, which DeleteCustomSetting replaces with an
					// empty list.
					var existingData = JsonConvert.DeserializeObject<List<CraftingMaterialItem>>(
						await System.IO.File.ReadAllTextAsync(filePath));
					return existingData;
				}
				else
				{
					return new List<CraftingMaterialItem>() { };
				}
			}
			catch (Exception ex)
			{
				return new List<CraftingMaterialItem>();
			}
		}
		catch (Exception ex)
		{
			return new List<CraftingMaterialItem>();
		}
	}

	public async Task<bool> DeleteCustomSetting(CraftingMaterialItem SelectedCraftingMaterial)
	{
		// load the list from the file 
		var existingData = await ReadFromClipDataFile<List<CraftingMaterialItem>>() ?? new List<CraftingMaterialItem>();

		// check if exist that item 
		// remove it from the list 
		// save JSON to file 
		if (SelectedCraftingMaterial != null)
		{
			// Matches only when the selected item's FamilyKey is "custom-settings" and a stored
			// Key equals the selected Key lowercased; for example, selected "Linen" finds stored
			// "linen" but not "Linen".
			var crafting = existingData.Find((CraftingMaterialItem cm) => (cm.Key == SelectedCraftingMaterial.Key.ToLower() && SelectedCraftingMaterial.FamilyKey == "custom-settings"));
			
			// Remove it from the list 
			if (crafting != null)
			{
				existingData.Remove(crafting);

				string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(existingData);

				// add the updates list; only when an item was removed, so a file that could not
				// be read is not overwritten with an empty list
				await SaveCustomSettings(jsonData);
			}
		}

		// Returns true whether or not an item was found and removed.
		return true ;
	}
	 
	public ICollection<CraftingPenTypeSetting> GetCraftingPenTypeSettings()
	{
		ICollection<CraftingPenTypeSetting> craftingPenTypeSettings = null;

		try
		{
			craftingPenTypeSettings = JsonConvert.DeserializeObject<CraftingPenTypeSetting[]>
			(
				_remoteConfig.GetString("crafting_pen_types")
			);
		}
		catch (Exception) { }

		// Uses the same empty-array fallback as GetCraftingMaterialSettings.
		return craftingPenTypeSettings ?? new CraftingPenTypeSetting[] { };
	}
}
