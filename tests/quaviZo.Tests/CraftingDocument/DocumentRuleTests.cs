using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using SkiaSharp;
using static quaviZo.Tests.CraftingDocument.DocumentJobTests;
using Doc = CraftingDocumentNS.CraftingDocument;

namespace quaviZo.Tests.CraftingDocument;

public class DocumentRuleTests
{
    const string Square = "M0,0 L10,0 L10,10 L0,10 Z";

    // Bounds and transforms: a group's matrix applies to its children, and a document-space move
    // of a child under a scaled group still moves it by that much on the page.
    [Theory]
    [InlineData("1 0 0 1 0 0", 0, 0, 10, 10)]
    [InlineData("2 0 0 2 10 5", 10, 5, 30, 25)]
    [InlineData("0 1 -1 0 0 0", -10, 0, 0, 10)]
    public void GroupTransformAppliesToChildBounds(string matrix, float l, float t, float r, float b)
    {
        var doc = Doc.Create();
        doc.OpenCCM(Ccm($"<g transform='matrix({matrix})'><path d='{Square}' fill='#ff0000'/></g>"));
        var leaf = doc.Elements.Single(e => e.IsLeafNode());
        Assert.Equal(new SKRect(l, t, r, b), Bounds(leaf));

        leaf.TranslateElement(5, -3);
        Assert.Equal(new SKRect(l + 5, t - 3, r + 5, b - 3), Bounds(leaf));
        Assert.Equal(new SKRect(l + 5, t - 3, r + 5, b - 3), doc.Elements.CalculateTotalTransformedBounds());
    }

