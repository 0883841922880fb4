/*
 * Holds the update-check reply. JsonProperty maps the hyphenated JSON keys to DownloadUrl and
 * VersionNumber, while StatusCode is filled in locally.
 */
using Newtonsoft.Json;
using System.Net;

namespace Cyvarix.Crafting.Services
{
    public class UpdateCheckResponse
    {
        [JsonProperty("download-url")]
        public string DownloadUrl { get; set; }

        [JsonProperty("version-number")]
        public string VersionNumber { get; set; }

        // Local, Not returned via Json
        public HttpStatusCode StatusCode { get; set; }
    }
}
