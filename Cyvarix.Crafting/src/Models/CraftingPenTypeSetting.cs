/*
 * Maps one pen type from hyphenated JSON keys, including width in millimetres and force and speed
 * limits. Name is localised on each read through an II18n service that is resolved once from the
 * running app's services and cached, even when it resolves to null.
 */
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Views;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Models;

public class CraftingPenTypeSetting
{
    private static II18n? _localizer;
    private static bool _localizerResolved;

    internal static II18n? Localizer
    {
        get
        {
            if (!_localizerResolved)
            {
                _localizer = Application.Current.Handler.MauiContext.Services.GetService<II18n>();
                _localizerResolved = true;
            }
            return _localizer;
        }
    }

    /// <summary>
    /// Falls back to the key itself when no localiser or translation is available.
    /// </summary>
    private static string Localize(string key) => Localizer?.GetString(key, null) ?? key;

    [JsonIgnore]
    public string Name => Localize($"crafting_pen_types_{NameKey.Replace("-", "_").Replace(".", "_")}");
    [JsonProperty("name")]
    public string NameEn { get; set; }
    [JsonProperty("name-key")]
    public string NameKey { get; set; }
    [JsonProperty("width-mm")]
    public float Width { get; set; }
    [JsonProperty("force")]
    public int Force { get; set; }
    [JsonProperty("speed")]
    public int Speed { get; set; }
    [JsonProperty("min-speed")]
    public int MinSpeed { get; set; }
    [JsonProperty("max-speed")]
    public int MaxSpeed { get; set; }
    [JsonProperty("min-force")]
    public int MinForce { get; set; }
    [JsonProperty("max-force")]
    public int MaxForce { get; set; }
}
