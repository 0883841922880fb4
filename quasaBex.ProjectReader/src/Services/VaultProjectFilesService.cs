/*
 * Lists recent vault projects and serves project .jos files, preferring a local cache over
 * downloading through the vault API. Cached copies older than a day are re-downloaded, and the
 * cache is pruned by last access time before each write. CleanupCachedProjectFiles compares a
 * freshly fetched list with the one saved on its previous run, so changed projects lose their
 * stale cache entries.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Linq;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Cyvarix.Crafting.Services;
using quasaBex.ProjectReader.Interfaces;
using Microsoft.Maui.Networking;

namespace quasaBex.ProjectReader.Services
{
    public class VaultProjectFilesService : IVaultProjectFilesService
    {
        private readonly IPreferences _preferences;
        private readonly IVault2API _vault2API;
        private readonly II18n _i18n;

        /// <summary>
        /// A cached file is served while creation time plus this span has not passed: created at
        /// 09:00, it is used until 09:00 the next day.
        /// </summary>
        private readonly TimeSpan _cacheValidity = TimeSpan.FromDays(1);

        public VaultProjectFilesService(IPreferences preferences, IVault2API vaultApi, II18n i18n)
        {
            _preferences = preferences;
            _vault2API = vaultApi;
            _i18n = i18n;
        }

        /// <summary>
        /// Deletes .jos files, least recently accessed first, until remainingFiles are left: with
        /// 12 files and 9 to keep, the three oldest go. Failed deletes are not counted, so the loop
        /// moves on to the next file.
        /// </summary>
        private void ClearCacheTo(int remainingFiles)
        {
			var directory = Constants.TargetCacheDir;
			if (Directory.Exists(directory))
			{
				var files = Directory.EnumerateFiles(directory)
							.Where(x => x.EndsWith(".jos", StringComparison.InvariantCultureIgnoreCase))
							.Select(x => (x, GetLastAccessTime(x)))
							.OrderBy(x => x.Item2)
							.ToArray();

				var total = files.Count();

				var removed = 0;
				foreach (var (path, _) in files)
				{
					if (total - removed <= remainingFiles)
                    {
						break;
                    }
					
					try
					{
						File.Delete(path);
						removed += 1;
                    }
					catch
					{
						// ignore
					}
                }
            }
        }

        /// <summary>
        /// Reads the list saved last time in vault-projects.txt and deletes the cached .jos of each
        /// saved project whose ID and LastModified pair is missing from vaultProjects. It then
        /// saves vaultProjects as the new list.
        /// </summary>
        public void CleanupCachedProjectFiles(IEnumerable<IVaultProjectFile> vaultProjects)
        {
            var recentVaultProjects = new List<VaultProjectFile>();

			var directory = Constants.TargetCacheDir;

			var jsonFileName = "vault-projects.txt";

			string filePath = directory == null ? null : Path.Combine(directory, jsonFileName);

			if (File.Exists(filePath))
            {
				recentVaultProjects = JsonConvert.DeserializeObject<List<VaultProjectFile>>(File.ReadAllText(filePath));
            }

			foreach (var recentVaultProject in recentVaultProjects)
            {
				var fileID = recentVaultProject.ID;
				var cache_jos = fileID + ".jos";
				if (!vaultProjects.Any(x => x.ID == fileID && x.LastModified.Equals(recentVaultProject.LastModified)))
				{
					File.Delete(Path.Combine(directory, cache_jos));
                }
            }

			var json = JsonConvert.SerializeObject(vaultProjects);
			File.WriteAllText(filePath, json);
        }

        /// <summary>
        /// Searches one page of the given file types, newest modification first, and maps each hit
        /// to a VaultProjectFile. A null or empty search result still reports Success with an empty
        /// list.
        /// </summary>
        public async Task<(IVaultProjectFilesService.FetchResult, IEnumerable<IVaultProjectFile>)> FetchRecentFiles(List<string> fileTypes, int page = 0)
        {
            List<VaultProjectFile> results = new List<VaultProjectFile>();

            if (!IsInternetAvailable)
            {
                return (IVaultProjectFilesService.FetchResult.FailNoInternet, results);
            }

            await _vault2API.InitializeAsync();

            var vaultResult = await _vault2API.PerformSearch(page, Cyvarix.Crafting.Models.Vault.SortBy.LastModified, Cyvarix.Crafting.Models.Vault.SortDirection.Descending,
                                false, "", null, fileTypes);

            if (vaultResult?.results?.Count > 0)
            {
                foreach (var apiResult in vaultResult.results)
                {
                    var vaultProjectFile = new VaultProjectFile()
                    {
                        ID = apiResult.id,
                        Name = apiResult.name,
                        Image = apiResult.fileThumbnail,
                        LastModified = apiResult.lastModified
                    };
                    results.Add(vaultProjectFile);
                }
            }

			return (IVaultProjectFilesService.FetchResult.Success, results);
        }

        /// <summary>
        /// Steps run in order: fresh cache, cache-only flag, connectivity, download. The caller
        /// owns the returned stream, which is a file stream on a cache hit and a memory stream
        /// otherwise.
        /// </summary>
        public async Task<(IVaultProjectFilesService.Result, Stream)> GetStreamOnJOSFile(string fileID, bool onlyAllowAccessFromCache)
        {
            var fileName = $"{fileID}.jos";
			var directory = Constants.TargetCacheDir;
			string cache_jos = directory == null ? null : Path.Combine(directory, fileName);

			if (directory != null)
            {
				try
				{
					// Any exception while checking the cache falls through to the download path.
					var current = Directory.GetFiles(directory)
															.Where(x => x == cache_jos);

					if (current.Count() == 1)
					{
						var cacheTime = File.GetCreationTime(current.First()) + _cacheValidity;

						if (DateTime.Now <= cacheTime)
						{
							var readFile = File.OpenRead(current.First());
							return (IVaultProjectFilesService.Result.Success_Cached, readFile);
						}
                    }
				}
				catch 
                {
                }
			}

			if (onlyAllowAccessFromCache)
            {
				return (IVaultProjectFilesService.Result.Fail, null);
            }

			if (!IsInternetAvailable)
            {
				return (IVaultProjectFilesService.Result.Fail, null);
            }

			try
			{ 
				var pulledFile = await _vault2API.GetFileFromVault(fileID);

				if (pulledFile != null)
				{
					if (directory != null)
					{
						try
						{ 
							// Pruning to nine first leaves ten .jos files after the write when all
							// deletes succeed.
							ClearCacheTo(9);

							File.WriteAllBytes(cache_jos, pulledFile);
                        }
						catch
                        {
							// ignore if we cannot cache
                        }
                    }
					// The download is returned even if caching it failed.
					var memStream = new MemoryStream(pulledFile);
					return (IVaultProjectFilesService.Result.Success_Downloaded, memStream);
				}
            }
			catch
            {
            }

			// Reached when the vault returned null or the download threw.
			return (IVaultProjectFilesService.Result.Fail, null);
        }

		static bool IsInternetAvailable =>
			Connectivity.Current.NetworkAccess == NetworkAccess.Internet;

		/// <summary>
		/// Unreadable files get the Unix epoch, so ClearCacheTo sorts them first and deletes them
		/// first.
		/// </summary>
		internal static DateTime GetLastAccessTime(string path)
		{
			try
			{
				return File.GetLastAccessTimeUtc(path);
			}
			catch
			{
				return System.DateTime.UnixEpoch;
			}
		}
    }
}
