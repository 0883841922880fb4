/*
 * Values streamed by the DownloadAndUpdate sequences of the font and sample downloaders to report
 * each stage and its outcome.
 */
namespace Cyvarix.Crafting.Services
{
    public enum CraftingDownloaderStage
    {
        errorCannotConnectToUrl,
        downloadNotNeeded,
        downloadNeeded,
        downloadAndInstallSucceeded,
        downloadAndInstallFailed,
        inProgress,
    }
}
