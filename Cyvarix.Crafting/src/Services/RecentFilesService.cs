using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CraftingDocumentNS;
using Cyvarix.Crafting.Models.Vault;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// The projects kept on this device. The canvas autosaves a project as &lt;id&gt;.ccm with its
/// ProjectInformation as &lt;id&gt;.json in the app data folder; a saved project is moved with its
/// information into the "ready-to-sync" folder (local application data), which is the recent files
/// list and what the vault synchronisation uploads. The clipboard of the canvas is a text file.
/// </summary>
public class RecentFilesService : IRecentFilesService
{
    static string AutoSaveFolder => FileSystem.AppDataDirectory;
    static string RecentFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ready-to-sync");
    static string ClipDataFile => Path.Combine(FileSystem.AppDataDirectory, "clipdata.txt");

    static string Ccm(string folder, string id) => Path.Combine(folder, id + ".ccm");
    static string Info(string folder, string id) => Path.Combine(folder, id + ".json");

    static ProjectInformation ReadInfo(string folder, string id)
    {
        try
        {
            var path = Info(folder, id);
            // A missing or unreadable .json reads as null, which callers treat as no information.
            return File.Exists(path) ? JsonConvert.DeserializeObject<ProjectInformation>(File.ReadAllText(path)) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    static void WriteInfo(string folder, string id, ProjectInformation info)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Info(folder, id), JsonConvert.SerializeObject(info, Formatting.Indented));
    }

    static void Delete(string folder, string id)
    {
        // File.Delete does not throw for a missing file in an existing folder, so a project with
        // only one file of the pair is still removed.
        File.Delete(Ccm(folder, id));
        File.Delete(Info(folder, id));
    }

    /// <summary>
    /// Only the .ccm decides whether an autosave exists; its .json may be missing.
    /// </summary>
    public bool HasAutoSaveFile(string fileId) => !string.IsNullOrEmpty(fileId) && File.Exists(Ccm(AutoSaveFolder, fileId));

    public string GetAutoSaveFilePath(string fileId) => HasAutoSaveFile(fileId) ? Ccm(AutoSaveFolder, fileId) : null;

    public string GetAutoSaveFileName(string fileId) => HasAutoSaveFile(fileId) ? ReadInfo(AutoSaveFolder, fileId)?.Name : null;

    public ProjectInformation GetAutoSaveFileInfo(string fileId) => string.IsNullOrEmpty(fileId) ? null : ReadInfo(AutoSaveFolder, fileId);

    public void DeleteAutoSaveFile(string fileID)
    {
        if (!string.IsNullOrEmpty(fileID))
            Delete(AutoSaveFolder, fileID);
    }

    /// <summary>
    /// Moves the autosaved project into the recent files, replacing an older copy; false when there
    /// is no autosave of it.
    /// </summary>
    public bool MoveToRecentFilesFolder(string projectID)
    {
        if (!HasAutoSaveFile(projectID))
            return false;
        // Without autosave information the recent copy gets Type "ccm" and the current time but no
        // name.
        var info = ReadInfo(AutoSaveFolder, projectID) ?? new ProjectInformation { modifiedDate = DateTime.Now, Type = "ccm" };
        info.IsSavedFile = true;
        Directory.CreateDirectory(RecentFolder);
        // Overwrite is on, so an older recent copy with the same id is replaced.
        File.Move(Ccm(AutoSaveFolder, projectID), Ccm(RecentFolder, projectID), true);
        File.Delete(Info(AutoSaveFolder, projectID));
        // The .ccm is already moved here; if this write fails, the project is in the folder
        // without a .json and GetRecentFilesAsVaultSearchResult leaves it out.
        WriteInfo(RecentFolder, projectID, info);
        return true;
    }

    /// <summary>
    /// Records the information of an autosaved project; returns the path of its .ccm.
    /// </summary>
    public string SaveAutoSaveFile(string projectName, DateTime modifiedDateTime, string fileID)
    {
        // Existing information such as FileUploadId is kept; only the name and date change. The
        // .ccm itself is written by the caller at the returned path.
        var info = ReadInfo(AutoSaveFolder, fileID) ?? new ProjectInformation { Type = "ccm" };
        info.Name = projectName;
        info.modifiedDate = modifiedDateTime;
        WriteInfo(AutoSaveFolder, fileID, info);
        return Ccm(AutoSaveFolder, fileID);
    }

    public string GetRecentFileUploadId(string fileId) => ReadInfo(RecentFolder, fileId)?.FileUploadId;

