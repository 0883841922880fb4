/*
 * Holds one language entry that Newtonsoft.Json fills from the order, english_name and url JSON
 * keys.
 */
using Newtonsoft.Json;

namespace Cyvarix.Crafting.ViewModels
{
    public struct LanguageParams
    {
        [JsonProperty("order")]
        public int order;

        [JsonProperty("english_name")]
        public string english_name;

        [JsonProperty("url")]
        public string url;
    }
}
