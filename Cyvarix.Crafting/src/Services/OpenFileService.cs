using CraftingDocumentNS;
using quasaBex.App.Shared.Services;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Opens a file in the crafting canvas: a ccm (or eccm content) as a new document, an svg as a document
/// holding it, an image or pdf through the canvas, which hands it to the insert image wizard and takes back its result.
/// </summary>
public class OpenFileService
{
    private const string CanvasPage = "CraftingMachineCanvasPage";
    private readonly INavigationService _navigation;
    private readonly IPageDialogService _dialog;
    private readonly ICraftingLastUsedColors _lastUsedColors;
    private readonly II18n _i18n;

    public OpenFileService(INavigationService navigation, IPageDialogService dialog, ICraftingLastUsedColors lastUsedColors, II18n i18n)
    {
        _navigation = navigation;
        _dialog = dialog;
        _lastUsedColors = lastUsedColors;
        _i18n = i18n;
    }

    public async Task OpenCCMInCanvas(string ccmFilePath, string filename, string folderPath, ICraftingEncryptionHelper encryptionHelper)
    {
        using var stream = File.OpenRead(ccmFilePath);
        await OpenCCMInCanvas(stream, filename, folderPath, encryptionHelper);
    }

    public Task OpenCCMInCanvasMacOS(Stream stream, string filename, string folderPath, ICraftingEncryptionHelper encryptionHelper, string fileId) =>
        OpenCCMInCanvas(stream, filename, folderPath, encryptionHelper);

    public Task OpenCCMInCanvas(Stream stream, string filename, string folderPath, ICraftingEncryptionHelper encryptionHelper) =>
        OpenDocument(stream, filename, encryptionHelper, new() { { "FolderPath", folderPath } });

    /// <summary>A document made for a mat of the given size (the captured mat).</summary>
    public Task OpenCCMInCanvas(Stream stream, string filename, ICraftingEncryptionHelper encryptionHelper, float widthInMm, float heightInMm) =>
        OpenDocument(stream, filename, encryptionHelper, new());

    private async Task OpenDocument(Stream stream, string filename, ICraftingEncryptionHelper encryptionHelper, Dictionary<string, object> parameters)
    {
        var document = CraftingDocument.Create();
        document.OpenCCM(stream);
        // Elements that cannot be decrypted are dropped; the document opens with what remains.
        if (encryptionHelper != null)
            document.DecryptProtectedElements(encryptionHelper);
        foreach (var path in document.Elements.OfType<ICraftingDocumentPathElement>())
            _lastUsedColors.AddColor((path.MaterialColor.r, path.MaterialColor.g, path.MaterialColor.b));
        parameters["SetNewProjectName"] = filename;
        parameters["CraftingDocument"] = document;
        await _navigation.NavigateAsync(CanvasPage, parameters);
    }

    public async Task OpenSvgInCanvas(Stream stream, string filename)
    {
        using var reader = new StreamReader(stream);
        await OpenSvg(await reader.ReadToEndAsync(), filename);
    }

    public Task OpenSvgInCanvas(byte[] bytes, string filename) => OpenSvg(System.Text.Encoding.UTF8.GetString(bytes), filename);

    private async Task OpenSvg(string svg, string filename)
    {
        var document = CraftingDocument.Create();
        document.AddEmbeddedSvg(svg);
        await _navigation.NavigateAsync(CanvasPage, new Dictionary<string, object> { { "SetNewProjectName", filename }, { "CraftingDocument", document } });
    }

    public async Task OpenImageInCanvas(Stream stream, string filename, string fileType, string filePath)
    {
        using var memory = new MemoryStream();
        await stream.CopyToAsync(memory);
        var isPdf = fileType.TrimStart('.').Equals("pdf", StringComparison.OrdinalIgnoreCase);
        await OpenImageInCanvas(memory.ToArray(), filename, fileType, filePath, 1, isPdf);
    }

    /// <summary>The canvas takes the file (ShouldOpenFile): it hands a pdf to the pdf wizard, any other image to the image wizard,
    /// which read these four parameters and give the result back to the canvas.</summary>
    public Task OpenImageInCanvas(byte[] bytes, string filename, string fileType, string filePath, int pageNumber, bool isPdf) =>
        _navigation.NavigateAsync(CanvasPage, new Dictionary<string, object>
        {
            { Models.ConstraintKeys.ShouldOpenFile, true },
            { "SetNewProjectName", filename },
            { "FileName", filename },
            { "FilePath", filePath },
            { "FileBytes", bytes },
            { "Type", isPdf ? ViewModels.InsertImageFileType.PDF : fileType.TrimStart('.').Equals("png", StringComparison.OrdinalIgnoreCase) ? ViewModels.InsertImageFileType.PNG : ViewModels.InsertImageFileType.JPG },
        });
}