    public IEnumerable<(string file, string uploadID)> GetRecentCraftingFiles()
        => RecentIds().Select(id => (Ccm(RecentFolder, id), ReadInfo(RecentFolder, id)?.FileUploadId));

    /// <summary>
    /// Ids come from the .ccm names, so a .json without its .ccm is never listed.
    /// </summary>
    static IEnumerable<string> RecentIds()
        => Directory.Exists(RecentFolder) ? Directory.GetFiles(RecentFolder, "*.ccm").Select(Path.GetFileNameWithoutExtension).ToList() : Enumerable.Empty<string>();

    public void RenameFile(string fileId, string newName, DateTime modifiedDateTime)
    {
        var info = ReadInfo(RecentFolder, fileId);
        // A project without information is not renamed and nothing is created.
        if (info == null)
            return;
        info.Name = newName;
        info.modifiedDate = modifiedDateTime;
        WriteInfo(RecentFolder, fileId, info);
    }

    public void DeleteFile(string fileId)
    {
        if (!string.IsNullOrEmpty(fileId))
            Delete(RecentFolder, fileId);
    }

    public void UpdateFileAsSynchronized(string fileId, string fileUploadId)
    {
        var info = ReadInfo(RecentFolder, fileId);
        if (info == null)
            return;
        info.FileUploadId = fileUploadId;
        // Stored as local time, like modifiedDate.
        info.lastSynchronized = DateTime.Now;
        WriteInfo(RecentFolder, fileId, info);
    }

    public Task SaveTextToClipDataFile(string textToSave) => File.WriteAllTextAsync(ClipDataFile, textToSave);

    /// <summary>
    /// An empty clip file means nothing to paste.
    /// </summary>
    public bool CanPaste() => File.Exists(ClipDataFile) && new FileInfo(ClipDataFile).Length > 0;

    public string GetTextFromClipDataFile() => File.Exists(ClipDataFile) ? File.ReadAllText(ClipDataFile) : null;

    public VaultSearchResult GetRecentFilesAsVaultSearchResult()
    {
        // Projects whose .json is missing or unreadable are left out, though
        // GetRecentCraftingFiles still returns them.
        var files = RecentIds().Select(id => (id, info: ReadInfo(RecentFolder, id))).Where(x => x.info != null).Select(x => new FileDetails
        {
            id = x.id,
            name = x.info.Name,
            type = x.info.Type,
            lastModified = x.info.modifiedDate,
            lastSynchronized = x.info.lastSynchronized,
            uploadResultId = x.info.FileUploadId,
            FilePath = Ccm(RecentFolder, x.id),
            FolderPath = x.info.FolderPath,
            FileName = x.info.Name,
            FileType = x.info.Type,
        }).ToList();
        return new VaultSearchResult { results = files, totalCount = files.Count };
    }

    /// <summary>
    /// The recent files as cards, newest first.
    /// </summary>
    public Task<IEnumerable<FileCardViewModel>> GetLocalFiles()
    {
        // In these formats "/" and ":" become the current culture's separators.
        IEnumerable<FileCardViewModel> cards = GetRecentFilesAsVaultSearchResult().results.OrderByDescending(f => f.lastModified).Select(f => new FileCardViewModel
        {
            FileId = f.id,
            Title = f.name,
            FileName = f.name + "." + f.type,
            FolderPath = f.FolderPath,
            Type = f.type,
            FileType = f.type,
            IsCraftingFile = true,
            IsSupported = true,
            ModifiedDate = f.lastModified.ToString("MM/dd/yyyy"),
            ModifiedDateTime = f.lastModified.ToString("MM/dd/yyyy HH:mm"),
            Source = Source.Local,
        }).ToList();
        return Task.FromResult(cards);
    }

    /// <summary>
    /// Opens a .ccm, decrypts its protected elements and shows it on the canvas page.
    /// </summary>
    public async Task OpenInCanvas(INavigationService navigation, string navigationTarget, string filepath, string filename, string folderPath, ICraftingEncryptionHelper encryptionHelper)
    {
        var document = CraftingDocument.Create();
        using (var stream = File.OpenRead(filepath))
            document.OpenCCM(stream);
        // Without a helper the protected elements are left as read.
        if (encryptionHelper != null)
            document.DecryptProtectedElements(encryptionHelper);
        await navigation.NavigateAsync(navigationTarget, new Dictionary<string, object>
        {
            { "SetNewProjectName", filename },
            { "CraftingDocument", document },
        });
    }
}
