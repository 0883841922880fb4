/*
 * Downloads a PDF into a "downloads" folder under the app data directory and reports the result as
 * 1 for success or 0 for failure. FetchPdfAsync builds the path and returns at once if the file is
 * already there. Otherwise it creates the folder and hands off to DownloadFile, which checks
 * connectivity before fetching. IsPdfDownloading is shared state: it is set at the start of a
 * fetch and cleared on each exit path.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using quasaBex.App.Shared;
using quasaBex.SewingAssistant.Models;
using quasaBex.ProjectReader.Interfaces;
using Microsoft.Maui.Networking;

namespace quasaBex.SewingAssistant.Services
{
    public class DataServices : IDataServices
    {
        /// <summary>
        /// While true, FetchPdfAsync returns 0 without doing any work, so overlapping calls are
        /// turned away.
        /// </summary>
        public bool IsPdfDownloading { get; set; }
        /// <summary>
        /// Returns 1 if the file already exists or was saved. Returns 0 if a fetch is in progress,
        /// the device is offline, the server returns a non-success status, or an exception occurs.
        /// </summary>
        public async Task<int> FetchPdfAsync(string fileName, string DownloadUrl)
        {
            if (IsPdfDownloading)
                return 0;
            IsPdfDownloading = true;

            try
            {

                // Define the file path in the local app data directory
                string localDirectory = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "downloads");
                string filePath = Path.Combine(localDirectory, fileName);

                // An existing file counts as success without any network check, so a file saved
                // earlier is reused as it is.
                if (File.Exists(filePath))
                {
                    IsPdfDownloading = false;
                    return 1;
                }
                else
                {
                    EnsureDirectoryExists(localDirectory); // Step 1: Ensure the directory exists
                    return await DownloadFile(filePath, DownloadUrl); // Step 2: Download the file if it doesn't exist
                }
            }
            catch (Exception e)
            {
                IsPdfDownloading = false;
                Console.WriteLine(e.ToString());
                return 0;
            }

        }
        public bool IsPdfFileExist(string fileName)
        {
            // A null or empty name returns false rather than resolving to the downloads folder
            // itself.
            if (string.IsNullOrEmpty(fileName))
                return false;

            // Define the file path in the local app data directory
            string localDirectory = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "downloads");
            string filePath = Path.Combine(localDirectory, fileName);
            return File.Exists(filePath);
        }
        /// <summary>
        /// Every return path here clears IsPdfDownloading, because FetchPdfAsync does not clear it
        /// on this branch.
        /// </summary>
        private async Task<int> DownloadFile(string filePath, string DownloadUrl)
        {
            var accessType = Connectivity.Current.NetworkAccess;
            // Any access level other than full Internet, such as Local or ConstrainedInternet, is
            // treated as offline.
            if (accessType != NetworkAccess.Internet)
            {
                IsPdfDownloading = false;
                return 0;
            }
            using (var _httpClient = new HttpClient())
            {
                try
                {
                    var response = await _httpClient.GetAsync(quasaBex.App.Shared.Utility.ServerAddress.Apply(DownloadUrl));
                    if (response.IsSuccessStatusCode)
                    {
                        // The whole response body is buffered in memory and then written in one
                        // call.
                        var data = await response.Content.ReadAsByteArrayAsync();
                        File.WriteAllBytes(filePath, data);
                        IsPdfDownloading = false;
                        return 1;
                    }
                    IsPdfDownloading = false;
                    return 0;
                }
                catch (Exception e)
                {
                    IsPdfDownloading = false;
                    Console.WriteLine(e.ToString());
                    return 0;

                }
            }
        }
        private void EnsureDirectoryExists(string directoryPath)
        {
            // Creates the folder, including any missing parent folders, only when it is absent.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }
    }
}
