/*
 * Declares the vault API client: InitializeAsync, a paged search, album listing, and file
 * download, rename, delete, upload and update by file id. File contents move as byte arrays in
 * both directions.
 */
using quasaBex.App.Shared.Models.Vault;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface IVaultAPIService
    {
        string BrowseVaultUrl
        {
            get;
        }

        Task InitializeAsync();

        /// <summary>
        /// Defaults are pageIndex 0, sorting by LastModified Descending, isStarred false, an empty
        /// keyword, null albums and fileTypes, and includeFilesWithoutAlbums false; the token lets
        /// a caller cancel a running search.
        /// </summary>
        Task<VaultSearchResponseData> PerformSearch(System.Threading.CancellationToken cancellationToken = default,
            int pageIndex = 0,
            SortBy sortBy = SortBy.LastModified, SortDirection sortDirection = SortDirection.Descending,
            bool isStarred = false,
            string searchKeyword = "",
            List<string> albums = null,
            List<string> fileTypes = null,
            bool includeFilesWithoutAlbums = false);
        Task<byte[]> GetFileFromVault(string fileId);
        Task<AlbumResponse> GetAlbums();
        Task<VaultFileRenameResult> RenameFile(string fileId, string newTitle);
        Task<bool> DeleteFile(string fileId);
        Task<VaultFileDetail> UploadFile(string fileName, byte[] fileContents);
        Task<VaultFileDetail> UpdateFile(string fileId, string fileName, byte[] fileContents);
    }
}
