/*
 * Uploads pending local files to the vault and records each upload in the recent-files list.
 * SynchronizeOnDemandAsync gets files that were never synchronized or were modified since, oldest
 * first. It initializes the vault API and sends each file through TrySynchronize with up to three
 * attempts. A success stores the vault id, and on desktop the local data file is then deleted.
 * Messenger broadcasts bracket the run and report its outcome, and an instance flag turns away
 * overlapping calls.
 */
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Models.Vault;

namespace Cyvarix.Crafting.Services;

public class VaultSynchronizeService : IVaultSynchronizeService
{
    private readonly IRecentFilesService _recentFilesService;
    private readonly IVault2API _vault2API;
    /// <summary>
    /// Set to MinValue in the constructor and to the UTC time of each completed run; a failed run
    /// leaves it unchanged.
    /// </summary>
    private DateTime? _lastSynchronizeDate;
    /// <summary>
    /// Set before the first await and cleared at the end of the run, so a call made while another
    /// run is awaiting returns false at once.
    /// </summary>
    private bool _isSynchronizationInProgress;

    public VaultSynchronizeService(IRecentFilesService recentFilesService, IVault2API vault2API)
    {
        _recentFilesService = recentFilesService;
        _vault2API = vault2API;
        _lastSynchronizeDate = DateTime.MinValue;
    }

    public async Task<bool> SynchronizeOnDemandAsync()
    {
        if (_isSynchronizationInProgress)
        {
            PrintInDebug("Tried to fire another synchronization, but one is already in progress.");
            return false;
        }

        _isSynchronizationInProgress = true;
        PrintInDebug("Synchronization started.");
        bool synchronizationCompleted = false;

        int filesToSynchronizeNumber  = 0;
        int filesSynchronizedNumber = 0;

        var filesToSynchronize = GetFilesToSynchronize();
        if (filesToSynchronize.Any())
        {
            // Sent only when there is work; the matching false message below is still sent after
            // an exception, because it sits after the catch.
            WeakReferenceMessenger.Default.Send(new SynchronizationInProgressMessage { IsSynchronizationInProgress = true });
            try
            {
                await _vault2API.InitializeAsync();
                filesToSynchronizeNumber = filesToSynchronize.Count();

                foreach (var file in filesToSynchronize)
                {
                    // Each file gets up to three attempts; a success breaks out, so a file counts
                    // at most once in filesSynchronizedNumber.
                    for (int attempts = 0; attempts < 3; attempts++)
                    {
                        bool checkConnectivity = true;
                        // Network state is sampled before each attempt; it only decides the
                        // third-failure handling below, not whether the attempt runs.
                        if (Connectivity.NetworkAccess is not NetworkAccess.Internet)
                        {
                            checkConnectivity = false;
                        }
                        else
                        {
                            checkConnectivity = true;
                        }

                        var result = await TrySynchronize(file);
                        if (result)
                        {
                            filesSynchronizedNumber += 1;
                            // On Mac Catalyst and Windows the local data file is removed once
                            // uploaded; other platforms keep it.
                            if (DeviceInfo.Current.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Current.Platform.Equals(DevicePlatform.WinUI))
                            {
                                DeleteDataFile(file);
                            }
                            break;
                        }
                        else
                        {
                            // After the third failure with internet access, the file is no longer
                            // retried in this run. Desktop leaves it pending, and mobile marks it
                            // synchronized keeping its earlier upload id, so a later run skips
                            // it until it is modified again. A failure while offline leaves the
                            // file pending.
                            if (attempts == 2 && checkConnectivity && result == false)
                            {
                                if (DeviceInfo.Current.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Current.Platform.Equals(DevicePlatform.WinUI)) 
                                { break; } 

                                if (DeviceInfo.Current.Platform.Equals(DevicePlatform.Android) || DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS))
                                { _recentFilesService.UpdateFileAsSynchronized(file.id, file.uploadResultId); break; }
                            }
                        }
                    }
                }
                // Reached when no exception escaped, even if some files failed every attempt; an
                // exception from InitializeAsync or a vault call skips the remaining files and
                // leaves this false.
                synchronizationCompleted = true;
            }
            catch (Exception)
            {
            }
        
            WeakReferenceMessenger.Default.Send(new SynchronizationInProgressMessage { IsSynchronizationInProgress = false });
            
        }
        else
        {
            synchronizationCompleted = true;
        }

