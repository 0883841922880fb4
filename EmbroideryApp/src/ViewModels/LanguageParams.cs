/*
 * Holds one language entry, with each field mapped to a snake_case JSON key by Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace EmbroideryApp.ViewModels;

public struct LanguageParams
{
    [JsonProperty("order")]
    public int order;
    [JsonProperty("english_name")]
    public string english_name;
    [JsonProperty("url")]
    public string url;
}
