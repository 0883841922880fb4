/*
 * Declares vault operations at file-card level: the album tree, keyword, recent, starred, unsorted
 * and per-album listings, renaming, deleting, download with local caching, and mapping type
 * strings to VaultRecognizedFileTypes and their symbols.
 */
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models.Vault;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface IVaultDataService
    {
        Task<List<AlbumWithTags>> GetAlbumsTree();
        public Task<VaultSearchResponseData> GetFileCards(string searchKeyword, List<string> fileTypes, int pageIndex, System.Threading.CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a success flag together with the updated card.
        /// </summary>
        Task<(bool, VaultFileDetail)> UpdateFileCard(VaultFileDetail fieleCard, string updatedFileName);
        Task<bool> DeleteFileCard(string fileCardId);
        /// <summary>
        /// The tuple reports fetching and caching as separate flags, plus the cached file's path
        /// and name.
        /// </summary>
        Task<(bool FetchSuccess, bool CachedSuccess, string FilePath, string FileName)> DownloadAndCacheFileCard(VaultFileDetail fileCard);
        Task<VaultSearchResponseData> FetchRecentFiles(List<string> fileTypes, System.Threading.CancellationToken cancellationToken = default, int page = 0);
        Task<VaultSearchResponseData> GetFileCardsById(string albumId, int page = 0);
        Task<VaultSearchResponseData> GetStarredFileCards(List<string> fileTypes, int page = 0);
        Task<VaultSearchResponseData> GetUnsortedFileCards(List<string> fileTypes, int page = 0);
        VaultRecognizedFileTypes GetVaultRecognizedFileType(string type);
        string GetDesignSymbolByType(VaultRecognizedFileTypes type);
    }
}
