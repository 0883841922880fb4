/*
 * Checks a remote update endpoint for a newer crafting-font package, downloads the zip it points
 * to, and unpacks it into a local "installed-fonts" folder. DownloadAndUpdate drives the whole
 * flow: it builds the check URL from the stored font version, reads the JSON reply for the version
 * number and download URL, fetches the zip, and hands the stream to Extract. The installed version
 * is kept in preferences under one key, and it is written only after extraction finishes. If
 * extraction throws, the stored version and any extracted font-style list are removed, so the next
 * check asks for the full package.
 */
using quasaBex.App.Shared.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace Cyvarix.Crafting.Services;
public class CraftingFontDownloaderService : ICraftingFontDownloaderService
{
    private string _folder;
    private readonly IPreferences _preferences;

    /// <summary>
    /// Picks the QA or normal check endpoint from DownloadQAService.DownloadQA and passes it
    /// through ServerAddress.Apply before adding any query. For example, version "3" with the dev
    /// display preference set gives the URL plus "?version=3&amp;mode=dev".
    /// </summary>
    private string FormUrlForDownloadCheck(string? version = null)
    {
        string url = string.Empty;
        if (!DownloadQAService.DownloadQA)
        {
            url = "https://download.vendor-updates.example/updatecheck/cfonts/";
        }
        else
        {
            url = "https://download.vendor-updates.example/qa/updatecheck/cfonts/";
        }
        url = quasaBex.App.Shared.Utility.ServerAddress.Apply(url);

        string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        folder = Path.Combine(folder, "installed-fonts");

        // A missing or empty fonts folder discards the known version, so the server is asked
        // without one even if preferences still hold a version.
        if (!Directory.Exists(folder))
        {
            version = null;
        }
        else if (IsFolderEmpty(folder))
        {
            version = null;
        }

        // With no version, the bare URL is returned with no query string, and the dev flag is not
        // sent either.
        if (version == null)
        {
            return url;
        }
        else
        {
            var code = $"?version={version}";
            if (_preferences.Get("language_dev_default_display", false))
            {
                code += $"&mode=dev";
            }

            return url + code;
        }
    }

    /// <summary>
    /// Returns true only when the folder holds neither files nor subfolders.
    /// </summary>
    private static bool IsFolderEmpty(string folderPath)
    {
        // Check if there are any files in the folder
        if (Directory.GetFiles(folderPath).Length > 0)
        {
            return false;
        }

        // Check if there are any subfolders in the folder
        if (Directory.GetDirectories(folderPath).Length > 0)
        {
            return false;
        }

        return true;
    }

    private string fontStyleListJson => "font-style-list.json";

    private static string keyForFontVersion => "crafting-font-version";

    /// <summary>
    /// Resolves IPreferences from the running MAUI app, so Application.Current and its handler must
    /// already exist when this is constructed. It also creates the fonts folder up front.
    /// </summary>
    public CraftingFontDownloaderService()
    {
        _preferences = Application.Current!.Handler!.MauiContext!.Services.GetService<IPreferences>()!;
        _folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _folder = Path.Combine(_folder, "installed-fonts");
        if (!Directory.Exists(_folder))
        {
            Directory.CreateDirectory(_folder);
        }
    }

    /// <summary>
    /// Writes every zip entry straight into the fonts folder. It reports through the ref flag
    /// whether the font-style list was written, so the caller knows what to delete if a later entry
    /// fails.
    /// </summary>
    private void Extract(Stream strmIn, ref bool fontListJsonExtractedOk)
    {
        using var archive = new ZipArchive(strmIn);

        foreach (var entry in archive.Entries)
        {
            using Stream stream = entry.Open();
            using MemoryStream output = new MemoryStream();
            stream.CopyTo(output);

            // Only the file name is kept, so entries in archive subfolders land flat in the fonts
            // folder, and any entry with the same name overwrites an existing file.
            var fileName = Path.GetFileName(entry.FullName);

            File.WriteAllBytes(Path.Combine(_folder, fileName), output.ToArray());
            // The flag is set only after the list file has been written to disk.
            if (fileName == fontStyleListJson)
            {
                fontListJsonExtractedOk = true;
            }
        }
    }

    private string? GetPrefsFontVersion()
    {
        if (_preferences.ContainsKey(keyForFontVersion))
        {
            return _preferences.Get<string?>(keyForFontVersion, null);
        }

        return null;
    }

    private void ClearPrefsFontVersion()
    {
        if (_preferences.ContainsKey(keyForFontVersion))
        {
            _preferences.Clear(keyForFontVersion);
        }
    }

    private void StorePrefsFontVersion(string fontVersion)
    {
        _preferences.Set(keyForFontVersion, fontVersion);
    }

