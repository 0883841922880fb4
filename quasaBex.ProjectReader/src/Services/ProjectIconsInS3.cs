/*
 * Downloads a tar archive of project icons, extracts it into a fixed app-data folder, and looks up
 * icon files in that folder. GetPathForIconFile first calls FetchIconsForMachine, which returns at
 * once if the list file written after extraction exists. Otherwise it starts a single background
 * download, guarded by _fetchStatus under a lock, that passes the HTTP response to ExtractFiles. A
 * caller waits at most 2.5 seconds; a slower download keeps running, so a later call can find the
 * list file.
 */
using Microsoft.Maui.Networking;
using quasaBex.ProjectReader.Interfaces;
using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;


namespace quasaBex.ProjectReader.Services
{
    internal class ProjectIconsInS3 : IProjectIconsInS3
    {
        /// <summary>
        /// Used only as a lock target for _fetchStatus; its own wait and release methods are not
        /// called here.
        /// </summary>
        Mutex _mutex = new Mutex();

        /// <summary>
        /// Starts at start, the enum's default value, and moves to fetching once. No code here sets
        /// it back to start, so one instance starts at most one download.
        /// </summary>
        private FetchStatus _fetchStatus;

        readonly IProjectReaderMachines _projectReaderMachines;


        internal ProjectIconsInS3(IProjectReaderMachines projectReaderMachines)
        {
            _projectReaderMachines = projectReaderMachines;
        }


        static string TargetDir
        {
            get
            {
                return Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, Constants.IconFileExtractFolder);  // never change this folder name!
            }
        }


        async Task<bool> IProjectIconsInS3.FetchIconsForMachine(string machineID)
        {
            // This list file also marks that an earlier extraction finished, because ExtractFiles
            // writes it only after reading the whole archive.
            string tarListFilePath = Path.Combine(TargetDir, "icon_file-machines-4p3-0005.tar.txt");
            string url = null;

            // Only IDs found as Item1 of the machine pairs get a URL, and every such machine uses
            // the same tar.
            if (_projectReaderMachines.GetMachineCodeIDPairs().Select(x => x.Item1).Contains(machineID))
            {
                if (Path.Exists(tarListFilePath))
                {
                    return true;
                }

                url = Constants.CloudfrontURL + Constants.IconFileTar;
            }

            if (url is null)
            {
                return false;   // file not available in cloudfront
            }

            if(Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            // The status is checked and updated inside one lock, so two concurrent callers cannot
            // both start a download; the second one returns false.
            lock (_mutex)
            {
                switch (_fetchStatus)
                {
                    case FetchStatus.start:
                        _fetchStatus = FetchStatus.fetching;
                        break;

                    case FetchStatus.fetching:
                    case FetchStatus.fetching_succeeded:
                    case FetchStatus.fetching_failed:
                        return false;

                    default:
                        break;
                }
            }

            // Not awaited directly: if the delay finishes first, the download goes on in the
            // background and its result is dropped.
            var fetchTask = Task.Run<bool>(async () =>
            {
                try
                {
                    var client = new HttpClient();
                    HttpResponseMessage result = await client.GetAsync(url);

                    if (result.StatusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }

                    await ExtractFiles(result, tarListFilePath);

                    lock (_mutex)
                    {
                        _fetchStatus = FetchStatus.fetching_succeeded;
                    }

                    return true;
                }
                catch (Exception)
                {
                    lock (_mutex)
                    {
                        _fetchStatus = FetchStatus.fetching_failed;
                    }

                    return false;
                }
            });

            // Example: a download that finishes at 1.8 s gives true, while one that needs 4 s
            // gives false now and keeps extracting in the background.
            var waitTask = Task.Delay(2500);
            var returnedTask = await Task.WhenAny(fetchTask, waitTask);
            return returnedTask == fetchTask;    // return true if fetch took less than 2.5sec
        }

        private enum FetchStatus { start, fetching, fetching_succeeded, fetching_failed }


        private static async Task<bool> ExtractFiles(HttpResponseMessage result, string tarListFilePath)
        {
            try
            {
                string targetDir = ProjectIconsInS3.TargetDir;

                if (!Directory.Exists(targetDir))
                {
                    Directory.CreateDirectory(targetDir);                    
                }

                var fnames = new List<string>();

                // The trailing separator makes the prefix check exact. With base /data/icons/, the
                // path /data/icons2/a.png fails the check, and so does an entry named ../x.png
                // that resolves outside the base.
                string baseDir = Path.TrimEndingDirectorySeparator(Path.GetFullPath(targetDir)) + Path.DirectorySeparatorChar;

                var stream = await result.Content.ReadAsStreamAsync();

                // leaveOpen is true, so disposing the reader leaves the response stream open.
                using (var tarReader = new TarReader(stream, true))
                {
                    while (true)
                    {
                        var entry = await tarReader.GetNextEntryAsync();

                        if (entry == null)
                        {
                            break;
                        }

                        if (entry.EntryType == TarEntryType.RegularFile)
                        {
                            var path = Path.GetFullPath(Path.Combine(baseDir, entry.Name));

                            if (!path.StartsWith(baseDir, StringComparison.Ordinal))
                            {
                                continue;
                            }

                            // Existing files are overwritten, so a repeated extraction replaces
                            // older icons.
                            entry.ExtractToFile(path, true);

                            fnames.Add(entry.Name);
                        }
                    }

                    // Written only after the loop, so an exception partway through leaves no list
                    // file.
                    File.WriteAllLines(tarListFilePath, fnames.ToArray());

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        async Task<string> IProjectIconsInS3.GetPathForIconFile(string machineID, string projectID)
        {
            // False here covers an unknown machine, no network, a fetch already started or
            // finished, and a download slower than 2.5 s.
            if (! await ((IProjectIconsInS3)this).FetchIconsForMachine(machineID))
            {
                return null;
            }

            var targetDir = Path.Combine(Microsoft.Maui.Storage.FileSystem.Current.AppDataDirectory, Constants.IconFileExtractFolder);   // never change this folder name!

            if (!Directory.Exists(targetDir))
            {
                return null;
            }

            foreach (string f in Directory.EnumerateFiles(targetDir))
            {
                var name = Path.GetFileNameWithoutExtension(f);

                // The first file in enumeration order whose name without extension begins with
                // projectID is returned. For example, projectID P12 matches both P12.png and
                // P123.png, and the enumeration order decides which one is returned.
                if (name != null && name.StartsWith(projectID))
                {
                    return Path.Combine(targetDir, f);
                }
            }

            return null;
        }
    }
}
