/*
 * Saves and renames project files on macOS through three SaveFile overloads. The path overload
 * reads an existing file's bytes and hands them to the byte-array overload. That overload shows a
 * modal NSSavePanel limited to the "ccm" type and writes the bytes where the user points. The text
 * overload overwrites an existing file in place, and the rename overload moves an existing .ccm
 * file to a new name in the same folder. Each overload that returns a FileSaveStatus answers
 * FILE_NOT_FOUND when its file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EmbroideryApp;
using EmbroideryApp.Services;
using Foundation;
using AppKit;
namespace EmbroideryApp.macOs.Services
{
    public class AppFileServiceMac : IAppFileService
    {

        /// <summary>
        /// A missing source gives FILE_NOT_FOUND, a cancelled dialog (null name) gives
        /// FILE_SAVE_UNKONWN_ERROR, and any exception from reading or writing gives
        /// FILE_SAVE_FAILED.
        /// </summary>
        public async Task<FileSaveStatus> SaveFile(string selectedFilePath, string suggestedFileName, string fileTypeChoiceName, List<string> fileTypeChoices)
        { 
            try
            {

                if (File.Exists(selectedFilePath))
                {
                    byte[] data = File.ReadAllBytes(selectedFilePath);
                    var (name, path) = await SaveFile(data, suggestedFileName, fileTypeChoiceName, fileTypeChoices);


                    return name == null ? FileSaveStatus.FILE_SAVE_UNKONWN_ERROR : FileSaveStatus.FILE_SAVE_SUCCEEDED;
                }
                else
                {
                    return FileSaveStatus.FILE_NOT_FOUND;
                }
            }
            catch (Exception)
            {
                return FileSaveStatus.FILE_SAVE_FAILED;
            }

        }

        /// <summary>
        /// Contains no await, so it runs synchronously on the caller's thread; it returns (null,
        /// null) when the user cancels.
        /// </summary>
        public async Task<(string suggestedFilename, string savedFilePath)> SaveFile(byte[] data, string suggestedFileName, string fileTypeChoiceName, List<string> fileTypeChoices)
        {

            // Set the initial directory and filename for the save dialog
            string initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            var panel = new NSSavePanel();
            panel.Title = "Save " + suggestedFileName;
            panel.CanCreateDirectories = true;
            panel.NameFieldStringValue = suggestedFileName;
            panel.AllowedFileTypes = new[] { "ccm" };

            if (panel.RunModal(initialDirectory, panel.NameFieldStringValue) == (nint)(int)NSModalResponse.OK)
            {
                // File.WriteAllBytes replaces any file already at the chosen path.
                string filename = panel.Url.Path;

                // save the data
                File.WriteAllBytes(filename, data);

                return (panel.NameFieldStringValue, filename);
            }
            // cancel clicked
            return (null, null);
        }

        /// <summary>
        /// Only an existing file is rewritten: a missing path is reported as FILE_NOT_FOUND, not
        /// created, and any IO exception becomes FILE_SAVE_FAILED.
        /// </summary>
        public async Task<FileSaveStatus> SaveFile(string data, string pathToSave, string fileName,
            string fileTypeChoiceName)
        {


            if (File.Exists(pathToSave))
            {
                try
                {
                    // Read entire text file content in one string
                    string text = File.ReadAllText(pathToSave);
                    File.WriteAllText(pathToSave, data);
                    return FileSaveStatus.FILE_SAVE_SUCCEEDED;
                }
                catch (Exception)
                {
                    return FileSaveStatus.FILE_SAVE_FAILED;
                }
            }
            else
            {
                return FileSaveStatus.FILE_NOT_FOUND;
            }

        }

        /// <summary>
        /// For example, path "/dir/a.ccm" with newFileName "b" moves the file to "/dir/b.ccm";
        /// File.Move throws when that target already exists, and the catch turns this into
        /// FILE_SAVE_FAILED.
        /// </summary>
        public async Task<FileSaveStatus> SaveFile(string path,
            string newFileName, string oldfileName)
        {
            try
            {
                if (path==null)
                {
                    // The panel is never shown; only its DirectoryUrl supplies the folder that
                    // oldfileName plus ".ccm" is joined to.
                    NSSavePanel panel = new NSSavePanel();
                    path
                        = panel.DirectoryUrl.Path + "/" + oldfileName + ".ccm";
                   
                }
                if (File.Exists(path))
                {
                    var newPath = Path.Combine(Path.GetDirectoryName(path), newFileName) + ".ccm";
                    File.Move(path, newPath);
                    return FileSaveStatus.FILE_SAVE_SUCCEEDED;

                }
                else
                {
                    return FileSaveStatus.FILE_NOT_FOUND;

                }
            }
            catch (Exception ex)
            {
                return FileSaveStatus.FILE_SAVE_FAILED;

            }
        }
    }
}