    /// <summary>
    /// Yields a single stage when no download is needed or the check fails. Otherwise it yields
    /// downloadNeeded first, followed by one final stage for the download and install.
    /// </summary>
    async IAsyncEnumerable<CraftingDownloaderStage> ICraftingFontDownloaderService.DownloadAndUpdate()
    {
        HttpClient client = new HttpClient();
        var fontListJsonExtractedOk = false;

        try
        {
            string? fontVersion = null;
            string url;
            bool connectedToInternet = false;

            // The version saved by the last successful install becomes the query, which lets the
            // server answer NoContent when nothing is newer.
            url = FormUrlForDownloadCheck(GetPrefsFontVersion());
            System.Net.Http.HttpResponseMessage httpResponse = null;
            CraftingDownloaderStage? returnStage = null;

            try
            {
                connectedToInternet = false;

                // Only the version check is limited to 2.5 seconds, and a timeout ends up in the
                // catch below as a connection error.
                var timeoutTokenSource = new CancellationTokenSource(millisecondsDelay: 2500);
                httpResponse = await client.GetAsync(url, timeoutTokenSource.Token);
                httpResponse.LogIt();

                // A 200 reply carries JSON with the new version and the zip URL. A 204 reply means
                // already up to date, and any other status counts as a connection failure.
                if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // read content of response as stream
                    string responseJson;
                    using (MemoryStream contentData = new MemoryStream())
                    {
                        await httpResponse.Content.CopyToAsync(contentData);

                        responseJson = System.Text.Encoding.ASCII.GetString(contentData.ToArray());
                    }

                    var downloadCheckJson = Newtonsoft.Json.JsonConvert.DeserializeObject<DownloadCheckJsonObject>(responseJson);

                    fontVersion = downloadCheckJson.version_number;
                    // From here on, url points to the package itself rather than to the check
                    // endpoint.
                    url = downloadCheckJson.download_url;

                    connectedToInternet = true;
                }
                else if (httpResponse.StatusCode == System.Net.HttpStatusCode.NoContent)
                {
                    returnStage = CraftingDownloaderStage.downloadNotNeeded;
                }
                else
                {
                    returnStage = CraftingDownloaderStage.errorCannotConnectToUrl;
                }
            }
            catch (Exception e)
            {
                returnStage = CraftingDownloaderStage.errorCannotConnectToUrl;
            }

            // A non-null stage means the check ended the flow, so the caller never sees
            // downloadNeeded.
            if (returnStage != null)
            {
                yield return returnStage.Value;
                yield break;
            }

            yield return CraftingDownloaderStage.downloadNeeded;

            try
            {
                connectedToInternet = false;
                // This request has no timeout token, so it can run as long as the HttpClient's own
                // default allows.
                httpResponse = await client.GetAsync(url);
                httpResponse.LogIt();

                connectedToInternet = true;
            }
            catch (Exception)
            {
                // do nothing
            }

            if (!connectedToInternet || httpResponse == null)
            {
                yield return CraftingDownloaderStage.errorCannotConnectToUrl;
                yield break;
            }

            // The stage stays at succeeded unless extraction or storing the version throws.
            var stage = CraftingDownloaderStage.downloadAndInstallSucceeded;
            try
            {
                var fileInputStream = await httpResponse!.Content.ReadAsStreamAsync();

                Extract(fileInputStream, ref fontListJsonExtractedOk);
                // The version is stored only after all entries are written, so a partial install
                // is never recorded as current.
                StorePrefsFontVersion(fontVersion);
            }
            catch (Exception err)
            {
                // Clearing the stored version makes the next check request the package without a
                // version.
                _cleanFontListJsonIfNecessary(fontListJsonExtractedOk);
                ClearPrefsFontVersion();
                stage = CraftingDownloaderStage.downloadAndInstallFailed;
            }

            yield return stage;
        }
        finally
        {
            if (client != null)
                client.Dispose();
        }
    }

    /// <summary>
    /// Deletes the font-style list only if this run wrote it. A failed delete is ignored, so the
    /// stage is still reported.
    /// </summary>
    void _cleanFontListJsonIfNecessary(bool clean)
    {
        if (clean)
        {
            try
            {
                File.Delete(Path.Combine(_folder, fontStyleListJson!));
            }
            catch
            {
                // ignore it, cannot do nothing
            }
        }
    }

    /// <summary>
    /// Maps the hyphenated JSON keys of the check reply onto fields through JsonProperty names.
    /// Newtonsoft fills these fields through reflection.
    /// </summary>
    public struct DownloadCheckJsonObject
    {
#pragma warning disable CS0649 // Field 'CraftingFontDownloaderService.DownloadCheckJsonObject.download_url' is never assigned to, and will always have its default value null
        [Newtonsoft.Json.JsonProperty("download-url")] public string download_url;
#pragma warning restore CS0649 // Field 'CraftingFontDownloaderService.DownloadCheckJsonObject.download_url' is never assigned to, and will always have its default value null
#pragma warning disable CS0649 // Field 'CraftingFontDownloaderService.DownloadCheckJsonObject.version_number' is never assigned to, and will always have its default value null
        [Newtonsoft.Json.JsonProperty("version-number")] public string version_number;
#pragma warning restore CS0649 // Field 'CraftingFontDownloaderService.DownloadCheckJsonObject.version_number' is never assigned to, and will always have its default value null
    }

    /// <summary>
    /// Exposes the folder that Extract writes into, so other code can load the installed fonts from
    /// it.
    /// </summary>
    string ICraftingFontDownloaderService.CraftingFontLocation => _folder;
}
