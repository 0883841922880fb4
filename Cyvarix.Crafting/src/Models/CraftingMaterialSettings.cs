/*
 * Maps one cutting-material record from hyphenated JSON keys onto typed properties. The display
 * name and family are not stored: they are localised on each read from key fields. Strings come
 * from an II18n service, which is resolved lazily from the running app's service provider and
 * cached statically. Force and speed values that are missing from the JSON keep a default of 100.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Models;

public class CraftingMaterialSettings
{
    /// <summary>
    /// Cached localiser shared by every instance. The flag records that a lookup already ran, so a
    /// null result is also cached and never retried.
    /// </summary>
    private static II18n? _localizer;
    private static bool _localizerResolved;

    internal static II18n? Localizer
    {
        get
        {
            if (!_localizerResolved)
            {
                // Needs Application.Current and its handler's MauiContext to exist on first
                // access, so it can only run after the app is up.
                _localizer = Application.Current.Handler.MauiContext.Services.GetService<II18n>();
                _localizerResolved = true;
            }
            return _localizer;
        }
    }

    /// <summary>
    /// Falls back to the key itself when there is no localiser or it returns null, so missing
    /// translations show the raw key.
    /// </summary>
    private static string Localize(string key) => Localizer?.GetString(key, null) ?? key;

    [JsonIgnore]
    public string Name => FamilyKey != "custom-settings" ? Localize($"crafting_material_{NameKey.Replace("-", "_")}") : NameEn;
    [JsonProperty("name")]
    public string NameEn { get; set; }
    [JsonProperty("name-key")]
    public string NameKey { get; set; }
    [JsonIgnore]
    public string Family => Localize($"crafting_material_family_{FamilyKey.Replace("-", "_")}");
    [JsonProperty("family")]
    public string FamilyEn { get; set; }
    [JsonProperty("family-key")]
    public string FamilyKey { get; set; }
    [JsonProperty("blade-key")]
    public string BladeKey { get; set; }
    [JsonProperty("cut-passes")]
    public string CutPasses { get; set; }
    [JsonProperty("cut-reverse")]
    public string CutReverse { get; set; }
    [JsonProperty("default-speed")]
    public int DefaultSpeed { get; set; }
    [JsonProperty("min-speed")]
    public int MinSpeed { get; set; }
    [JsonProperty("max-speed")]
    public int MaxSpeed { get; set; }
    [JsonProperty("min-force")]
    public int MinForce { get; set; }
    [JsonProperty("max-force")]
    public int MaxForce { get; set; }
    [JsonProperty("deboss-minforce")]
    public int DebossMinForce { get; set; }
    [JsonProperty("deboss-maxforce")]
    public int DebossMaxForce { get; set; }
    [JsonProperty("deboss-minspeed")]
    public int DebossMinSpeed { get; set; }
    [JsonProperty("deboss-maxspeed")]
    public int DebossMaxSpeed { get; set; }

    [JsonProperty("engrave-minforce")]
    public int EngraveMinForce { get; set; }
    [JsonProperty("engrave-maxforce")]
    public int EngraveMaxForce { get; set; }

    [JsonProperty("allow-cut")]
    public string Allowcut { get; set; }
    [JsonProperty("allow-engrave")]
    public string AllowEngrave { get; set; }
    [JsonProperty("allow-deboss")]
    public string AllowDeboss { get; set; }

    [JsonProperty("cut-force")]
    public int CutForce { get; set; } = 100;
    [JsonProperty("cut-force-matless")]
    public int CutForceMatless { get; set; }
    [JsonProperty("cut-speed")]
    public int CutSpeed { get; set; } = 100;

    [JsonProperty("deboss-force")]
    public int DebossForce { get; set; } = 100;
    [JsonProperty("deboss-speed")]
    public int DebossSpeed { get; set; } = 100;

    [JsonProperty("engrave-force")]
    public int EngraveForce { get; set; } = 100;
    [JsonProperty("engrave-speed")]
    public int EngraveSpeed { get; set; } = 100;

    /// <summary>
    /// No JsonProperty attribute, so these serialise under their C# names, not hyphenated keys.
    /// </summary>
    public string SettingId { get; set; }
    public string SelectedTool { get; set; }
}
