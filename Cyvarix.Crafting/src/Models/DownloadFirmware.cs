using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Models;

/// <summary>
/// Describes a firmware download document as nested structs. It holds version numbers and download
/// URLs, a separate wifi version and URL, and a map of language entries keyed by string.
/// </summary>
public class DownloadFirmware
{
    public struct DownloadCheckJsonObject
    {
        [JsonProperty("version-numbers")]
        public List<string> version_numbers;
        [JsonProperty("download-urls")]
        public List<string> download_urls;
        [JsonProperty("wifi-version-number")]
        public string wifi_version_number;
        [JsonProperty("wifi-download-url")]
        public string wifi_download_url;
        /// <summary>
        /// Unlike its siblings this is a property, not a field. Newtonsoft fills both kinds through
        /// the attribute.
        /// </summary>
        [JsonProperty("languages")]
        public Dictionary<string, LanguageParams> languages { get; set; }
    }

    public struct LanguageParams
    {
        /// <summary>
        /// Each language entry carries an ordering number, an English name and a URL.
        /// </summary>
        [JsonProperty("order")]
        public int order;
        [JsonProperty("english_name")]
        public string english_name;
        [JsonProperty("url")]
        public string url;
    }
}
