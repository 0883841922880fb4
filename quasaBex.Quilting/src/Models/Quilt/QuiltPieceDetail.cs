/*
 * Describes one quilt piece for data binding: three flags raise change notifications, while the
 * dimensions, stitching instruction, patches and area type are plain properties that raise none.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.Quilting.Models.SendToCrafting;

namespace quasaBex.Quilting.Models.Quilt;

public partial class QuiltPieceDetail : ObservableObject
{
    /// <summary>
    /// The toolkit source generator turns this field into a public IsNotFitOnMat property; set that
    /// property rather than the field, or no notification is raised.
    /// </summary>
    [ObservableProperty]
    bool _isNotFitOnMat;

    [ObservableProperty]
    bool _isChecked;

    [ObservableProperty]
    bool _isSubSectionVisible;

    public StitchingInstruction StitchingInstruction { get; set; }
    public int BlockInstace { get; set; }
    public double BlockHeight { get; set; }
    public double BlockWidth { get; set; }
    public List<QuiltPatches> Patches { get; set; }
    public QuiltAreaItemType QuiltAreaType { get; set; }
}
