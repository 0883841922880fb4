using CraftingDocumentNS;
using CraftingDocumentNS.ImageAlgorithms;
using SkiaSharp;
using Doc = CraftingDocumentNS.CraftingDocument;

namespace quaviZo.Tests.CraftingDocument;

public class DocumentJobTests
{
    /// <summary>A 300 x 300 mm document holding one red cut path per path data, opened from ccm text.</summary>
    internal static ICraftingDocument NewDoc(params string[] paths)
    {
        var doc = Doc.Create();
        // Each path gets the same red fill and material colour, in the 300 x 300 mm document that
        // Ccm builds.
        doc.OpenCCM(Ccm(string.Concat(paths.Select(p => $"<path d='{p}' fill='#ff0000' material-color='#ff0000'/>"))));
        return doc;
    }

    internal static Stream Ccm(string body, string version = "1.0") =>
        new MemoryStream(System.Text.Encoding.UTF8.GetBytes($"<ccm version='{version}' width='300mm' height='300mm'>{body}</ccm>"));

    internal static SKRect Bounds(ICraftingDocumentElement e) => e.getElementBounds().Value;

    [Fact]
    public void EditGroupWeldAlignDistributeUndoRedo()
    {
        var doc = NewDoc("M0,0 L10,0 L10,10 L0,10 Z", "M50,12 L60,12 L60,22 L50,22 Z", "M100,40 L120,40 L120,50 L100,50 Z");
        Assert.Equal(3, doc.RootElement.Children.Count());

        // align left, then distribute vertically: equal gaps of 10 between the three
        doc.SetSelectedAll();
        Assert.True(doc.CanAlign());
        doc.AlignLeft();
        Assert.All(doc.RootElement.Children, e => Assert.Equal(0, Bounds(e).Left, 3));
        // Tops 0 to 40 with bottom 50 and three heights of 10 leave (50 - 30) / 2 = 10 per gap, so
        // the tops are 0, 20, 40.
        doc.DistributeVertically();
        var tops = doc.RootElement.Children.Select(e => Bounds(e).Top).ToArray();
        Assert.Equal(new float[] { 0, 20, 40 }, tops);

        // group with undo, then undo and redo
        var undo = doc.MakeAddPreUndoFunction();
        doc.CloneElementsBeforeMutation();
        Assert.True(doc.Group(false));
        undo();
        Assert.Single(doc.RootElement.Children);
        Assert.True(doc.ApplyUndo());
        Assert.Equal(3, doc.RootElement.Children.Count());
        Assert.True(doc.ApplyRedo());
        Assert.Single(doc.RootElement.Children);

        doc.SetSelectedAll();
        Assert.True(doc.Ungroup());
        Assert.Equal(3, doc.RootElement.Children.Count());

        // weld two overlapping squares into one path
        var w = NewDoc("M0,0 L10,0 L10,10 L0,10 Z", "M5,5 L15,5 L15,15 L5,15 Z");
        w.SetSelectedAll();
        Assert.True(w.CanWeldSelectedPaths());
        Assert.True(w.WeldSelectedPaths());
        var welded = w.Elements.OfType<ICraftingDocumentPathElement>().Single();
        // The union of 0..10 and 5..15 gives one outline spanning 0..15.
        Assert.Equal(new SKRect(0, 0, 15, 15), Bounds((ICraftingDocumentElement)welded));

        // combine keeps both outlines in one path element
        var c = NewDoc("M0,0 L10,0 L10,10 L0,10 Z", "M20,0 L30,0 L30,10 L20,10 Z");
        c.SetSelectedAll();
        Assert.True(c.CombineSelectedPaths());
        var combined = c.Elements.OfType<ICraftingDocumentPathElement>().Single();
        // Combining keeps two subpaths in one element.
        Assert.Equal(2, SKPath.ParseSvgPathData(combined.SvgPathData).Contours());
    }

    [Fact]
    public void UncombineKeepsASubpathAfterARelativeMoveInPlace()
    {
        // after the close the pen is back at 10,10: the second square starts at 30,10
        var doc = NewDoc("M10,10 L20,10 L20,20 Z m20,0 10,0 0,10 z");
        doc.SetSelectedAll();
        Assert.True(doc.Uncombine());
        Assert.Equal(new[] { new SKRect(10, 10, 20, 20), new SKRect(30, 10, 40, 20) }, doc.Elements.Select(Bounds).OrderBy(r => r.Left));
        // Each part now has a single outline, so there is nothing left to uncombine.
        Assert.False(doc.CanUncombine());
    }

