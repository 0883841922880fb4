/*
 * Manages project files kept on the device. It holds per-file autosave copies, a recent-files
 * store whose upload ids track vault synchronization, and a clip data file for copy and paste, and
 * it opens files in the canvas. GetRecentCraftingFiles pairs each file with its upload id.
 * UpdateFileAsSynchronized records the upload id that a file received.
 */
using CraftingDocumentNS;
using quasaBex.App.Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvarix.Crafting.Models.Vault;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.VaultLibrary;

namespace Cyvarix.Crafting.Services;

public interface IRecentFilesService
{
    bool HasAutoSaveFile(string fileId);
    
    string GetAutoSaveFilePath(string fileId);
    
    string GetAutoSaveFileName(string fileId);
    
    ProjectInformation GetAutoSaveFileInfo(string fileId);
    
    void DeleteAutoSaveFile(string fileID);
    
    bool MoveToRecentFilesFolder(string projectID);
    
    string SaveAutoSaveFile(string projectName, DateTime modifiedDateTime, string fileID);
    
    string GetRecentFileUploadId(string fileId);
    
    IEnumerable<(string file, string uploadID)> GetRecentCraftingFiles();
    
    void RenameFile(string fileId, string newName, DateTime modifiedDateTime);

    void DeleteFile(string fileId);

    void UpdateFileAsSynchronized(string fileId, string fileUploadId);

    Task SaveTextToClipDataFile(string textToSave);
    
    bool CanPaste();
    
    string GetTextFromClipDataFile();

    /// <summary>
    /// Presents the local recent files in the VaultSearchResult shape, the same shape that vault
    /// searches use.
    /// </summary>
    VaultSearchResult GetRecentFilesAsVaultSearchResult();

    Task<IEnumerable<FileCardViewModel>> GetLocalFiles();

    Task OpenInCanvas(INavigationService navigation, string navigationTarget, string filepath, string filename, string folderPath, ICraftingEncryptionHelper encryptionHelper);
}
