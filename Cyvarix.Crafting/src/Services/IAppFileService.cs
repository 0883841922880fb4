/*
 * Groups four SaveFile overloads for writing user files. The byte-array overload returns the
 * CommunityToolkit FileSaverResult directly. The overloads that take paths or text report a
 * FileSaveStatus, which also covers cancellation and a missing file.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.Services;

public interface IAppFileService
{
    Task<FileSaveStatus> SaveFile(string selectedFilePath, string suggestedFileName, string fileTypeChoiceName, List<string> fileTypeChoices);
    // data: A byte array containing file's data
    Task<CommunityToolkit.Maui.Storage.FileSaverResult> SaveFile(byte[] data, string suggestedFileName, string fileTypeChoiceName, List<string> fileTypeChoices);
    Task<FileSaveStatus> SaveFile(string data, string pathToSave, string fileName, string fileTypeChoiceName);
    Task<FileSaveStatus> SaveFile(string folderPath, string projectName, string oldfileName);
}