    [Fact]
    public void SaveCcmAndOpenAgain_NewerVersionFails()
    {
        var doc = NewDoc("M0,0 L10,0 L10,10 L0,10 Z", "M20,0 L40,0 L40,5 L20,5 Z");
        doc.SetSelectedAll();
        doc.Group(true);
        var ms = new MemoryStream();
        doc.SaveCCM(ms);
        var bytes = ms.ToArray();

        var back = Doc.Create();
        back.OpenCCM(new MemoryStream(bytes));
        Assert.Equal((300f, 300f), (back.WidthInMm, back.HeightInMm));
        Assert.Equal(doc.Elements.Select(e => e.ElementType()), back.Elements.Select(e => e.ElementType()));
        Assert.Equal(doc.Elements.Select(Bounds), back.Elements.Select(Bounds));
        // Saving embeds a PNG thumbnail no larger than 256 px per side.
        var thumb = CcmThumbnailHelper.ExtractPngThumbnailFromCcmStream(new MemoryStream(bytes)).Value;
        Assert.True(thumb.pixelWidthT is > 0 and <= 256 && thumb.pixelHeightT is > 0 and <= 256);
        Assert.Equal(thumb.pixelWidthT, SKBitmap.Decode(thumb.imageBytesPng).Width);

        // A newer file version fails with its own cause instead of being read.
        var ex = Assert.Throws<CraftingDocumentOpenSaveException>(() => back.OpenCCM(Ccm("", "2.0")));
        Assert.Equal(CraftingDocumentOpenSaveException.ECause.newerVersion, ex.Cause);
        Assert.Single(back.RootElement.Children); // the failed open left the document as it was
    }

    class UstarValidator : DrawingFileDetection.ITarValidator
    {
        /// <summary>
        /// The POSIX ustar magic sits at byte 257 of a tar header, so fewer than 263 bytes cannot
        /// be tar.
        /// </summary>
        public bool IsTarFormat(Stream s) { var b = new byte[263]; return s.Read(b, 0, 263) == 263 && System.Text.Encoding.ASCII.GetString(b, 257, 5) == "ustar"; }
    }

    [Fact]
    public void DetectFormat()
    {
        Stream Text(string t) => new MemoryStream(System.Text.Encoding.UTF8.GetBytes(t));
        // Two 512-byte blocks, zero except for the ustar magic.
        var tar = new byte[1024];
        System.Text.Encoding.ASCII.GetBytes("ustar").CopyTo(tar, 257);
        // A ccm is detected as ccm even when a tar validator is given.
        Assert.Equal(EVectorFormat.ccm, DrawingFileDetection.DetectVectorFormat(Ccm(""), new UstarValidator()));
        Assert.Equal(EVectorFormat.svg, DrawingFileDetection.DetectVectorFormat(Text("<?xml version='1.0'?><svg/>"), null));
        // A tar stream is detected as eccm.
        Assert.Equal(EVectorFormat.eccm, DrawingFileDetection.DetectVectorFormat(new MemoryStream(tar), new UstarValidator()));
        Assert.Equal(EVectorFormat.none, DrawingFileDetection.DetectVectorFormat(Text("hello"), new UstarValidator()));
    }

    /// <summary>
    /// One unit is 1 mm (100 mm over a viewBox 100 wide). The shapes span x 0 to 70.
    /// </summary>
    internal const string Svg = "<svg xmlns='http://www.w3.org/2000/svg' width='100mm' height='50mm' viewBox='0 0 100 50'>" +
        "<path d='M0,0 L10,0 L10,10 Z' fill='#00ff00'/><rect x='20' y='0' width='10' height='10' fill='#00ff00'/>" +
        "<ellipse cx='45' cy='5' rx='5' ry='3' fill='#00ff00'/><polygon points='60,0 70,0 65,8' fill='#00ff00'/></svg>";

    [Fact]
    public void ImportSvgAndConvertToCuttingPaths()
    {
        var doc = Doc.Create();
        doc.SetupEmptyDocument(300, 300);
        doc.InsertSVG(Svg, "shapes", null);
        var svg = Assert.IsType<EmbeddedSvgElement>(doc.Elements.Single(e => e is EmbeddedSvgElement));
        Assert.Equal(70, Bounds(svg).Width, 0); // drawn part: x 0..70

        // Each of the four SVG shapes becomes its own cut path, and the embedded SVG is removed.
        Assert.Equal(ExtractPathsStatus.ok, doc.ConvertSelectedEmbeddedSvgsToCuttingPaths());
        var paths = doc.Elements.OfType<ICraftingDocumentPathElement>().ToList();
        Assert.Equal(4, paths.Count);
        Assert.All(paths, p => Assert.Equal(CraftingPathType.cut, p.PathType));
        Assert.DoesNotContain(doc.Elements, e => e is EmbeddedSvgElement);
        // the ellipse keeps its 10 x 6 size
        Assert.Contains(paths, p => Math.Abs(Bounds((ICraftingDocumentElement)p).Width - 10) < 0.1 && Math.Abs(Bounds((ICraftingDocumentElement)p).Height - 6) < 0.1);
    }

