/*
 * Holds a JSON document read through Newtonsoft.Json. Hyphenated keys such as "version-numbers"
 * and "wifi-download-url" map onto fields, and "languages" maps to a dictionary of LanguageParams.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using System.Net.Http;

namespace Cyvarix.Crafting.ViewModels;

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

    [JsonProperty("languages")]
    public Dictionary<string, LanguageParams> languages { get; set; }
}