        if (synchronizationCompleted)
        {
            _lastSynchronizeDate = DateTime.UtcNow;
            PrintInDebug($"Synchronization completed {_lastSynchronizeDate}, result: {(filesToSynchronizeNumber == 0 ? "fine, no files to synchronize." : filesToSynchronizeNumber == filesSynchronizedNumber ? "fine, all files synchronized." : $"wrong, some files were not synchronized ({filesSynchronizedNumber} / {filesToSynchronizeNumber})")}");
            // True only when there was work and every file succeeded: 3 of 3 gives true, 2 of 3
            // gives false, and a run with no files also gives false.
            WeakReferenceMessenger.Default.Send(new SynchronizationDoneMessage { IsSynchronizationDone = filesToSynchronizeNumber == 0 ? false : filesToSynchronizeNumber == filesSynchronizedNumber ? true : false });
        }
        else
        {
            PrintInDebug($"Synchronization failed. Synchronized files {filesToSynchronizeNumber} / {filesSynchronizedNumber} ");
        }
        // Cleared on every path, including after a caught exception, so the next call can start a
        // run.
        _isSynchronizationInProgress = false;

        return synchronizationCompleted;
    }

    public bool AllFilesSynchronized()
    {
        PrintInDebug("Checking if there are files to synchronize.");
        return !GetFilesToSynchronize().Any();
    }

    /// <summary>
    /// Returns false when the data file is missing or unreadable or the vault returns null;
    /// exceptions from the vault calls propagate to the caller's catch.
    /// </summary>
    private async Task<bool> TrySynchronize(FileDetails file)
    {
        byte[] fileContents;
        try
        {
            if (File.Exists(file.FilePath))
            {
                fileContents = File.ReadAllBytes(file.FilePath);
            }
            else
            {
                PrintInDebug($"Synchronization file {file.FileName} failed, no file contents.");
                return false;
            }
        }
        catch (Exception)
        {
            PrintInDebug($"Synchronization file {file.FileName} failed, no file contents.");
            return false;
        }

        FileDetails uploadResult;
        // A stored upload id means the vault already holds the file, so its content is replaced;
        // the name sent joins name and type, e.g. "notes" and "txt" become "notes.txt".
        if (!string.IsNullOrEmpty(file.uploadResultId))
        {
            uploadResult = await _vault2API.UpdateFile(file.uploadResultId, $"{file.FileName}.{file.FileType}", fileContents);
        }
        else
        {
            uploadResult = await _vault2API.UploadFile($"{file.FileName}.{file.FileType}", fileContents);
        }

        if (uploadResult is null)
        {
            PrintInDebug($"Synchronization file {file.FileName} failed, upload fails.");
            return false;
        }
        // When the vault hands back a different name, the entry is renamed to the local FileName,
        // which carries no type suffix.
        if (uploadResult.FileName != file.FileName)
        {
            await _vault2API.RenameFile(uploadResult.id, file.FileName);
        }

        // Recording the returned id sends the next upload of this file down the update branch.
        _recentFilesService.UpdateFileAsSynchronized(file.id, uploadResult.id);
        PrintInDebug($"Synchronization file {file.FileName} done correctly.");
        return true;
    }

    private List<FileDetails> GetFilesToSynchronize()
    {
        var result = new List<FileDetails>();
        try
        {
            var recentFiles = _recentFilesService.GetRecentFilesAsVaultSearchResult();

            if (recentFiles?.results?.Count > 0)
            {
                foreach (var recentFile in recentFiles.results.OrderBy(x => x.lastModified))
                {
                    if (ShouldBeSynchronized(recentFile))
                    {
                        result.Add(recentFile);
                    }
                }
            }
        }
        catch(Exception)
        {
        }

        // An exception while reading or filtering ends the scan, and the files gathered until then
        // are returned.
        PrintInDebug($"Found {result.Count} files to synchronize");
        return result;
    }

    /// <summary>
    /// Example: modified at 10:05 and last synchronized at 10:00 gives true; equal times give
    /// false.
    /// </summary>
    private bool ShouldBeSynchronized(FileDetails item)
    {
        // File never synchronized
        if (item.lastSynchronized == null || item.lastSynchronized == DateTime.MinValue)
        {
            return true;
        }

        // File was modified after last synchronization
        if (item.lastModified > item.lastSynchronized)
        {
            return true;
        }
        return false;
    }

    private void DeleteDataFile(FileDetails file)
    {
        if (File.Exists(file.FilePath))
        {
            File.Delete(file.FilePath);
        }
    }

    private void PrintInDebug(string message)
    {
    }

}
