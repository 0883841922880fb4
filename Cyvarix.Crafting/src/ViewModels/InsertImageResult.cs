using SkiaSharp;
using System.Text;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>
/// What the insert image/PDF wizard hands to the canvas: the file, the prepared image, the chosen option,
/// the border settings and, for a PDF, the converted SVG of every page with the chosen 1-based page numbers.
/// </summary>
public class InsertImageResult
{
    public string FileName { get; set; }
    public InsertImageFileType Type { get; set; }
    public string FilePath { get; set; }
    public byte[] FileResult { get; set; }
    public SKImage Image { get; set; }
    public SelectedInsertImageEnum InsertImage { get; set; }
    public SelectedInsertPDFEnum InsertPDFImage { get; set; }
    public CraftingMachineCanvasPageViewModel.CraftingBorderSettings BorderSettings { get; set; }
    public List<StringBuilder> SVGElements { get; set; }
    public List<int> PageNumbers { get; set; }
}