    // A bad file is refused with the document's own exception and leaves the document as it was.
    [Theory]
    [InlineData("not xml")]
    [InlineData("<svg/>")]
    [InlineData("<ccm version='1.0' width='30' height='30mm'/>")]
    [InlineData("<ccm version='x' width='30mm' height='30mm'/>")]
    [InlineData("<ccm version='1.0' width='30mm' height='30mm'><circle/></ccm>")]
    [InlineData("<ccm version='1.0' width='30mm' height='30mm'><path d='Q'/></ccm>")]
    [InlineData("<ccm version='1.0' width='30mm' height='30mm'><image width='1' height='1' xlink:href='data:image/png;base64,AAAA' xmlns:xlink='http://www.w3.org/1999/xlink'/></ccm>")]
    public void OpenCcmRejectsBadFiles(string text)
    {
        var doc = NewDoc(Square);
        var ex = Assert.Throws<CraftingDocumentOpenSaveException>(() => doc.OpenCCM(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text))));
        Assert.Null(ex.Cause);
        Assert.Single(doc.Elements);
        Assert.Equal(300, doc.WidthInMm);
    }

    [Fact]
    public void RasterImageSurvivesCcmRoundTrip()
    {
        var doc = Doc.Create();
        doc.SetupEmptyDocument(300, 300);
        doc.InsertPngOrJpg(new MemoryStream(Png(40, 20)), "logo");
        var img = (RasterImageElement)doc.Elements.Single(e => e is RasterImageElement);
        img.ContainedUsage = CraftingUsage.guide;
        img.Opacity = 0.5f;

        var back = Doc.Create();
        back.OpenCCM(doc.SaveCCM());
        var img2 = Assert.IsType<RasterImageElement>(back.Elements.Single(e => e is RasterImageElement));
        Assert.Equal((img.ImageData, 40, CraftingUsage.guide, 0.5f), (img2.ImageData, img2.WidthPx, img2.ContainedUsage, img2.Opacity));
        Assert.Equal(Bounds(img), Bounds(img2));
        Assert.Equal(CraftingElementType.image, img2.ElementType());
        Assert.Null(RasterImageElement.CreateFromImageFileBytes(System.Text.Encoding.ASCII.GetBytes("GIF89a")));
    }

    [Fact]
    public void SvgInsertedWithoutDpiKeepsItsSizeThroughCcm()
    {
        var doc = Doc.Create();
        doc.SetupEmptyDocument(300, 300);
        doc.InsertSVG("<svg xmlns='http://www.w3.org/2000/svg' width='100%' height='100%' viewBox='0 0 96 48'><rect width='96' height='48'/></svg>", "box", null);
        var back = Doc.Create();
        back.OpenCCM(doc.SaveCCM());
        Assert.Equal(Bounds(doc.Elements.Single(e => e is EmbeddedSvgElement)), Bounds(back.Elements.Single(e => e is EmbeddedSvgElement)));
    }

    // Selection: hidden or locked elements drop out of the selection, a group counts as selected
    // only when all its leaves are, and grouping needs two top-most elements.
    [Fact]
    public void SelectionRules()
    {
        var doc = NewDoc(Square, "M20,0 L30,0 L30,10 Z", "M40,0 L50,0 L50,10 Z");
        var (a, b, c) = (doc.RootElement.Children.ElementAt(0), doc.RootElement.Children.ElementAt(1), doc.RootElement.Children.ElementAt(2));
        Assert.True(doc.SelectByRectangle((-1, -1, 31, 11), false));
        Assert.Equal(new[] { a, b }, doc.SelectedObjects);
        Assert.True(doc.CanGroup());
        doc.Group(false);
        var group = doc.RootElement.Children.First();
        Assert.Equal(new[] { group, c }, doc.RootElement.Children);
        Assert.False(doc.CanGroup()); // one whole group alone
        Assert.True(doc.CanUngroup());

        a.IsSelected = false;
        doc.SetSelectedElement(c, false);
        Assert.Equal(new[] { c }, doc.SelectedObjects);
        c.IsLocked = true;
        Assert.False(c.IsSelected);
        c.IsSelected = true;
        Assert.Empty(doc.SelectedObjects);
    }

    [Fact]
    public void PasteOfSeveralElementsInsertsAndSelectsThemAll()
    {
        var doc = NewDoc(Square);
        var text = NewDoc("M100,100 L110,100 L110,110 Z", "M120,100 L130,100 L130,110 Z").SaveCCM();
        Assert.Equal(PasteResult.successGroup, doc.Paste(text, null));
        Assert.Equal(3, doc.RootElement.Children.Count());
        Assert.Equal(2, doc.SelectedObjects.Count());
        Assert.Equal(new SKRect(100, 100, 130, 110), doc.SelectedObjects.CalculateTotalTransformedBounds());
        Assert.Equal(PasteResult.error_opening, doc.Paste("nonsense", null));
    }

    // A border of several traced pieces goes in whole at the given index.
    [Fact]
    public void InsertBorderInsertsEveryElementAtTheIndex()
    {
        var doc = NewDoc(Square);
        var pieces = NewDoc("M100,100 L110,100 L110,110 Z", "M120,100 L130,100 L130,110 Z").RootElement.Children.ToArray();
        doc.InsertBorder(pieces, (150, 150), 0);
        Assert.Equal(3, doc.RootElement.Children.Count());
        Assert.Equal(new SKRect(100, 100, 130, 110), doc.RootElement.Children.Take(2).SelectMany(e => e.Enumerate()).CalculateTotalTransformedBounds());
    }

    // Moving the last element after, or the first before, leaves the order as it is.
    [Fact]
    public void MoveElementsPastEitherEndKeepsTheOrder()
    {
        var doc = NewDoc(Square, "M20,0 L30,0 L30,10 Z");
        var children = doc.RootElement.Children.ToArray();
        doc.SetSelectedElement(children[1], false);
        doc.MoveElements(InsertPosition.after);
        doc.SetSelectedElement(children[0], false);
        doc.MoveElements(InsertPosition.before);
        Assert.Equal(children, doc.RootElement.Children);
        doc.MoveElements(InsertPosition.after);
        Assert.Equal(children.Reverse(), doc.RootElement.Children);
    }

    // Distribute leaves equal gaps between neighbouring elements, whatever their widths and order.
    [Theory]
    [InlineData(12, 10)]
    [InlineData(70, 30)]
    public void DistributeHorizontallyEvensTheGaps(float left, float width)
    {
        var doc = NewDoc(Square, $"M{left},0 L{left + width},0 L{left + width},5 Z", "M55,0 L65,0 L65,10 Z");
        doc.SetSelectedAll();
        doc.DistributeHorizontally();
        var b = doc.RootElement.Children.Select(Bounds).OrderBy(r => r.Left).ToArray();
        Assert.Equal(b[1].Left - b[0].Right, b[2].Left - b[1].Right, 3);
        Assert.Equal((0, 10), (b[0].Left, b[0].Width)); // the outer ones stay
    }

    // Border tracing: outer outlines only at depth 1, holes at depth 2, pixels touching only at a
    // corner keep separate outlines.
    [Theory]
    [InlineData(1, new[] { "M1,1 L6,1 L6,6 L1,6 Z" })]
    [InlineData(int.MaxValue, new[] { "M1,1 L6,1 L6,6 L1,6 Z", "M2,2 L2,5 L5,5 L5,2 Z", "M3,3 L4,3 L4,4 L3,4 Z" })]
    public void TraceRingWithIsland(int maxDepth, string[] expected)
    {
        // 7x7: a 5x5 ring (x,y 1..5) with a 3x3 hole and one pixel island in the middle
        var bits = new byte[49];
        for (int y = 1; y <= 5; y++) for (int x = 1; x <= 5; x++) bits[x + y * 7] = (byte)(x is 1 or 5 || y is 1 or 5 ? 1 : 0);
        bits[3 + 3 * 7] = 1;
        var result = new BorderTracerAlgorithm().Convert01BitmapToPathEdges(bits, 7, 7, maxDepth);
        Assert.Equal(expected.OrderBy(x => x), result.Select(r => r.d).OrderBy(x => x));
        Assert.All(result, r => Assert.Equal(r.points[0][0], r.points[0][^1]));
    }

    [Fact]
    public void TraceDiagonalPixelsAndEmptyBitmap()
    {
        var result = new BorderTracerAlgorithm().Convert01BitmapToPathEdges(new byte[] { 1, 0, 0, 1 }, 2, 2, 1);
        Assert.Equal(new[] { "M0,0 L1,0 L1,1 L0,1 Z", "M1,1 L2,1 L2,2 L1,2 Z" }, result.Select(r => r.d));
        Assert.Empty(new BorderTracerAlgorithm().Convert01BitmapToPathEdges(new byte[4], 2, 2, 1));
    }

    // PLT takes only the paths the crafting parameters accept.
    [Theory]
    [InlineData(null, "#ff0000", 2)]
    [InlineData(new[] { CraftingPathType.score }, null, 1)]
    [InlineData(null, "#00ff00", 0)]
    public void PltFiltersPathsByTypeAndMaterial(CraftingPathType[] types, string material, int expectedPaths)
    {
        var doc = Doc.Create();
        doc.OpenCCM(Ccm($"<path d='{Square}' material-color='#ff0000'/><path d='M20,0 L30,0' material-color='#ff0000' crafting-type='score'/>"));
        var crafting = new CraftingParameters { PathTypes = types, MaterialColor = material == null ? null : CraftingDocumentRGB.FromHex(material) };
        var plt = PltGenerator.CreatePlt(doc, crafting, new PltParameters()).PltCommands;
        Assert.Equal(expectedPaths, System.Text.RegularExpressions.Regex.Matches(plt, @"U-?\d+,-?\d+").Count - 1); // less the final U0,0
    }

    // A cut path before a perforated one is still cut with the blade tip compensation.
    [Fact]
    public void PltCompensatesACutPathFollowedByAPerforatedOne()
    {
        string Plt(string body)
        {
            var doc = Doc.Create();
            doc.OpenCCM(Ccm(body));
            return PltGenerator.CreatePlt(doc, new CraftingParameters(), new PltParameters { BladeTipOffsetInMM = 0.5f }).PltCommands;
        }
        var square = Plt($"<path d='{Square}'/>");
        var withPerforated = Plt($"<path d='{Square}'/><path d='M20,0 L30,0' crafting-type='perforated cut'/>");
        Assert.StartsWith(square[..square.LastIndexOf('U')], withPerforated);
    }

    // SVG colours: a three-digit hex is widened, and text that is not hex leaves the colour as it was.
    [Fact]
    public void PathColoursFromShortAndBadHex()
    {
        var doc = Doc.Create();
        doc.OpenCCM(Ccm($"<path d='{Square}' fill='#f80' stroke='#xyz'/>"));
        var path = Assert.IsAssignableFrom<ICraftingDocumentPathElement>(Assert.Single(doc.RootElement.Children));
        Assert.Equal(CraftingDocumentRGB.FromHex("#ff8800"), path.Fill);
        Assert.Null(path.Stroke);
    }

    // Arrange rotation: a shape as wide and as short upside down as it is now keeps its turn,
    // rather than ending rotated by 180 degrees.
    [Theory]
    [InlineData(Square)]
    [InlineData("M100,100 L120,100 L120,110 L100,110 Z")]
    [InlineData("M5.5,77.7 L23.4,77.7 L23.4,95.6 L5.5,95.6 Z")]
    public void RotateUntilOptimizeKeepsAShapeThatIsAlreadyBest(string path)
    {
        var doc = (Doc)NewDoc(path);
        var leaf = doc.Elements.Single(e => e.IsLeafNode());
        var corner = new SKPoint(Bounds(leaf).Left, Bounds(leaf).Top);
        doc.RotateUntilOptimize(leaf);
        var moved = leaf.GetTotalMatrix().MapPoint(corner);
        Assert.Equal((corner.X, corner.Y), (MathF.Round(moved.X, 3), MathF.Round(moved.Y, 3)));
    }
}
