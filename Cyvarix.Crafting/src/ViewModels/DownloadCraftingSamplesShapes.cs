/*
 * Runs the crafting samples-and-shapes download by consuming the stages that
 * ICraftingSamplesOrShapesService.DownloadAndUpdate yields, one at a time. Each stage is read
 * against the page currently shown. A downloadNeeded stage asks the user for consent unless a
 * login or registration page is up, and the two error stages are remembered. After the stream
 * ends, the installed items are checked, and an alert explains when none exist.
 */
using System.Threading.Tasks;
using quasaBex.App.Shared.Services;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Controls;
using System.Linq;

namespace Cyvarix.Crafting.ViewModels;

internal class DownloadCraftingSamplesShapes
{
    public DownloadCraftingSamplesShapes(
        II18n i18n, 
        IPageDialogService pageDialogService, 
        ICraftingSamplesOrShapesService craftingSamplesService)
    {
        _i18n = i18n;
        _pageDialogService = pageDialogService;
        _craftingSamplesService = craftingSamplesService;
    }

    /// <summary>
    /// Returns false only when the user declines the download prompt; every other path returns
    /// true, including one that ends with an error alert.
    /// </summary>
    public async Task<bool> DownloadSamplesOrShapes()
    {
        // Holds the latest of the two error stages seen, so a later error stage overwrites an
        // earlier one; it stays null if no error stage arrives.
        CraftingDownloaderStage? failingError = null;
        var isInAuthScreen = false;

        await foreach (var stage in _craftingSamplesService.DownloadAndUpdate())
        {
            // The page is re-read for each stage, so isInAuthScreen reflects the page showing when
            // the last stage arrived; with no stages it stays false.
            var currentState = Application.Current!.MainPage;
            if (currentState?.GetType().Name is "LoginPage" or "RegisterAccountPage")
            {
                isInAuthScreen = true;
            }
            else
            {
                isInAuthScreen = false;
            }

            switch (stage)
            {
                case CraftingDownloaderStage.errorCannotConnectToUrl:
                    failingError = CraftingDownloaderStage.errorCannotConnectToUrl;
                    break;

                case CraftingDownloaderStage.downloadNeeded:
                    {
                        if (!isInAuthScreen)
                        {
                            if (!await AskUserIfDownloadSamplesAndShapesIsDesired())
                            {
                                // Returning inside await foreach ends the enumeration, so the
                                // service yields no further stages after a refusal.
                                return false;
                            }
                        }
                        break;
                    }

                case CraftingDownloaderStage.downloadAndInstallFailed:
                    failingError = CraftingDownloaderStage.downloadAndInstallFailed;
                    break;

                default:
                    break;
            }
        }

        // Example: the connection fails, nothing is installed and the main page is not an auth
        // page, so the alert uses the try-again-later text. On a login or register page no alert
        // is shown at all.
        if (!_craftingSamplesService.EnumerateItems().Any() && !isInAuthScreen)
        {
            var errorDescription = _i18n.GetString2(LanguageKeys.crafting_error_cannot_find_samples_or_shapes, "Could not find any installed samples or shapes files.");
            if (failingError == CraftingDownloaderStage.errorCannotConnectToUrl || failingError == CraftingDownloaderStage.downloadAndInstallFailed)
            {
                errorDescription = _i18n.GetString2(LanguageKeys.crafting_error_cannot_find_samples_or_shapes_try_again_later, "Could not find any installed samples or shapes files... try again later.");
            }

            await _pageDialogService.DisplayAlertAsync(Error, errorDescription, OK);
        }
   
        return true;
    }

    private async Task<bool> AskUserIfDownloadSamplesAndShapesIsDesired()
    {
        return await _pageDialogService.DisplayAlertAsync(Download, _i18n.GetString2(LanguageKeys.crafting_download_request_samples_shapes_message, "New crafting samples and shapes are available... want to download...?"), OK, Cancel);
    }

    private string OK => _i18n.GetString2(LanguageKeys.ok_button, "OK");
    private string Cancel => _i18n.GetString2(LanguageKeys.emb_btn_cancel, "Cancel");
    private string Error => _i18n.GetString2(LanguageKeys.dialog_error_title, "Error");
    private string Download => _i18n.GetString2(LanguageKeys.crafting_download_question_title, "Download");

    private  readonly II18n _i18n;
    private  readonly IPageDialogService _pageDialogService;
    private readonly ICraftingSamplesOrShapesService _craftingSamplesService;

}
