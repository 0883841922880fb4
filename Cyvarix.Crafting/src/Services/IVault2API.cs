using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvarix.Crafting.Models.Vault;

namespace Cyvarix.Crafting.Services;

public interface IVault2API
{
    /// <summary>
    /// Initializes Vault 2 API.
    /// Call this before other API calls.
    /// </summary>
    Task InitializeAsync();

    /// <summary>
    /// Every filter is optional: page 0, newest first, no keyword, null album and type lists, and
    /// files without albums left out.
    /// </summary>
    Task<VaultSearchResult> PerformSearch(int pageIndex = 0, SortBy sortBy = SortBy.LastModified, SortDirection sortDirection = SortDirection.Descending, bool isStarred = false, string searchKeyword = "", List<string> albums = null, List<string> fileTypes = null, bool includeFilesWithoutAlbums = false);
    
    /// <summary>
    /// Returns raw bytes; UploadFile and UpdateFile also take bytes.
    /// </summary>
    Task<byte[]> GetFileFromVault(string fileId);
    
    Task<AlbumResponse> GetAlbums();
    
    Task<VaultFileRenameResult> RenameFile(string fileId, string newTitle);
    
    /// <summary>
    /// Deletes a file from the vault using the file ID
    /// </summary>
    /// <param name="fileId">The ID of the file to remove</param>
    /// <returns>Returns true if the request succeeds; otherwise false</returns>
    Task<bool> DeleteFile(string fileId);

    /// <summary>
    /// Vault-based method to upload a file. Does not use Crafting file area service.
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="fileContents"></param>
    /// <returns>File ID, URL, and thumbnail details</returns>
    Task<FileDetails> UploadFile(string fileName, byte[] fileContents);
    
    /// <summary>
    /// Same as UploadFile but targets an existing fileId.
    /// </summary>
    Task<FileDetails> UpdateFile(string fileId, string fileName, byte[] fileContents);

    string BrowseVaultUrl{get;}
}
