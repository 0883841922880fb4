/*
 * Runs the rename, delete and download actions for vault file cards shown in a list. Remote work
 * goes to IVaultFileService, and each failure shows a localized alert through IPageDialogService.
 * Delete first asks for confirmation in a popup, and it removes the card from the caller's
 * collection only after the service reports success. Download first caches the file, then passes
 * the cached path to a save dialog on Mac Catalyst, Windows and Android, or to the system share
 * sheet on other platforms. Rename and download are async void, so callers cannot await them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using CommunityToolkit.Maui.Core;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Cyvarix.Crafting.Views;
using Cyvarix.Crafting.Views.SendToCutter;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services
{
    public class FilesCommonActionsService : IFilesCommonActionsService
    {
        private readonly II18n _i18n;
        private readonly quasaBex.App.Shared.Services.IPageDialogService _dialog;
        private readonly IPopupService _dialogService;
        private readonly IVault2API _vault2API;
        private readonly IVaultFileService _vaultFileService;
        private readonly IPreferences _preferences;
        private readonly IRecentFilesService _recentFilesService;

        private const string _craftingProjectPageName = nameof(CraftingProject);
        private const string _sendToCutterPageName = nameof(SendToCutterPopupPage);

        public FilesCommonActionsService(II18n i18n, quasaBex.App.Shared.Services.IPageDialogService dialog,
            IPopupService popupService, IVault2API vault2API,
            IVaultFileService vaultFileService, IPreferences preferences, IRecentFilesService recentFilesService)
        {
            _i18n = i18n;
            _dialog = dialog;
            _vault2API = vault2API;
            _vaultFileService = vaultFileService;
            _dialogService = popupService;
            _preferences = preferences;
            _recentFilesService = recentFilesService;
        }

        public async void RenameRemote(FileCardViewModel selectedFile, ObservableCollection<FileCardViewModel> files)
        {
            // The keyboard is Plain by default. The switch compares the lowercased platform name,
            // so only "ios" and "android" get the Text keyboard.
            KeyboardType keyboardType = KeyboardType.Plain;
            switch (DeviceInfo.Platform.ToString().ToLower())
            {
                case "ios":
                    keyboardType = KeyboardType.Text;
                    break;
                case "android":
                    keyboardType = KeyboardType.Text;
                    break;
            }

            string name = await _dialog?.DisplayPromptAsync(
                _i18n.GetString2(LanguageKeys.common_label_rename, "Rename"),
                _i18n.GetString2(LanguageKeys.common_label_enter_below, "Enter below..."),
                _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"),
                _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel"), null, -1, keyboardType: keyboardType, initialValue: selectedFile.Title);

            // A null result means the prompt was cancelled. An empty string is not checked here
            // and is passed on to UpdateFileCard.
            if (name == null)
            {
                return;
            }

            (bool success, FileCardViewModel fileCard) = await _vaultFileService.UpdateFileCard(selectedFile, name);

            if (!success)
            {
                await DisplayError(LanguageKeys.crafting_machine_vault_page_cannot_rename_file, "Cannot change file name");

                return;
            }
            else
            {
                FileCardViewModel file = files.FirstOrDefault(x => x.FileId == selectedFile.FileId);
                if (file == null)
                {
                    return;
                }

                file = fileCard;
                selectedFile = file;
            }
        }

        public async Task<bool> DeleteRemote(FileCardViewModel selectedFile, ObservableCollection<FileCardViewModel> files)
        {
            // Nothing is sent to the service unless the user confirms, and declining returns
            // false.
            if (!await ConfirmDeleteAsync())
            {
                return false;
            }

            if (!await _vaultFileService.DeleteFileCard(selectedFile))
            {
                await DisplayError(LanguageKeys.crafting_machine_vault_page_cannot_delete_file, "Cannot delete file");

                return false;
            }

            // The card is matched by FileId rather than by reference. If no card matches, the
            // method returns false even though the remote delete has already succeeded.
            FileCardViewModel foundFile = files.FirstOrDefault(x => x.FileId == selectedFile.FileId);
            if (foundFile == null)
            {
                return false;
            }

            files.Remove(foundFile);
            return true;
        }

        public async void DownloadRemote(FileCardViewModel selectedFile)
        {
            // A null card or an empty FileId ends the method without any alert.
            if (selectedFile == null)
            {
                return;
            }

            string fileId = selectedFile.FileId;
            string fileType = selectedFile.Type;
            string fileTypeName = selectedFile.FileType;
            if (string.IsNullOrEmpty(fileId))
            {
                return;
            }

            (bool downloadSucceeded, bool cacheSucceeded, string path, string fileName) = await _vaultFileService.DownloadAndCacheFileCard(selectedFile);
            // Either failure ends here after its alert, so no save or share runs without a cached file.
            if (!downloadSucceeded)
            {
                await DisplayDownloadError(LanguageKeys.crafting_machine_vault_page_cannot_download_file, "Downloading file failed. Please try again later.");
                return;
            }

            if (!cacheSucceeded)
            {
                await DisplayDownloadError(LanguageKeys.crafting_machine_vault_page_cannot_cache_file, "Caching file failed. Please try again later.");
                return;
            }

            // File picker isn't geared for this, so we have our own folder picker for now
            if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst) || DeviceInfo.Platform.Equals(DevicePlatform.WinUI) || DeviceInfo.Platform.Equals(DevicePlatform.Android))
            {
                try
                {
                    // IAppFileService is taken from the MAUI service provider at call time instead
                    // of being injected. A failure here falls into the catch and shows the
                    // unknown-error alert.
                    IAppFileService appFileService = Application.Current.Handler.MauiContext.Services.GetService<IAppFileService>();
                    // The picker filter is built from Type, so a Type of "svg" gives ".svg".
                    // FileType is passed as the type name.
                    FileSaveStatus status = await appFileService.SaveFile(path, fileName, fileTypeName, new List<string> { $".{fileType}" });
                    // Only Failed shows an alert, and any other status ends quietly.
                    if (status == FileSaveStatus.Failed)
                    {
                        await DisplayDownloadError(LanguageKeys.crafting_machine_vault_page_cannot_save_file, "Saving file failed. Please try again later.");
                    }
                }
                catch (Exception)
                {
                    await DisplayDownloadError(LanguageKeys.crafting_machine_vault_page_cannot_download_file_unknown, "Unknown exception. Please try again later.");
                }
            }
            else
            {
                // Platforms outside the three above hand the cached file to the share sheet, with
                // a localized title.
                await Share.Default.RequestAsync(new ShareFileRequest(_i18n.GetString2(LanguageKeys.crafting_machine_vault_page_title_download_file, "Download file"), new ShareFile(path)));
            }
        }

        /// <summary>
        /// A TaskCompletionSource lets the caller await a popup that reports its result through a
        /// callback. The work starts on a background task and is then sent to the main thread,
        /// where the popup is created. A null popup result gives false, and otherwise the value
        /// stored under "DefaultDefined" is the answer.
        /// </summary>
        private Task<bool> ConfirmDeleteAsync()
        {
            string commonDialogMessage = _i18n.GetString2(LanguageKeys.common_prompt_file_delete, "Are you sure you want to delete this file?");
            TaskCompletionSource<bool> tcs = new();
            Task.Factory.StartNew(() => {
                Dictionary<string, object> parameter = new()
                {
                    { "CommonDialogMessage", commonDialogMessage }
                };
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    IDictionary<string, object> result = await DeleteConfirmationViewModel.GenerateVM().GeneratePopup(parameter);
                    if (result != null)
                    {
                        tcs.TrySetResult(result.GetValue<bool>("DefaultDefined"));
                    }
                    else
                    {
                        tcs.SetResult(false);
                    }
                });
            });

            return tcs.Task;
        }

        private async Task DisplayError()
        {
            await DisplayError(LanguageKeys.crafting_file_is_not_ccm, "File is not in the ccm file format.");
        }

        /// <summary>
        /// Every alert from this overload uses the open-CCM error title. messageHint is the
        /// fallback text if messageKey has no translation.
        /// </summary>
        private async Task DisplayError(LanguageKeys messageKey, string messageHint)
        {
            await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_open_ccm_error, "Open CCM Error"), _i18n.GetString2(messageKey, messageHint), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }
        private async Task DisplayDownloadError(LanguageKeys messageKey, string messageHint)
        {
            // Every download-related alert uses the save-file error title. The message falls back
            // to an empty string when messageKey has no translation.
            await _dialog.DisplayAlertAsync(_i18n.GetString2(LanguageKeys.crafting_machine_vault_page_cannot_save_file, "Saving file error."), _i18n.GetString2(messageKey, ""), _i18n.GetString2(LanguageKeys.emb_btn_ok, "OK"));
        }
    }
}
