/*
 * Provides the material settings and the pen-type settings. It reads material items from a clip
 * data file, deletes a chosen custom setting and saves custom settings that arrive as text.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface ICraftingMaterialsService
{
    ICollection<Models.CraftingMaterialSettings> GetCraftingMaterialSettings();
    Task<List<Views.PrepareProject.CraftingMaterialItem>> ReadFromClipDataFile<T>();
    Task<bool> DeleteCustomSetting(Views.PrepareProject.CraftingMaterialItem SelectedCraftingMaterial);
    Task SaveCustomSettings(string textToSave);
    ICollection<Models.CraftingPenTypeSetting> GetCraftingPenTypeSettings();
}
