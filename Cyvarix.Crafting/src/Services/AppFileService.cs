/*
 * Saves .ccm files in three ways: export through the CommunityToolkit FileSaver picker, overwrite
 * an existing text file, or rename a file in place. The path-based export reads the whole file
 * into memory and hands the bytes to the byte overload, which builds the picker call for the
 * current platform. Failures come back as FileSaveStatus values or as a null FileSaverResult
 * rather than as exceptions.
 */
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using CommunityToolkit.Maui.Storage;

namespace Cyvarix.Crafting.Services
{
    public class AppFileService : IAppFileService
    {
        /// <summary>
        /// Returns FileDoesNotExsist for a missing path. A null result from the byte overload makes
        /// result.IsSuccessful throw, and the catch turns that into Failed, as it does for read
        /// errors.
        /// </summary>
        public async Task<FileSaveStatus> SaveFile(string selectedFilePath, string suggestedFileName, string fileTypeChoiceName, List<string> fileTypeChoices)
        {
            try
            {
                if (File.Exists(selectedFilePath))
                {
                    byte[] data = File.ReadAllBytes(selectedFilePath);
                    var result = await SaveFile(data, suggestedFileName, fileTypeChoiceName, fileTypeChoices);
                    return result.IsSuccessful ? FileSaveStatus.Success : FileSaveStatus.Failed;
                }
                else
                    return FileSaveStatus.FileDoesNotExsist;
            }
            catch (Exception ex)
            {
                return FileSaveStatus.Failed;
            }
        }

        /// <summary>
        /// Appends ".ccm" to the suggested name on every path. Any exception from the picker yields
        /// null rather than propagating, so callers must handle a null result.
        /// </summary>
        public async Task<FileSaverResult> SaveFile(byte[] data, string suggestedFileName, string fileTypeChoiceName, List<string> fileTypeChoices)
        {
            using var stream = new MemoryStream(data);

            try
            {
                // On Android a trailing ".ccm" is stripped first, so "quilt.ccm" ends up as
                // "quilt.ccm" below rather than "quilt.ccm.ccm".
                if (DeviceInfo.Platform.Equals(DevicePlatform.Android)
                    && suggestedFileName != null && suggestedFileName.EndsWith(".ccm"))
                {
                    suggestedFileName = suggestedFileName.Replace(".ccm", "");
                }

                if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
                {
                    try
                    {
                        var folderpath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

                        FileSaverResult result = null;

                        // Mac Catalyst 14 and later gets the overload that opens in the user's
                        // Documents folder; older versions use the overload with no starting
                        // folder.
                        if (OperatingSystem.IsMacCatalystVersionAtLeast(14))
                        {
                            result = await FileSaver.Default.SaveAsync(folderpath, suggestedFileName + ".ccm", stream);
                        }
                        else
                        {
                            result = await FileSaver.Default.SaveAsync(suggestedFileName + ".ccm", stream);
                        }

                        return result;
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
                else
                {
                    try
                    {
                        return await FileSaver.Default.SaveAsync(suggestedFileName + ".ccm", stream);
                    }
                    catch (Exception ex)
                    {
                        return null;
                    }
                }
            }
            finally
            {
                stream?.Dispose();
            }
        }

        /// <summary>
        /// Overwrites only a file that already exists, replacing its whole content. The read
        /// beforehand means a file that cannot be read returns Failed before any write happens.
        /// There is no await, so the method runs synchronously.
        /// </summary>
        public async Task<FileSaveStatus> SaveFile(string data, string pathToSave, string fileName, string fileTypeChoiceName)
        {
            if (File.Exists(pathToSave))
            {
                try
                {
                    File.ReadAllText(pathToSave);
                    File.WriteAllText(pathToSave, data);
                    return FileSaveStatus.Success;
                }
                catch (Exception ex)
                {
                    return FileSaveStatus.Failed;
                }
            }
            else
                return FileSaveStatus.FileDoesNotExsist;
        }

        /// <summary>
        /// Renames rather than copies: for example, /docs/a.ccm with newFileName "b" becomes
        /// /docs/b.ccm. File.Move throws if that target already exists, which is reported as
        /// Failed.
        /// </summary>
        public async Task<FileSaveStatus> SaveFile(string path, string newFileName, string oldfileName)
        {
            try
            {
                if (File.Exists(path))
                {
                    string save = Path.Combine(Path.GetDirectoryName(path), newFileName) + ".ccm";
                    File.Move(path, save);
                    return FileSaveStatus.Success;
                }
                else
                    return FileSaveStatus.FileDoesNotExsist;
            }
            catch (Exception ex)
            {
                return FileSaveStatus.Failed;
            }
        }
    }
}
