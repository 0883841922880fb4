/*
 * Builds outline borders around document elements. It rasterizes them into a thresholded 0/1
 * bitmap, can grow the filled area by a margin, and traces the bitmap back into SVG path outlines.
 * CreateBorder and CreateBorderPreview call CreateBitmapForBorder, pass its bytes to
 * BorderTracerAlgorithm, and insert one cut path per traced outline at the selected element's
 * index, placed with the bitmap's pixel-to-document matrix. The public fields and properties are
 * shared settings, Document above all, that must be set before either entry point runs.
 * RemoveBorder and ChangePathType edit the document's first element and its parent's child list
 * for the preview. The SVG and image variants repeat the bitmap pipeline for a single picture or
 * image.
 */
using CraftingDocumentNS;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace CraftingDocumentNS.ImageAlgorithms
{
  public class CraftingBorderAlgorithm
  {
    /// <summary>
    /// When true, CreateBorderPreview restyles the first document element through ChangePathType,
    /// with IsDrawPath choosing between capturematguide and guide.
    /// </summary>
    public bool IsSeamAllowance = false;
    public bool IsDrawPath = false;
    /// <summary>
    /// CreateBorderPreview and RemoveBorder put the first item of this sequence back as the first
    /// child of the last element's parent.
    /// </summary>
    public IEnumerable<ICraftingDocumentElement> ElementsCloneBorder;
    public string? MaterialColorAsHexString { get; set; }
    /// <summary>
    /// Amount by which the rasterized shape is grown before tracing; values up to 0.001 count as no
    /// margin.
    /// </summary>
    public double AddBorderMarginInMm { get; set; }
    public bool ExcludeHolesSwitch { get; set; }
    public bool IsAddBorderGroupedToggled { get; set; }
    public bool IsRoundCorner { get; set; }
    /// <summary>
    /// Must be set before CreateBorder, CreateBorderPreview or RemoveBorder, which call members on
    /// it directly and throw when it is null.
    /// </summary>
    public ICraftingDocument? Document { get; set; }

    /// <summary>
    /// Runs border creation on the current selection. It reports through Finish a tuple of the undo
    /// callback and a success flag, and returns the same flag.
    /// </summary>
    public bool CreateBorder(Action<(Action?,bool success)> Finish)
    {
      // Taken before any mutation below; it is passed to Finish on both the failure and the
      // success path.
      var PreUndoFunction = Document.MakeAddPreUndoFunction();

      var converting_elements = GetElements();
      // Computed on the source elements before new paths are inserted and selected. It is true
      // when some leaf is not a cut, guide or capturematguide path.
      bool SelectedElements_Is_AllCut = CheckIfAllSelectedElementsAreCutType(converting_elements);

      var bitmapdata = CreateBitmapForBorder(converting_elements , AddBorderMarginInMm, ExcludeHolesSwitch, IsRoundCorner);

      // Null comes back when the elements give no bounds; the document is left unchanged and
      // Finish still receives the undo callback.
      if (bitmapdata == null)
      {
        Finish((PreUndoFunction, false));
        return false;
      }


      var IsProtected = false;
      // Protection is read from the selection before the new paths exist, so it can be copied onto
      // the borders afterwards.
      if(Document.SelectedObjects.Where(x => x is ICraftingElementProtectable).Select(x => x as ICraftingElementProtectable).Where(x => x.IsProtected).ToArray().Count() >= 1)
          IsProtected = true;
      Document.CloneElementsBeforeMutation();
      // New borders go at the selected element's index among the root children, or at the front
      // when that lookup returns -1.
      var BeginPosition = Document.FindSelectedElementIndex(Document.RootElement.Children);
      if (BeginPosition == -1)
        BeginPosition = 0;
      var tracer = new BorderTracerAlgorithm();
      var bytes = bitmapdata.Value.bytes;
      var finalHeight = bitmapdata.Value.finalHeight;
      var finalWidth = bitmapdata.Value.finalWidth;
      var matrix = bitmapdata.Value.matrix;
      // Passes 1 when holes are excluded and int.MaxValue otherwise; each returned edge carries
      // SVG path data d in bitmap-pixel coordinates.
      var pathEdges = tracer.Convert01BitmapToPathEdges(bytes, finalWidth, finalHeight, ExcludeHolesSwitch ? 1 : int.MaxValue);
      var pathCount = pathEdges.Count();
      foreach (var p in pathEdges)
      {
        var ele = ElementFactory.CreateCutPathWithSvgPathData(p.d, CraftingDocumentRGB.FromHex(MaterialColorAsHexString));
        // Outlines whose width and height are both zero are not inserted.
        if(ele.getElementHeight() != 0 || ele.getElementWidth() != 0)
        {
          if (ele is ICraftingDocumentPathElement pathele)
          {
            // The result's matrix maps pixel coordinates back to document coordinates, so the
            // traced pixel path lands over the source elements.
            ele.Transform = matrix;

            // Every outline is inserted with the same BeginPosition and the document centre as its
            // second argument.
            Document.InsertBorder(new ICraftingDocumentElement[] { ele },
              (Document.WidthInMm / 2, Document.HeightInMm / 2),
              BeginPosition
              );
            
          }
        }
      }

      // One index per traced edge, starting at BeginPosition. With 3 edges and BeginPosition 2,
      // children 2, 3 and 4 are selected. Edges skipped for zero size still count here.
      var SelectIndexList = new List<int>();
      int Index_ = BeginPosition;
      for (int i = 0; i < pathCount; i++)
      {
        SelectIndexList.Add(Index_);
        Index_ += 1;
      }


      for (int i = 0; i < SelectIndexList.Count(); i++)
      {
        // ElementAtOrDefault yields null past the end of the list, so indices beyond the child
        // count are passed over.
        var _Object = Document.RootElement.Children?.ElementAtOrDefault(SelectIndexList[i]);
        if (_Object != null)
          _Object.IsSelected = true;
        // This runs inside the loop, so on each pass every selected protectable element is marked
        // protected, not only the one just selected.
        if (IsProtected)
        {
          var Objects = Document.SelectedObjects.Where(x => x is ICraftingElementProtectable).Select(x => x as ICraftingElementProtectable);
          foreach (var item in Objects)
          {
            item.IsProtected = true;
          }
        }
      }

      if (IsAddBorderGroupedToggled)
      {
        Document.Group(SelectedElements_Is_AllCut);
        // group上述的，然后按颜色分组
        if (SelectedElements_Is_AllCut)
        {
          // The first selected element's material colour is applied to all selected paths, so the
          // grouped borders share one colour.
          var ColorToGroup = Document.SelectedObjects.First().MaterialColor();
          Document.SetSelectedPathsMaterialColor(ColorToGroup);
        }

      }

      Finish((PreUndoFunction,true));
      return true;
    }

    /// <summary>
    /// Returns false at the first leaf whose usage is not printing; an input with no leaf elements
    /// yields true.
    /// </summary>
    private bool CheckIfAllSelectedElementsArePrintType(IEnumerable<ICraftingDocumentElement> elements)
    {
      var SelectedPaths_LeafElements = elements.Where(x => x != null && x is ICraftingElementLeaf).Select(x => x as ICraftingElementLeaf);

      foreach (var pathele in SelectedPaths_LeafElements)
      {
        if (pathele.Usage != CraftingUsage.printing)
          return false;
      }

      return true;
    }

    /// <summary>
    /// Leaves that are not path elements become null in the cast and so count as not cut. The
    /// method returns true as soon as one leaf is neither a cut, guide nor capturematguide path,
    /// and false when every leaf is such a path or there are no leaves. Example: a cut path plus an
    /// image leaf gives true; two cut paths give false.
    /// </summary>
    private bool CheckIfAllSelectedElementsAreCutType(IEnumerable<ICraftingDocumentElement> elements)
    {
      var SelectedPaths_LeafElements = elements.Where(x => x != null && x is ICraftingElementLeaf).Select(x => x as ICraftingDocumentPathElement);

      foreach (var pathele in SelectedPaths_LeafElements)
      {
        if (!(pathele != null && pathele.PathType == CraftingPathType.cut) &&
          !(pathele != null && pathele.PathType == CraftingPathType.guide) &&
          !(pathele != null && pathele.PathType == CraftingPathType.capturematguide))
          return true;
      }

      return false;
    }
    /// <summary>
    /// Builds preview borders from every document element rather than from the selection. It first
    /// restores the parent's first child and may restyle the first element, then reports through
    /// Finish as CreateBorder does.
    /// </summary>
    public bool CreateBorderPreview(Action<(Action?, bool success)> Finish)
    {
      var PreUndoFunction = Document.MakeAddPreUndoFunction();

      if (Document.Elements.Count() > 1)
      {
        var ele = Document?.Elements?.LastOrDefault()?.Parent;

        if (ele is ICraftingDocumentElementWithChildren container)
        {
          // Replaces the first child with the stored clone, then removes the child that had been
          // second: children [A, B, C] become [X, C].
          container.GetChildList().RemoveAt(0);
          container.GetChildList().Insert(0, ElementsCloneBorder?.FirstOrDefault());
          container.GetChildList().RemoveAt(1);
        }
        // Both branches pass the current value of IsDrawPath, because an assignment expression
        // yields the value it assigns.
        if (IsSeamAllowance)
        {
          if (IsDrawPath)
          {
            ChangePathType(IsDrawPath = true);
          }
          else
          {
            ChangePathType(IsDrawPath = false);
          }
        }

      }
      else
      {

        if (IsSeamAllowance)
        {
          if (IsDrawPath)
          {
            ChangePathType(IsDrawPath = true);
          }
          else
          {
            ChangePathType(IsDrawPath = false);
          }
        }
      }

      var SelectedElements_Is_AllCut = CheckIfAllSelectedElementsAreCutType(Document?.Elements);
      // Rasterizes all document elements, including the first element that ChangePathType may just
      // have restyled.
      var bitmapdata = CreateBitmapForBorder(Document.Elements, AddBorderMarginInMm, ExcludeHolesSwitch, IsRoundCorner);

      if (bitmapdata == null)
      {
        Finish((PreUndoFunction, false));
        return false;
      }


      Document.CloneElementsBeforeMutation();
      var BeginPosition = Document.FindSelectedElementIndex(Document.RootElement.Children);
      if (BeginPosition == -1)
        BeginPosition = 0;
      var tracer = new BorderTracerAlgorithm();
      var bytes = bitmapdata.Value.bytes;
      var finalHeight = bitmapdata.Value.finalHeight;
      var finalWidth = bitmapdata.Value.finalWidth;
      var matrix = bitmapdata.Value.matrix;
      var pathEdges = tracer.Convert01BitmapToPathEdges(bytes, finalWidth, finalHeight, ExcludeHolesSwitch ? 1 : int.MaxValue);
      foreach (var p in pathEdges)
      {
        var ele = ElementFactory.CreateCutPathWithSvgPathData(p.d, CraftingDocumentRGB.FromHex(MaterialColorAsHexString));

        // Unlike CreateBorder, this loop inserts zero-size outlines too.
        if (ele is ICraftingDocumentPathElement)
        {
          ele.Transform = matrix;

          Document.InsertBorder(new ICraftingDocumentElement[] { ele },
              (Document.WidthInMm / 2, Document.HeightInMm / 2),
              BeginPosition
              );
        }
      }


      // In Preview Mode
      if (IsAddBorderGroupedToggled && IsDrawPath)
      {
        // In preview, grouping needs both the grouped toggle and IsDrawPath.
        Document.GroupWithoutSelection(SelectedElements_Is_AllCut, Document);
      }
      

      Finish((PreUndoFunction, true));

      return true;
    }

    /// <summary>
    /// Undoes the preview by restoring the stored clone as the first child of the last element's
    /// parent, then resets the first element to a guide path.
    /// </summary>
    public void RemoveBorder()
    {
      if (Document.Elements.Count() > 1)
      {
        var ele = Document?.Elements?.LastOrDefault()?.Parent;
        if(ele is ICraftingDocumentElementWithChildren container)
        {
          container.GetChildList().RemoveAt(0);
          container.GetChildList().Insert(0, ElementsCloneBorder?.FirstOrDefault());
          container.GetChildList().RemoveAt(1);
        }
      }

      ChangePathType(false);
    }

    /// <summary>
    /// Restyles the document's first element, if it is a path, as a blue 0.4 stroke with a
    /// marker-0.4 pen: capturematguide when isPen is true, guide otherwise. Other element types are
    /// left untouched.
    /// </summary>
    public void ChangePathType(bool isPen = true)
    {
      var ele = Document?.Elements?.FirstOrDefault();

      if (ele is ICraftingDocumentPathElement pathele)
      {
        PathProperties pathProps = new PathProperties()
        {
          PathType = isPen ? CraftingPathType.capturematguide : CraftingPathType.guide,
          PenType = "marker-0.4",
          Stroke = new CraftingDocumentRGB()
          {
            r = 0x00,
            g = 0x00,
            b = 0xff,
          },
          StrokeWidth = 0.4f,

        };
        if (pathele == null)
          return;
        pathele.SetPathProperties(pathProps, new CraftingDocumentRGB { r = 0xaa, g = 0x81, b = 0xac });
      }
    }

    /// <summary>
    /// Gathers the selected elements a border should enclose and leaves out guide and
    /// capturematguide content. Each block runs only when the selection holds an element of its
    /// type.
    /// </summary>
    private IEnumerable<ICraftingDocumentElement> GetElements()
    {
      var elements = new List<ICraftingDocumentElement>();

      if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.embeddedSvg) ?? false)
      {
        elements.AddRange(Document.SelectedObjects?
          .Where(x => x is EmbeddedSvgElement svgx &&
          svgx.ContainedUsage != CraftingUsage.guide &&
          svgx.ContainedUsage != CraftingUsage.capturematguide));
      }

      if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.image) ?? false)
      {
        elements.AddRange(Document.SelectedObjects?
          .Where(x => x is ICraftingDocumentImageElement imgx &&
           imgx.ContainedUsage != CraftingUsage.guide &&
           imgx.ContainedUsage != CraftingUsage.capturematguide));
      }

      // When a capturematguide element is selected, this block filters for image elements, as the
      // image block does.
      if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.capturematguide) ?? false)
      {
        elements.AddRange(Document.SelectedObjects?
          .Where(x => x is ICraftingDocumentImageElement imgx &&
          imgx.ContainedUsage != CraftingUsage.guide &&
          imgx.ContainedUsage != CraftingUsage.capturematguide));
      }

      // Lettering is kept here only when it is an ICraftingDocumentPathElement, since the filter
      // tests for that type.
      if (Document?.SelectedObjects?.Any(y => y.ElementType() == CraftingElementType.path || y.ElementType() == CraftingElementType.lettering) ?? false)
      {
        var pathEles = Document.SelectedObjects?
          .Where(x => x is ICraftingDocumentPathElement pathx &&
           pathx.PathType != CraftingPathType.guide &&
           pathx.PathType != CraftingPathType.capturematguide);
        elements.AddRange(pathEles);
      }

      // When filtering leaves nothing, the whole selection is used, guides included, so a
      // selection of only guides still gets a border.
      if (elements.Count == 0)
        elements.AddRange(Document?.SelectedObjects ?? Enumerable.Empty<ICraftingDocumentElement>());

      return elements;
    }

    /// <summary>
    /// Holds the thresholded raster. bytes has one 0 or 1 entry per pixel, row by row, finalWidth
    /// by finalHeight; matrix maps pixel coordinates to document coordinates.
    /// </summary>
    public struct BitmapForBorderResult
    {
      public byte[] bytes;
      public int finalWidth;
      public int finalHeight;
      public CraftingMatrix matrix;

      public byte[] ToPngFileBytes()
      {
        // The start and end of each range are equal, so each grid loop visits a single coordinate.
        return ToPngFileBytesWithGrid(-5000, -6000, -5000, -6000, 10);
      }

      /// <summary>
      /// Renders the raster as a grayscale PNG, black for 1 and white for 0. Grid lines are drawn
      /// every gridStep document units between (x1, y1) and (x2, y2).
      /// </summary>
      public byte[] ToPngFileBytesWithGrid(double x1, double y1, double x2, double y2, double gridStep)
      {
        var bitmap = new SkiaSharp.SKBitmap(finalWidth, finalHeight,
          SkiaSharp.SKColorType.Gray8,
          SkiaSharp.SKAlphaType.Opaque);
        SkiaSharp.SKColor w = SkiaSharp.SKColors.White;
        SkiaSharp.SKColor b = SkiaSharp.SKColors.Black;

        var bw = finalWidth; var bh = finalHeight;

        var pixels = bytes.Select(x => x == 0 ? w : b).ToArray();

        var backM = matrix.ToSKMatrix();
        // The inverse maps document coordinates to pixel coordinates; GetPixPos returns null for
        // points outside the bitmap.
        var mInv = backM.Invert();

        (int x, int y)? GetPixPos(float x, float y)
        {
          var backPos = mInv.MapPoint(x, y);
          int px = (int)backPos.X, pix = px, py = (int)backPos.Y;
          return 0 <= pix && pix < bw && 0 <= py && py < bh
            ? (pix, py)
            : null
            ;
        }

        var dg = SkiaSharp.SKColors.DarkGray;
        var lg = SkiaSharp.SKColors.LightGray;
        // Document units per pixel along x, used as the sampling step so each step along a grid
        // line moves about one pixel.
        var scale = 1 / mInv.ScaleX;
        for (double x = x1; x <= x2; x += gridStep)
        {
          void axy(double x_, double y1_, double y2_, double scale_, SkiaSharp.SKColor[] pixelsi)
          {
            for (double y = y1_; y <= y2_; y += scale_)
            {
              var XYo = GetPixPos((float)x_, (float)y);
              if (XYo != null)
              {
                var (xx, yy) = XYo.Value;
                var pixx = pixelsi[xx + yy * bw];
                // Grid pixels turn dark gray over filled pixels and light gray over empty ones, so
                // the shape stays visible under the lines.
                pixelsi[xx + yy * bw] = pixx == b ? dg : lg;
              }
            }
          }

          // Draws one vertical line at x, sampling y from y1 to y2.
          axy(x, y1, y2, scale, pixels);
        }
        for (double y = y1; y <= y2; y += gridStep)
        {
          // Draws one horizontal line at y_, sampling x across the grid range.
          void axy(double x1_, double x2_, double y_, double scale_, SkiaSharp.SKColor[] pixelsi)
          {
            for (double x = x1; x <= x2; x += scale_)
            {
              var XYo = GetPixPos((float)x, (float)y_);
              if (XYo != null)
              {
                var (xx, yy) = XYo.Value;
                var pixx = pixelsi[xx + yy * bw];
                pixelsi[xx + yy * bw] = pixx == b ? dg : lg;
              }
            }
          }

          axy(x1, x2, y, scale, pixels);
        }

        bitmap.Pixels = pixels;

        // PNG is lossless, so the quality value of 100 does not change the pixels.
        return bitmap.PeekPixels().Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).ToArray();
      }
    }

    /// <summary>
    /// Returns null when objectsToDraw is null or yields no bounds.
    /// </summary>
    public BitmapForBorderResult? CreateBitmapForBorder(IEnumerable<ICraftingDocumentElement> objectsToDraw,
      double AddBorderMarginInMm, bool ExcludeHolesSwitch, bool IsRoundCorner)
    {
      var selectedRect =
        objectsToDraw?.CalculateTotalTransformedBoundsWithStrokesEtc();

      if (selectedRect == null)
        return null;

      // A margin of 3 gives 3 * 20 + 10 = 70 units of padding on every side.
      var sr = selectedRect.Value; var re = SKRect.Inflate(sr,
        (float)(AddBorderMarginInMm * 20) + 10,
        (float)(AddBorderMarginInMm * 20) + 10);

      float decimalPoint = 300f;
      float maxSize = 2000f;

      // 300 dots per inch expressed per millimetre, about 11.81.
      float dpmm = decimalPoint / 25.4f;
      float w_ = re.Width * dpmm;
      float h_ = re.Height * dpmm;
      // Caps the larger bitmap side at 2000 pixels. A 400-unit-wide area would need about 4724
      // pixels, so max is about 2.36, dpmm drops to about 5 and the width becomes 2000.
      float max = System.Math.Max(w_, h_) / maxSize;
      if (max > 1) { dpmm /= max; }
      int BMwidth = (int)(re.Width * dpmm);
      int BMheight = (int)(re.Height * dpmm);

      // Moves the area's centre to the origin, scales to pixels, then moves the origin to the
      // bitmap centre, so the inflated area fills the bitmap.
      var matrix_ = SKMatrix.CreateTranslation(-re.MidX, -re.MidY);
      matrix_ = matrix_.PostConcat(SKMatrix.CreateScale(dpmm, dpmm));
      var matrix = matrix_.PostConcat(SKMatrix.CreateTranslation(BMwidth * 0.5f, BMheight * 0.5f));

      // The inverse goes into the result so traced pixel paths can be placed back in document
      // space.
      var mFinalPosition = matrix.Invert();

      {
        // Alpha8 keeps only coverage; MakeResult treats alpha above 127 as filled.
        using var bmp = new SKBitmap(BMwidth, BMheight, SKColorType.Alpha8, SKAlphaType.Unpremul);

        BitmapForBorderResult MakeResult()
        {
          // ToArray copies the pixels, so the result stays usable after the bitmap is disposed at
          // the end of this block.
          var bytes = bmp.Bytes.Select(x => (byte)(x > 127 ? 1 : 0)).ToArray();

          var mm_ = new CraftingMatrix();
          mm_.SetFromSKMatrix(mFinalPosition);

          return new BitmapForBorderResult
          {
            bytes = bytes,
            finalWidth = BMwidth,
            finalHeight = BMheight,
            matrix = mm_,
          };
        }

        using (var canvas = new SKCanvas(bmp))
        {
          // Set the same matrix on the canvas.
          canvas.SetMatrix(matrix);


          CanvasDrawParams opts = new CanvasDrawParams
          {
            IsAntialiased = true,
            UsedForBorder = true,
          };



          foreach (var objectToDraw in objectsToDraw)
          {
            // Elements that cannot draw are skipped; each drawable is drawn with its own total
            // matrix on top of the canvas matrix.
            if (!(objectToDraw is ICraftingElementDrawable eleAsDrawable)) continue;
            var cm = objectToDraw.GetTotalMatrix();
            eleAsDrawable.Draw(canvas, cm, opts);
          }
        }

        // At or below 0.001 no growth is applied and the first raster is returned as is.
        if (AddBorderMarginInMm <= 0.001) { return MakeResult(); }
        else
        {
          var r = MakeResult();
          
          {
            var tracer = new BorderTracerAlgorithm();
            // This first pass traces the raw shape so its outlines can be stroked.
            var pathEdges = tracer.Convert01BitmapToPathEdges(r.bytes, r.finalWidth, r.finalHeight,
              ExcludeHolesSwitch ? 1 : int.MaxValue);
            // A new canvas on the same bitmap, so the strokes are added on top of the first-pass
            // pixels.
            using (var canvas = new SKCanvas(bmp))
            {
              var paint = new SKPaint
              {
                IsAntialias = true,
                StrokeJoin = IsRoundCorner ? SKStrokeJoin.Round : SKStrokeJoin.Miter,
                StrokeCap = IsRoundCorner ? SKStrokeCap.Round : SKStrokeCap.Square,
                StrokeWidth = ((float)AddBorderMarginInMm * matrix.ScaleX) * 2,
                Color = SKColors.White,
                Style = SKPaintStyle.Stroke,
              };
              
              // A high miter limit keeps sharp corners mitered instead of beveled when
              // IsRoundCorner is false.
              paint.StrokeMiter = 100;
              paint.TextAlign = SKTextAlign.Center;
              foreach (var p in pathEdges)
              {
                var pathData = p.d;
                var fr = p.fillRule;
                var path = SKPath.ParseSvgPathData(pathData);
                path.FillType = (fr == 0 ? SKPathFillType.Winding : SKPathFillType.EvenOdd);
                canvas.DrawPath(path, paint);
              }
            }

            // Thresholds the bitmap again now that it includes the widened outlines.
            return MakeResult();
          }
        }
      }
    }

    /// <summary>
    /// Same pipeline for one embedded SVG, bounded by its own box under its total matrix and drawn
    /// as a picture; padding here is margin * 2 + 10 per side.
    /// </summary>
    public BitmapForBorderResult? CreateBitmapForBorderSVG(
      EmbeddedSvgElement SVGElement,
      double AddBorderMarginInMm, bool ExcludeHolesSwitch, bool IsRoundCorner)
    {

      var selectedRect =
        SVGElement.BoundingRectWithStrokesEtc(SVGElement.GetTotalMatrix());

      if (selectedRect == null)
        return null;

      var sr = selectedRect.Value; var re = SKRect.Inflate(sr,
        (float)AddBorderMarginInMm * 2 + 10,
        (float)AddBorderMarginInMm * 2 + 10);

      float decimalPoint = 300f;
      float maxSize = 2000f;

      float dpmm = decimalPoint / 25.4f;
      float w_ = re.Width * dpmm;
      float h_ = re.Height * dpmm;
      float max = System.Math.Max(w_, h_) / maxSize;
      if (max > 1) { dpmm /= max; }
      int BMwidth = (int)(re.Width * dpmm);
      int BMheight = (int)(re.Height * dpmm);

      var matrix_ = SKMatrix.CreateTranslation(-re.MidX, -re.MidY);
      matrix_ = matrix_.PostConcat(SKMatrix.CreateScale(dpmm, dpmm));
      var matrix = matrix_.PostConcat(SKMatrix.CreateTranslation(BMwidth * 0.5f, BMheight * 0.5f));

      var mFinalPosition = matrix.Invert();

      {
        using var bmp = new SKBitmap(BMwidth, BMheight, SKColorType.Alpha8, SKAlphaType.Unpremul);

        BitmapForBorderResult MakeResult()
        {
          var bytes = bmp.Bytes.Select(x => (byte)(x > 127 ? 1 : 0)).ToArray();

          var mm_ = new CraftingMatrix();
          mm_.SetFromSKMatrix(mFinalPosition);

          return new BitmapForBorderResult
          {
            bytes = bytes,
            finalWidth = BMwidth,
            finalHeight = BMheight,
            matrix = mm_,
          };
        }

        using (var canvas = new SKCanvas(bmp))
        {
          // Set the same matrix on the canvas.
          canvas.SetMatrix(matrix);


          CanvasDrawParams opts = new CanvasDrawParams
          {
            IsAntialiased = true,
          };

          // draw old svg embed

          var svgMatrix = SVGElement.GetTotalMatrix();
          canvas.DrawPicture(SVGElement.GetPicture(), ref svgMatrix, null);
        }

        if (AddBorderMarginInMm <= 0.001) { return MakeResult(); }
        else
        {
          var r = MakeResult();

          {
            var tracer = new BorderTracerAlgorithm();
            var pathEdges = tracer.Convert01BitmapToPathEdges(r.bytes, r.finalWidth, r.finalHeight,
              ExcludeHolesSwitch ? 1 : int.MaxValue);
            using (var canvas = new SKCanvas(bmp))
            {
              // No StrokeMiter is set here, so Skia's default miter limit applies at sharp
              // corners.
              var paint = new SKPaint
              {
                IsAntialias = true,
                StrokeJoin = IsRoundCorner ? SKStrokeJoin.Round : SKStrokeJoin.Miter,
                StrokeCap = IsRoundCorner ? SKStrokeCap.Round : SKStrokeCap.Square,
                StrokeWidth = ((float)AddBorderMarginInMm * matrix.ScaleX) * 2,
                Color = SKColors.White,
                Style = SKPaintStyle.Stroke,
              };
              foreach (var p in pathEdges)
              {
                var pathData = p.d;
                var fr = p.fillRule;
                var path = SKPath.ParseSvgPathData(pathData);
                path.FillType = (fr == 0 ? SKPathFillType.Winding : SKPathFillType.EvenOdd);
                canvas.DrawPath(path, paint);
              }
            }

            return MakeResult();
          }
        }
      }
    }

    /// <summary>
    /// Same pipeline for a raster image, bounded by its pixel rectangle from (0, 0) to its width
    /// and height, taken as document units. With margin 1, a 100x50 image becomes a 124x74 area.
    /// </summary>
    public BitmapForBorderResult? CreateBitmapForBorderImage(SKImage Image,
      double AddBorderMarginInMm, bool ExcludeHolesSwitch, bool IsRoundCorner)
    {
      SKImageInfo info = Image.Info;
      var sr = info.Rect;

      var re = SKRect.Inflate(sr,
        (float)AddBorderMarginInMm * 2 + 10,
        (float)AddBorderMarginInMm * 2 + 10);

      float decimalPoint = 300f;
      float maxSize = 2000f;

      float dpmm = decimalPoint / 25.4f;
      float w_ = re.Width * dpmm;
      float h_ = re.Height * dpmm;
      float max = System.Math.Max(w_, h_) / maxSize;
      if (max > 1) { dpmm /= max; }
      int BMwidth = (int)(re.Width * dpmm);
      int BMheight = (int)(re.Height * dpmm);

      var matrix_ = SKMatrix.CreateTranslation(-re.MidX, -re.MidY);
      matrix_ = matrix_.PostConcat(SKMatrix.CreateScale(dpmm, dpmm));
      var matrix = matrix_.PostConcat(SKMatrix.CreateTranslation(BMwidth * 0.5f, BMheight * 0.5f));

      var mFinalPosition = matrix.Invert();

      {
        using var bmp = new SKBitmap(BMwidth, BMheight, SKColorType.Alpha8, SKAlphaType.Unpremul);

        BitmapForBorderResult MakeResult()
        {
          var bytes = bmp.Bytes.Select(x => (byte)(x > 127 ? 1 : 0)).ToArray();

          var mm_ = new CraftingMatrix();
          mm_.SetFromSKMatrix(mFinalPosition);

          return new BitmapForBorderResult
          {
            bytes = bytes,
            finalWidth = BMwidth,
            finalHeight = BMheight,
            matrix = mm_,
          };
        }

        using (var canvas = new SKCanvas(bmp))
        {
          // Set the same matrix on the canvas.
          canvas.SetMatrix(matrix);


          CanvasDrawParams opts = new CanvasDrawParams
          {
            IsAntialiased = true,
          };

          // The image is drawn at the origin, inside the inflated area that the canvas matrix
          // centres in the bitmap.
          canvas.DrawImage(Image, new SKPoint(0, 0), null);
        }

        if (AddBorderMarginInMm <= 0.001) { return MakeResult(); }
        else
        {
          var r = MakeResult();


          {
            var tracer = new BorderTracerAlgorithm();
            var pathEdges = tracer.Convert01BitmapToPathEdges(r.bytes, r.finalWidth, r.finalHeight,
              ExcludeHolesSwitch ? 1 : int.MaxValue);
            using (var canvas = new SKCanvas(bmp))
            {
              var paint = new SKPaint
              {
                IsAntialias = true,
                StrokeJoin = IsRoundCorner ? SKStrokeJoin.Round : SKStrokeJoin.Miter,
                StrokeCap = IsRoundCorner ? SKStrokeCap.Round : SKStrokeCap.Square,
                StrokeWidth = ((float)AddBorderMarginInMm * matrix.ScaleX) * 2,
                Color = SKColors.White,
                Style = SKPaintStyle.Stroke,
              };
              foreach (var p in pathEdges)
              {
                var pathData = p.d;
                var fr = p.fillRule;
                var path = SKPath.ParseSvgPathData(pathData);
                path.FillType = (fr == 0 ? SKPathFillType.Winding : SKPathFillType.EvenOdd);
                canvas.DrawPath(path, paint);
              }
            }

            return MakeResult();
          }
        }
      }
    }
  }
}
