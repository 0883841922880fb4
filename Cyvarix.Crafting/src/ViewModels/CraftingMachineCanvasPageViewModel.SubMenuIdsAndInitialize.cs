/*
 * Holds part of the canvas page view model: sub-menu and USB-check identifiers, saving the
 * document as a .ccm file, and page initialization from navigation parameters. Initialize reads
 * the parameters stored in _navigationParameters. It either builds a new project of a requested
 * size, or loads a passed document or an empty one and then finishes setup.
 */
using System.Text;
using CraftingDocumentNS;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.ViewModels;

public partial class CraftingMachineCanvasPageViewModel : ViewModelBase, ISubMenuViewModel, IHelpViewModel, IToolbarViewModel, ITopLeftBarViewModel, ITopRightBarViewModel, IZoomToolBarViewModel, INavigationParameterReceiver, INavigatedFrom, IMultiplyPanelPageViewModel
{
    /// <summary>
    /// Names the sub-menu entries, covering selection, editing, inserting, grouping, alignment,
    /// file actions and settings.
    /// </summary>
    private enum ESubMenuItemID
    {
        selectNone,
        selectAll,
        boxSelect,
        duplicate,
        delete,
        group,
        ungroup,
        insertFromDevice,
        insertFromVault,
        insertFromLibrary,
        zoomToCanvas,
        zoomToSelection,
        cut,
        copy,
        paste,
        addLettering,
        insertVerticalLine,
        insertHorizontalLine,
        attach,
        detach,
        weld,
        make_holes,
        break_out_holes,
        add_border,
        insertBasicShape,
        insertSampleDesign,
        align_left,
        align_right,
        align_center,
        align_top,
        align_bottom,
        align_middle,
        distribute_horizontally,
        distribute_vertically,
        file_save,
        file_save_as,
        file_rename,
        settings,
        manage_machines
    }

    /// <summary>
    /// Outcome of a USB check: success, a failure already reported, or a failure whose error still
    /// has to be shown.
    /// </summary>
    private enum VerifyUSBStatus
    {
        ok,
        failedErrorWasShown,
        failedShouldShowError
    }

    /// <summary>
    /// Serializes the document as UTF-8 and saves it through the app file service
    /// with a .ccm filter. Returns (null, null) when no path comes back, because
    /// Path.GetDirectoryName and Path.GetFileName return null for a null path.
    /// </summary>
    private async Task<(string? filename, string? folderPath)> SaveCCMWithFileDialog(
        string fileName
    )
    {
        // SaveCCM yields text, which is UTF-8 encoded because the file service takes bytes.
        var ccm = CraftingDocument.SaveCCM();

        var bytes = Encoding.UTF8.GetBytes(ccm);

        // The file service is resolved from the running MAUI app's service provider each time this
        // is called.
        var result = await ((IAppFileService)
                Application.Current.Handler.MauiContext.Services.GetService(
                    typeof(IAppFileService)
                )
            )
            .SaveFile(bytes, fileName, "CCM File", new List<string> { ".ccm" });

        string? directoryPath = Path.GetDirectoryName(result?.FilePath);
        var fileNameWithOutPath = Path.GetFileName(result?.FilePath);

        return directoryPath == null || fileNameWithOutPath == null
            ? (null, null)
            : (fileNameWithOutPath, directoryPath);
    }

    private async Task Initialize()
    {
        try
        {
            // The canvas size is captured before anything below can change it. It sizes the empty
            // document when none is passed.
            var canvasWidth = SvgCanvasWidth;
            var canvasHeight = SvgCanvasHeight;
            var parameters = _navigationParameters;

            if (parameters.ContainsKey("SetNewProjectName"))
            {
                // A named new project gets a fresh GUID as its id.
                CraftingProjectID = Guid.NewGuid().ToString();
                parameters.TryGetValue<string>("SetNewProjectName", out var newProjectName);
                ProjectName = newProjectName;
            }

            if (parameters.ContainsKey("FolderPath"))
            {
                // A folder path marks the project as a saved file only on Mac Catalyst.
                if (DeviceInfo.Platform.Equals(DevicePlatform.MacCatalyst))
                {
                    IsSavedFile = true;
                }
            }

            if (parameters.ContainsKey("NewProjectSize"))
            {
                parameters.TryGetValue("NewProjectSize", out var newProjectSizeValue);
                var newProjectSize = (NewProjectSize)newProjectSizeValue!;
                // A requested size wins over everything else. The project is built at that size
                // and the method returns, skipping the document, counter and finish steps below.
                InitializeNewProject(newProjectSize.WidthInMm, newProjectSize.HeightInMm);
                return;
            }

            if (parameters.ContainsKey("CraftingDocument"))
            {
                // A passed document replaces the current one. Otherwise the current document is
                // reset to an empty one of the captured canvas size.
                CraftingDocument = (CraftingDocumentNS.CraftingDocument)parameters["CraftingDocument"];
            }
            else
            {
                CraftingDocument.SetupEmptyDocument(canvasWidth, canvasHeight);
            }

            // The canvas takes its size from the document, which may differ from the size read at
            // the start.
            SvgCanvasWidth = CraftingDocument.WidthInMm;
            SvgCanvasHeight = CraftingDocument.HeightInMm;
            // Both counters are bumped so anything bound to them sees a change.
            SvgElementCounter++;
            SelectedSvgElementCounter++;
            InitializeFinish();
            _navigationParameters.Remove("NewProjectSize");
        }
        catch (Exception)
        {
        }
    }
}
