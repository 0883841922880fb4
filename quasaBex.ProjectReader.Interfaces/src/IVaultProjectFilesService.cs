/*
 * Fetches recent vault files by type and page, opens JOS streams from cache or download, and
 * cleans cached files for a given set of projects.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IVaultProjectFilesService
    {
        /// <summary>
        /// Failed and FailNoInternet both equal noInternet (0), so the result cannot tell failure
        /// causes apart.
        /// </summary>
        public enum FetchResult
        {
            noInternet,
            success,
            FailNoInternet = noInternet,
            Failed = noInternet,
            Success = success,
        }
        /// <summary>
        /// Same values as the JOS provider's Result: 0 for failure, 1 for cache, 2 for download.
        /// </summary>
        public enum Result
        {
            cannotGetJOS = 0,
            streamFromCache = 1,
            streamFromDownload = 2,
            Fail = cannotGetJOS,
            Success_Cached = streamFromCache,
            Success_Downloaded = streamFromDownload,
        }

        void CleanupCachedProjectFiles(IEnumerable<IVaultProjectFile> vaultProjects);
        /// <summary>
        /// The page parameter defaults to 0.
        /// </summary>
        Task<(FetchResult Result, IEnumerable<IVaultProjectFile>? VaultProjectFiles)> FetchRecentFiles(List<string> fileTypes, int page = 0);
        Task<(Result result, System.IO.Stream? stream)> GetStreamOnJOSFile(string fileID, bool onlyAllowAccessFromCache);
    }
}
