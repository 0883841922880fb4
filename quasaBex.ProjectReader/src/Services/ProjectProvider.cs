/*
 * Fetches project `.jos` files by project ID and keeps a local cache of them, and answers whether
 * a machine identifier is known. `GetStreamOnJOSFile` first looks for a cached copy less than one
 * day old. Failing that, it downloads the file over HTTP, writes it to the cache and returns it
 * from memory. Before each cache write, `ClearCacheTo` evicts the least recently accessed files,
 * so the cache directory stays near `_maxCachedFiles` entries. `IsMachineValid` defers to the
 * injected machines service's code/ID table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Networking;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.ProjectReader.Services
{
    class ProjectProvider : IProjectJOSProvider
    {
        /// <summary>
        /// Set by the constructor. `IsMachineValid` dereferences it with `!`, so it must be
        /// non-null by the time that method runs.
        /// </summary>
        readonly IProjectReaderMachines? _projectReaderMachines;
        /// <summary>
        /// A cache entry counts as fresh until its creation time plus this span; older entries are
        /// downloaded again.
        /// </summary>
        readonly TimeSpan _cacheValidity = TimeSpan.FromDays(1);

        /// <summary>
        /// Eviction before each download write keeps `_maxCachedFiles - 1` files, so the new file
        /// brings the total to at most this number.
        /// </summary>
        readonly int _maxCachedFiles;

        internal ProjectProvider(IProjectReaderMachines machines, int maxCachedFiles)
        {
            _maxCachedFiles = maxCachedFiles;
            _projectReaderMachines = machines;
        }

        #region IProjectJOSProvider Members

        /// <summary>
        /// Sorts the `.jos` files by `GetLastCacheUseTime`, oldest first, and deletes from the
        /// front until at most `remainingFiles` are left. With 5 files and `remainingFiles` 2, it
        /// deletes the three oldest and stops at the check (5 - 3 = 2). A failed delete is not
        /// counted, so the loop moves on to the next file and more files can remain. A missing
        /// directory is a no-op.
        /// </summary>
        private void ClearCacheTo(int remainingFiles)
        {
            if (Directory.Exists(Constants.TargetCacheDir))
            {
                var cachedFiles = Directory.EnumerateFiles(Constants.TargetCacheDir)
                                           .Where(x => x.EndsWith(".jos", StringComparison.InvariantCultureIgnoreCase))
                                           .Select(x => (x, ProjectProvider.GetLastCacheUseTime(x))).OrderBy(x => x.Item2).ToArray();

                var length = cachedFiles.Count();
                var removed = 0;
                foreach (var fAndDate in cachedFiles)
                {
                    var file = fAndDate.Item1;
                    // Checked before each deletion, so a target of 0 or less removes every file
                    // that can be deleted.
                    if (length - removed <= remainingFiles)
                        return;
                    try
                    {
                        File.Delete(file);
                        removed++;
                    }
                    catch
                    {
                        //ignored
                    }
                }
            }
        }

        /// <summary>
        /// Empties the cache of `.jos` files, apart from any that fail to delete.
        /// </summary>
        void IProjectJOSProvider.ClearCache()
        {
            ClearCacheTo(0);
        }

        (IProjectJOSProvider.Result result, Stream? josStream) GetStreamFailedResult => (IProjectJOSProvider.Result.FAILED, null);

        /// <summary>
        /// Returns `ALREADY_CACHED` with an open file stream, `FROM_CLOUD` with an in-memory
        /// stream, or `FAILED` with null. Any exception in the cache lookup is swallowed and the
        /// method falls through to the download path.
        /// </summary>
        async Task<(IProjectJOSProvider.Result result, Stream? josStream)> IProjectJOSProvider.GetStreamOnJOSFile(string projectID,
                                                                                                                   bool onlyAllowAccessFromCache)
        {
            var fn = projectID + ".jos";
            var c_dir = Constants.TargetCacheDir;
            var cache_jos = c_dir is null ? null : Path.Combine(c_dir, fn);
            if (c_dir is not null)
            {
                try
                {
                    // This is an exact string match on the full path, so at most one entry can
                    // match.
                    var files = Directory.GetFiles(c_dir).Where(x => x == cache_jos);

                    if (files.Count() == 1)
                    {
                        // Example: a file created Monday 09:00 is served from cache until Tuesday
                        // 09:00 inclusive.
                        var lastUsed = File.GetCreationTime(files.First()) + _cacheValidity;
                        if (DateTime.Now <= lastUsed)
                        {
                            // The stream is returned undisposed; the caller owns it.
                            var josStream = File.OpenRead(files.First());
                            return (IProjectJOSProvider.Result.ALREADY_CACHED, josStream);
                        }
                    }
                } catch {}
            }
            // In cache-only mode, a missing or stale cache entry ends the call here without any
            // network access.
            if (onlyAllowAccessFromCache) return GetStreamFailedResult;

            if (!IsInternetAvailable) return GetStreamFailedResult;

            try
            {
                var cloudFrontURL = Constants.CloudfrontURL + fn;
                //not cached
                var client = new HttpClient();
                // The URL is the configured base plus `<projectID>.jos`.
                var response = await client.GetAsync(cloudFrontURL);

                // Only status 200 counts as success; any other status ends in `FAILED`.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    System.IO.Stream getStream = await response.Content.ReadAsStreamAsync();

                    byte[]? buffer = null;
                    // The body is buffered once so the same bytes can be written to the cache and
                    // returned.
                    using (var ms = new MemoryStream())
                    {
                        getStream.CopyTo(ms);
                        buffer = ms.ToArray();
                    }

                    if (c_dir is not null)
                    {
                        try
                        {
                            // Eviction runs before the write so the new file is not among the
                            // candidates for deletion.
                            ClearCacheTo(_maxCachedFiles - 1);
                            // If the cache write fails, the error is ignored and the downloaded
                            // data is still returned.
                            File.WriteAllBytes(cache_jos!, buffer);
                            // Overwriting an existing file keeps its old creation time, so it is
                            // reset here to restart the one-day validity.
                            File.SetCreationTime(cache_jos!, DateTime.Now);
                        }
                        catch
                        { }
                    }

                    // This is a fresh stream over the buffer, positioned at 0.
                    var file = new MemoryStream(buffer);

                    return (IProjectJOSProvider.Result.FROM_CLOUD, file);
                }
            } 
            catch { }
            // Reached on non-200 responses and on any exception during download.
            return GetStreamFailedResult;
        }

        /// <summary>
        /// Accepts either form of identifier: for example, both `"68026788"` (matched as an ID) and
        /// the `FHV606` code (matched on the second lookup) are valid.
        /// </summary>
        bool IProjectJOSProvider.IsMachineValid(string machineID)
        {
            if (!_projectReaderMachines!.GetMachineCodeIDPairs().Select(x => x.id).Contains(machineID))
                return _projectReaderMachines!.GetMachineCodeIDPairs().Select(x => x.code).Contains(machineID);
            return true;
        }

        /// <summary>
        /// Reads MAUI connectivity at each call; only full Internet access passes, not constrained
        /// or local-only access.
        /// </summary>
        static bool IsInternetAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;

        internal static DateTime GetLastCacheUseTime(string path)
        {
            try 
            {
                return File.GetLastAccessTimeUtc(path);
            } catch {}
            // If the access time cannot be read, the file gets the earliest date, so it sorts
            // first and is evicted first.
            return DateTime.UnixEpoch;
        }

        #endregion
    }
}
