using System.Net;
using System.Net.Http;
using Cyvarix.Crafting.Services;
using SkiaSharp;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// Members the firmware update check (CheckForUpdates) and the insert-line command (OnInsertLine) use.
/// </summary>
public partial class CraftingMachineCanvasPageViewModel
{
    private const string BlockInternet = "BlockInternet";
    private const string CraftingMachineToBeConnected = "CraftingMachineToBeConnected";
    private const string CraftingDownloaderUpdateFound = "CraftingDownloaderUpdateFound";
    private const string CraftingDownloaderUpdateStatus = "CraftingDownloaderUpdateStatus";
    private const string CraftingDownloaderUpdateCheck = "UpdateCheck";
    private static readonly HttpClient _updateCheckClient = new HttpClient();

    /// <summary>
    /// Records the stage of the update check; a found update is kept so the next check reports it without asking the server.
    /// </summary>
    void SetCrafterDownloadState(CraftingDownloaderStage stage)
    {
        _preferences.Set(CraftingDownloaderUpdateStatus, stage.ToString());
        _preferences.Set(CraftingDownloaderUpdateFound, stage == CraftingDownloaderStage.downloadNeeded);
    }

    /// <summary>
    /// GETs url; the status code is null when the server cannot be reached.
    /// </summary>
    static async Task<(HttpStatusCode? downloadStatusCode, byte[] data)> DownloadURLIntoMemoryAsync(string url)
    {
        try
        {
            using var response = await _updateCheckClient.GetAsync(url);
            return (response.StatusCode, await response.Content.ReadAsByteArrayAsync());
        }
        catch (HttpRequestException)
        {
            return (null, null);
        }
    }

    // The insert-line settings OnInsertLine passes to the document. A line is 40 mm long, as the canvas's
    // cut line (P_Edit_submenu_Update_CutLine).
    public string ForgroundColour { get; set; }
    public string BackgroundColour { get; set; }
    public string LinestyleSelection { get; set; }
    public float CalculatedLineLength { get; set; } = 40.0f;
    public string CraftingPathColor { get; set; }

    /// <summary>
    /// A touch mode that pans with its own drawing matrix; while none is set a two-finger pan moves DrawMatrix.
    /// </summary>
    public ITouchModeSelectionHandler TouchModeSelectionHandler { get; set; }
}

public interface ITouchModeSelectionHandler
{
    void GetDrawingMatrix(Action<SKMatrix> setDrawMatrix, out SKMatrix drawMatrix);
}
