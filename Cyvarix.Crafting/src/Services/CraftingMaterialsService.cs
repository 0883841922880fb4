/*
 * Reads material and pen-type settings from remote configuration as JSON arrays, and keeps custom
 * material items in CustomSettings.json in the app data folder. DeleteCustomSetting reads that
 * file through ReadFromClipDataFile, removes one entry and writes the rest back through
 * SaveCustomSettings. Read and parse failures become empty collections instead of exceptions.
 */
using quasaBex.SewingAssistant.Services;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Views.PrepareProject;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services
{
    public class CraftingMaterialsService : ICraftingMaterialsService
    {
        private readonly IRemoteConfig _remoteConfig;
        public CraftingMaterialsService(IRemoteConfig remoteConfig)
        {
            _remoteConfig = remoteConfig;
        }
        /// <summary>
        /// Deserializes the "crafting_material_settings" remote value. A parse error, or a value
        /// that deserializes to null, yields an empty array, so callers never get null.
        /// </summary>
        public ICollection<CraftingMaterialSettings> GetCraftingMaterialSettings()
        {
            ICollection<CraftingMaterialSettings> CraftingMaterialSettings = null;
            try
            {
                CraftingMaterialSettings = JsonConvert.DeserializeObject<CraftingMaterialSettings[]>(_remoteConfig.GetString("crafting_material_settings"));
            }
            catch (Exception e)
            {
                // ignore the error and just go on.
            }
            return CraftingMaterialSettings ?? new CraftingMaterialSettings[] { };
        }
        /// <summary>
        /// Overwrites the whole file with the given text, then waits briefly after the synchronous
        /// write.
        /// </summary>
        public async Task SaveCustomSettings(string textToSave)
        {
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "CustomSettings.json"), textToSave);

            await Task.Delay(5);
        }
        /// <summary>
        /// Returns the file's list of custom items. A missing file or a read or parse error gives
        /// an empty list, while a file holding JSON null gives null.
        /// </summary>
        public async Task<List<CraftingMaterialItem>> ReadFromClipDataFile<T>()
        {
            try
            {
                if(System.IO.File.Exists(System.IO.Path.Combine(FileSystem.AppDataDirectory, "CustomSettings.json")))
                {
                    string JsonFromFile = await System.IO.File.ReadAllTextAsync(System.IO.Path.Combine(FileSystem.AppDataDirectory, "CustomSettings.json"));

                    return JsonConvert.DeserializeObject<List<CraftingMaterialItem>>(JsonFromFile);
                }
                else
                {
                    return new List<CraftingMaterialItem>();
                }
                
            }
            catch (Exception e)
            {
                return new List<CraftingMaterialItem>();
            }
        }

        public async Task<bool> DeleteCustomSetting(CraftingMaterialItem SelectedCraftingMaterial)
        {
            // The fallback covers the null that a file holding JSON null produces.
            List<CraftingMaterialItem> CustomSettings = await ReadFromClipDataFile<List<CraftingMaterialItem>>() ?? new List<CraftingMaterialItem>();

            if (SelectedCraftingMaterial != null)
            {
                // Each stored Key is compared with the selected key lowercased, and only when the
                // selected item's FamilyKey is "custom-settings". Example: selected key "MyVinyl"
                // matches a stored "myvinyl" but not a stored "MyVinyl". Only the first match is
                // removed.
                var CustomSettingToRemove = CustomSettings.Find(cm => cm.Key == SelectedCraftingMaterial.Key.ToLower() && SelectedCraftingMaterial.FamilyKey == "custom-settings");
                if (CustomSettingToRemove != null)
                {
                    CustomSettings.Remove(CustomSettingToRemove);

                    // The file is rewritten only when an item was removed, so a file that could
                    // not be read is not overwritten with an empty list.
                    string newJSONSettings = JsonConvert.SerializeObject(CustomSettings);

                    await SaveCustomSettings(newJSONSettings);
                }
            }

            // Returns true whether or not an entry was found and removed.
            return true;
        }

        /// <summary>
        /// Reads "crafting_pen_types" the same way as the material settings, and any failure gives
        /// an empty array.
        /// </summary>
        public ICollection<CraftingPenTypeSetting> GetCraftingPenTypeSettings()
        {
            ICollection<CraftingPenTypeSetting> CraftingPenTypeSettings = null;

            try
            {
                CraftingPenTypeSettings = JsonConvert.DeserializeObject<CraftingPenTypeSetting[]>(_remoteConfig.GetString("crafting_pen_types"));
            }
            catch (Exception e)
            {
                // ignore the error and just go on.
            }

            return CraftingPenTypeSettings ?? new CraftingPenTypeSetting[] { };
        }
    }
}
