/*
 * Holds deserialized JSON whose hyphenated keys Newtonsoft maps through JsonProperty attributes
 * onto lists of version numbers and download URLs, single wifi values, and a languages dictionary.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EmbroideryApp.ViewModels
{
    public struct DownloadCheckJsonObject
    {
        [JsonProperty("version-numbers")] public List<string> version_numbers;

        [JsonProperty("download-urls")] public List<string> download_urls;

        [JsonProperty("wifi-version-number")] public string wifi_version_number;

        [JsonProperty("wifi-download-url")] public string wifi_download_url;

        /// <summary>
        /// Unlike the other members this is a property, which Newtonsoft fills just like the
        /// fields.
        /// </summary>
        [JsonProperty("languages")] public Dictionary<string, LanguageParams> languages { get; set; }
    }
}
