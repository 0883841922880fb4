/*
 * Turns vault content into FileCardViewModel lists for the UI. It covers the album tree, keyword
 * search, and the recent, starred, unsorted and per-album listings. It also renames and deletes
 * cards and downloads a card into a local cache. Every listing call takes a page index, and all
 * except GetFileCards also return the total count alongside the page.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cyvarix.Crafting.Models.Vault;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.VaultLibrary;

namespace Cyvarix.Crafting.Services;

public interface IVaultFileService
{
    Task<List<AlbumWithTags>> GetAlbumsTree();
    
    Task<ObservableCollection<FileCardViewModel>> GetFileCards(string searchKeyword, List<string> fileTypes, int pageIndex);
    
    /// <summary>
    /// Returns whether the rename succeeded, together with the resulting file card.
    /// </summary>
    Task<(bool success, FileCardViewModel fileCard)> UpdateFileCard(FileCardViewModel fieleCard, string updatedFileName);
    
    /// <summary>
    /// Deletes the Vault file (including remote DRM copy if any) as well as the locally saved file directory including thumbnails.
    /// </summary>
    Task<bool> DeleteFileCard(FileCardViewModel fileCard);

    /// <summary>
    /// The tuple reports whether the download succeeded and whether the file already existed
    /// locally. It also gives the local file path and its folder.
    /// </summary>
    Task<(bool IsSuccess, bool FileAlreadyExists, string FileLocalPath, string FolderPath)> DownloadAndCacheFileCard(FileCardViewModel fileCard);
    
    Task<(IEnumerable<FileCardViewModel> FileCardViewModels, int TotalCount)> FetchRecentFiles(List<string> fileTypes, int page = 0);
    
    Task<(ObservableCollection<FileCardViewModel> FileCardViewModels, int TotalCount)> GetFileCardsById(string albumId, int page = 0);
    
    Task<(ObservableCollection<FileCardViewModel> FileCardViewModels, int TotalCount)> GetStarredFileCards(List<string> fileTypes, int page = 0);
    
    Task<(ObservableCollection<FileCardViewModel> FileCardViewModels, int TotalCount)> GetUnsortedFileCards(List<string> fileTypes, int page = 0);
}