    /// <summary>A PNG of white background with a red square in the middle.</summary>
    internal static byte[] Png(int size = 96, int square = 48)
    {
        using var bmp = new SKBitmap(size, size);
        using (var c = new SKCanvas(bmp))
        {
            c.Clear(SKColors.White);
            // With the defaults, o = (96 - 48) / 2 = 24, so the red square covers pixels 24 to 72.
            int o = (size - square) / 2;
            c.DrawRect(o, o, square, square, new SKPaint { Color = SKColors.Red });
        }
        return bmp.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    [Fact]
    public void InsertImage_TraceBorder_RemoveBackground()
    {
        var doc = Doc.Create();
        doc.SetupEmptyDocument(300, 300);
        doc.InsertPngOrJpg(new MemoryStream(Png()), "photo");
        var img = Assert.IsType<RasterImageElement>(doc.Elements.Single(e => e is RasterImageElement));
        Assert.Equal(("photo", 96, 96), (img.Parent.Name, img.WidthPx, img.HeightPx));
        Assert.Equal(25.4f, Bounds(img).Width, 2); // 96 px at 96 DPI

        // background removal: the white around the square goes transparent
        SKImage cleaned = null;
        RemoveBackgroundFilter.Process(img.Image, (255, 255, 255), 1, false, 30, r => cleaned = r);
        using var px = SKBitmap.FromImage(cleaned);
        // A corner pixel is now transparent and the square's centre stays red.
        Assert.Equal(0, px.GetPixel(2, 2).Alpha);
        Assert.Equal(SKColors.Red, px.GetPixel(48, 48));

        // trace the opaque part of the cleaned image into one cut outline
        var bits = Enumerable.Range(0, px.Width * px.Height).Select(i => (byte)(px.GetPixel(i % px.Width, i / px.Width).Alpha > 127 ? 1 : 0)).ToArray();
        // A pixel counts as 1 when its alpha is above 127.
        var traced = new BorderTracerAlgorithm().Convert01BitmapToPathEdges(bits, px.Width, px.Height, 1);
        var outline = Assert.Single(traced);
        // The outline follows the square's pixel edges from 24 to 72.
        Assert.Equal("M24,24 L72,24 L72,72 L24,72 Z", outline.d);

        // the whole document route: trace a border around the selected image with a margin
        var border = new CraftingBorderAlgorithm { Document = doc, AddBorderMarginInMm = 2, MaterialColorAsHexString = "#00ff00" };
        doc.SetSelectedAll();
        Assert.True(border.CreateBorder(_ => { }));
        var cut = Assert.Single(doc.Elements.OfType<ICraftingDocumentPathElement>());
        var b = Bounds((ICraftingDocumentElement)cut);
        // A 2 mm margin on both sides widens the border by about 4 mm.
        Assert.True(b.Width > Bounds(img).Width + 3.5 && b.Width < Bounds(img).Width + 4.5, $"{b}");
    }

    [Fact]
    public void MultiplyAndLayoutForCutting()
    {
        var doc = NewDoc("M50,50 L60,50 L60,60 L50,60 Z");
        doc.SetSelectedAll();
        doc.MultiplyProperties = new MultiplyProperties { MultiplyEnabled = true, MultiplySelectionState = MultiplySelectionEnum.Horizontal, HorizontalRepeats = 2, HorizontalSize = 5 };
        doc.UpdateSize(10, 10);
        Assert.True(doc.SetSelectedForMultiply());
        Assert.True(doc.ApplyMultiply());
        // Each copy steps by the 10 width plus the 5 gap: 50, 65, 80.
        Assert.Equal(new float[] { 50, 65, 80 }, doc.Elements.Where(e => e.IsLeafNode()).Select(e => Bounds(e).Left).OrderBy(x => x));

        // mirrored across the 300 mm mat for reverse cutting, or moved to its top left margins
        var one = NewDoc("M50,50 L60,50 L60,60 L50,60 Z");
        // Mirrored across the 300 mm width, the square's left edge becomes 300 - 60 = 240.
        one.ApplyLayoutForCutting(false, true, false, 300, 300, true, Colors.Red, null);
        Assert.Equal(240, Bounds(one.Elements.Single()).Left, 0.1);
        one.ApplyLayoutForCutting(false, false, true, 300, 300, true, Colors.Red, null);
        // The values are truncated to whole mm.
        Assert.Equal((4, 6), ((int)Bounds(one.Elements.Single()).Left, (int)Bounds(one.Elements.Single()).Top));

        // a print and a cut of one colour move to the top left as one block
        (float, float) Gap(bool toTopLeft)
        {
            var both = Doc.Create();
            // A print path and a cut path in the same colour.
            both.OpenCCM(Ccm("<path d='M50,50 L60,50 L60,60 Z' crafting-type='print' material-color='#ff0000'/><path d='M80,70 L90,70 L90,80 Z' material-color='#ff0000'/>"));
            both.ApplyLayoutForCuttingWithRearrange(false, false, toTopLeft, 300, 300, true, Colors.Red, null);
            var (print, cut) = (Bounds(both.Elements.First()), Bounds(both.Elements.Last()));
            return (cut.Left - print.Left, cut.Top - print.Top);
        }
        // Moving to the top left must keep the offset between print and cut unchanged.
        Assert.Equal(Gap(false), Gap(true));
    }

    [Fact]
    public void PltForCutter()
    {
        var doc = NewDoc("M10,20 L20,20 L20,25 Z");
        var pltParams = new PltParameters { Force = 80, Velocity = 5, Head = 1, HeadToolType = 2 };
        // At 40 units per mm with y first, the point 10,20 becomes 800,400.
        var plt = PltGenerator.CreatePlt(doc, new CraftingParameters(), pltParams).PltCommands;
        // T carries Head, HeadToolType, Velocity and Force in that order.
        Assert.StartsWith(";IN;T1,2,5,80;", plt);
        Assert.EndsWith("U0,0 @;", plt);
        // 40 units per mm, y first: the pen goes up to (10,20) and draws to (20,20), (20,25) and back
        Assert.Contains("U800,400 D800,400 D800,800 D1000,800 D800,400 U0,0", plt);

        // With the 4000 height hint, y = 4000 - 20 * 40 = 3200 and x = 10 * 40 = 400. The point
        // 20,25 gives 800,3000.
        var hpgl = PltGenerator.CreatePlt(doc, new CraftingParameters(), pltParams, EPltMode.hpgl, 4000).PltCommands;
        Assert.Equal(";IN;PU400,3200;PD400,3200,800,3200,800,3000,400,3200;", hpgl); // y counts up from the height hint
    }

    class DefaultFont : ICraftingLetteringHelper
    {
        /// <summary>
        /// Every family maps to the default typeface, so lettering works without the app's fonts.
        /// </summary>
        public SKTypeface TypefaceFromFamilyName(string family, string style) => SKTypeface.Default;
    }

    [Fact]
    public void LetteringTurnsIntoPaths()
    {
        var doc = Doc.Create();
        doc.SetupEmptyDocument(300, 300);
        doc.SetCraftingLetteringHelper(new DefaultFont());
        var props = new LetteringProperties { SizeInMm = 20, LineHeight = 1, Alignment = LetteringAlignment.left };
        doc.AddLettering("Hi", props, new PathProperties(), new CraftingDocumentRGB { r = 255 });
        var lettering = Assert.Single(doc.Elements.OfType<ICraftingDocumentLetteringElement>());
        // "Hi" gives one path per letter.
        Assert.Equal(2, lettering.GetLetteringPaths().Count());

        Assert.True(doc.ConvertLetteringToPaths());
        Assert.Empty(doc.Elements.OfType<ICraftingDocumentLetteringElement>());
        var letters = doc.Elements.OfType<ICraftingDocumentPathElement>().Cast<ICraftingDocumentElement>().ToList();
        Assert.Equal(2, letters.Count);
        Assert.True(Bounds(letters[0]).Right <= Bounds(letters[1]).Left + 0.01f, "H stands left of i");
        // A 20 mm size gives letters between 10 and 20 high.
        Assert.InRange(Bounds(letters[0]).Height, 10, 20);
    }
}

static class PathExt
{
    /// <summary>
    /// Counts the subpaths, one for each Move verb.
    /// </summary>
    public static int Contours(this SKPath p)
    {
        using var it = p.CreateRawIterator();
        var pts = new SKPoint[4];
        int n = 0;
        SKPathVerb v;
        while ((v = it.Next(pts)) != SKPathVerb.Done) if (v == SKPathVerb.Move) n++;
        return n;
    }
}
