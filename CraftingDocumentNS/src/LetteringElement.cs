/*
 * Turns a text string and its lettering settings into glyph outlines, merges them into one outline
 * and keeps it as SVG path data. Drawing, bounds, segment walking and encryption all re-parse that
 * stored path instead of shaping the text again. SetLetteringProperties drives the pipeline: it
 * shapes each line, shifts the glyphs for left, centre or right alignment, unions them with Skia
 * path ops and stores the result through SetPathD. LetterBounds is shared state that the glyph
 * iterator overwrites only once it is fully enumerated, so trial runs save and restore it. Write
 * and Read map every setting to attributes of a lettering XML element, where either a plain d
 * attribute or a key, vector and encrypted trio carries the outline.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using SkiaSharp;

namespace CraftingDocumentNS
{
    /// <summary>
    /// A leaf element whose outline comes from text. It inherits stroke and fill from
    /// ElementWithStrokeAndFill and exposes them again through the path and protectable interfaces.
    /// </summary>
    internal class LetteringElement : ElementWithStrokeAndFill, ICraftingDocumentElement,
                                    ICloneable,
                                    ICraftingElementXml,
                                    ICraftingElementDrawable,
                                    ICraftingDocumentLetteringElement,
                                    ICraftingDocumentPathElement,
                                    ICraftingElementLeaf,
                                    ICraftingElementProtectable
    {
        // Splitting lines on any kind of line break
        public static string[] SplitLines(string text)
        {
            // CR LF is listed before a bare CR so that a Windows break counts as one separator,
            // and "a", CR, LF, "b" gives two lines rather than three. StringSplitOptions.None
            // keeps empty entries, so a blank line between two texts still advances the baseline
            // by one line height.
            return text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        }
        /// <summary>
        /// Lazily yields one translated outline per shaped glyph, line by line. Because it is an
        /// iterator, nothing runs until enumeration starts, and LetterBounds is written only after
        /// the last line finishes; a caller that stops early leaves LetterBounds unchanged. The
        /// stored bounds take their x extent from the alignment anchor and the widest line, and
        /// their Top and Bottom from the incoming bounds.
        /// </summary>
        private IEnumerable<SKPath> CreateLettering(string text, LetteringProperties properties, SKRect bounds)
        {
            SKTextAlign textAlign = SKTextAlign.Left;
            float deltaX = bounds.Left;

            // The anchor follows the alignment: left uses bounds.Left, right uses bounds.Right and
            // centre uses bounds.MidX. Any value other than left starts as right and is narrowed
            // to center. Example: bounds 10..110 with centre alignment give an anchor of 60.
            if (properties.Alignment != LetteringAlignment.left)
            {
                textAlign = SKTextAlign.Right;
                deltaX = bounds.Right;
                if (properties.Alignment == LetteringAlignment.center)
                {
                    textAlign = SKTextAlign.Center;
                    deltaX = bounds.MidX;
                }
            }

            // Falls back to Skia's default typeface when no lettering helper is set or the helper
            // returns no typeface for the family and style keys.
            var typeface = CraftingDocument.LetteringHelper?.TypefaceFromFamilyName(properties?.FontFamilyKey ?? "", properties.FontStyleKey ?? "") ?? SKTypeface.Default;
            // SizeInMm goes straight into TextSize with no unit conversion, so glyph outlines come
            // out in the same units as the size value.
            var paint = new SKPaint
            {
                Typeface = typeface,
                TextSize = (float)properties.SizeInMm,
                TextAlign = textAlign,
            };

            float totalWidth = 0;

            var lineHeight = paint.GetFontMetrics(out SKFontMetrics metrics);
            lineHeight *= (float)properties.LineHeight;

            // Skia reports Ascent as a negative distance above the baseline, so negating it puts
            // the first baseline low enough for the tallest glyph tops to sit near y = 0. The
            // vertical start ignores bounds.Top.
            var deltaY = -metrics.Ascent;

            // The shaper is disposed when every line has been yielded or when the enumeration is
            // disposed early.
            using (var shaper = new TextShaper(paint.Typeface))
            {
                var lines = SplitLines(text);

                // Build up the paths, one for each glyph of each line in text
                foreach (var line in lines)
                {
                    // Shapes one line from the anchor point and the current baseline, applying
                    // Gap. The result supplies the glyph values, their positions and the line
                    // width used for alignment.
                    var result = shaper.Shape(line, deltaX, deltaY, properties.Gap, paint);

                    float xOffset = 0;
                    float shapeWidth = result.Width;

                    // We've drawn left aligned, so to adjust for the actual text alignment,
                    // we need to adjust our offset (and save the text width for the bounding rect)
                    if (paint.TextAlign != SKTextAlign.Left)
                    {
                        // Right alignment moves the line left by its full width, and centre
                        // alignment moves it back by half. Example: anchor 60 and width 40 with
                        // centre alignment give an xOffset of -20, so the line spans 40..80.
                        xOffset -= shapeWidth;
                        // Centering so half the text width on the left
                        if (paint.TextAlign == SKTextAlign.Center)
                        {
                            xOffset += shapeWidth / 2;
                        }
                    }

                    // A font built from the paint supplies the outlines; it is disposed at the end
                    // of each line's iteration.
                    using var font = paint.ToFont();
                    for (int i = 0; i < result.Codepoints.Length; i++)
                    {
                        uint codepoint = result.Codepoints[i];
                        // Each shaped value is cast to a 16-bit glyph id to fetch its outline.
                        // Glyphs for which the font gives no path are skipped, and the positions
                        // of the other glyphs are not affected.
                        var path = font.GetGlyphPath((ushort)codepoint);
                        if (path == null)
                        {
                            continue;
                        }

                        var offset = result.Points[i];

                        // The shaped position plus the alignment offset is baked into each path,
                        // so callers receive outlines already placed in lettering coordinates.
                        path.Transform(SKMatrix.CreateTranslation(xOffset + offset.X, offset.Y));
                        yield return path;
                    }

                    deltaY += lineHeight;
                    // Keeps the widest line seen so far, which sets the width of the stored bounds
                    // for multi-line text.
                    totalWidth = Math.Max(totalWidth, shapeWidth);
                }
            }

            switch (properties.Alignment)
            {
                case LetteringAlignment.left: LetterBounds = new SKRect(deltaX, bounds.Top, deltaX + totalWidth, bounds.Bottom); break;
                case LetteringAlignment.center: LetterBounds = new SKRect(deltaX - totalWidth / 2, bounds.Top, deltaX + totalWidth / 2, bounds.Bottom); break;
                case LetteringAlignment.right: LetterBounds = new SKRect(deltaX - totalWidth, bounds.Top, deltaX, bounds.Bottom); break;
            }
        }

        /// <summary>
        /// Parses the stored outline and lets PathRenderer measure it under the given total matrix
        /// with this element attached. Returns null when there is no path data or the data fails to
        /// parse.
        /// </summary>
        public SKRect? BoundingRectWithStrokesEtc(SKMatrix elementTotalMatrix)
        {
            var closedD = SvgPathData;
            if (string.IsNullOrEmpty(closedD))
            {
                return null;
            }

            SKPath path = SKPath.ParseSvgPathData(closedD);
            if (path == null)
            {
                return null;
            }

            // Uses the same fill type that Draw sets, so measuring and drawing see the same path.
            path.FillType = FillRule == CraftingDocumentNS.FillRule.evenodd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            var renderer = new PathRenderer
            {
                path = path,
                ctm = elementTotalMatrix,
                elem = this
            };
            return renderer.Bound();
        }

        public void Draw(SKCanvas canvas, SKMatrix ctm, CanvasDrawParams drawParams) // from ICraftingElementDrawable
        {
            // When a material colour filter is set, only elements of that material draw; all
            // others return without drawing.
            if (drawParams.MaterialColorToDraw.HasValue)
            {
                if (!MaterialColor.Equals(drawParams.MaterialColorToDraw.Value))
                {
                    return;
                }
            }

            if (drawParams.UsageToDraw.HasValue)
            {
                // The usage filter is compared with the usage derived from PathType. For example,
                // a score path draws only when cutting usage is requested.
                if (Usage != drawParams.UsageToDraw.Value)
                {
                    return;
                }
            }

            // Draws the stored outline rather than the Letters text, so a font change shows only
            // after SetLetteringProperties rebuilds the path data.
            var closedD = SvgPathData;
            if (string.IsNullOrEmpty(closedD))
            {
                return;
            }

            SKPath path = SKPath.ParseSvgPathData(closedD);
            if (path == null)
            {
                return;
            }

            // With even-odd, nested contours such as the inside of a closed letter render as
            // holes. SetLetteringProperties always selects evenodd, while Read can load another
            // rule.
            path.FillType = FillRule == CraftingDocumentNS.FillRule.evenodd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            PathRenderer renderer = new PathRenderer
            {
                path = path,
                ctm = ctm,
                drawParams = drawParams,
                elem = this,
                canvas = canvas
            };
            renderer.Draw();
        }

        /// <summary>
        /// Initializer order matters here. IsSelected is copied while the new element is still
        /// unlocked and visible, and the later IsHidden or IsLocked assignments clear it again if
        /// either flag is true.
        /// </summary>
        public object Clone()
        {
            // Letters and the colours are value or immutable copies. Transform and
            // LetterProperties are cloned so the copy can be edited on its own. Parent and
            // Identifier are not carried over.
            return new LetteringElement
            {
                Transform = (CraftingMatrix?)this.Transform?.Clone(),
                ForMultiply = ForMultiply,
                Name = Name,
                IsSelected = IsSelected,
                Letters = this.Letters,
                LetterProperties = (LetteringProperties)this.LetterProperties.Clone(),
                LetterBounds = this.LetterBounds,
                FillRule = this.FillRule,
                Fill = this.Fill,
                FillOpacity = this.FillOpacity,
                GuideColor = this.GuideColor,  
                MaterialColor = this.MaterialColor,
                Stroke = this.Stroke,
                StrokeWidth = this.StrokeWidth,
                StrokeCutLength = this.StrokeCutLength,
                StrokeGapLength = this.StrokeGapLength,
                StrokeOpacity = this.StrokeOpacity,
                SvgPathData = this.SvgPathData,
                PathType = this.PathType,
                PenType = this.PenType,
                IsHidden = this.IsHidden,
                IsLocked = this.IsLocked,
                IsProtected = this.IsProtected,
                IsDisableResize = this.IsDisableResize,
                KeyID = this.KeyID,
                InitializationVector = this.InitializationVector,
                EncryptedData = this.EncryptedData,
            };
        }

        public bool IsTransformed { get; set; }
        public bool IsShiftIgnored { get; set; }
        public bool IsCuttingCompleted { get; set; }

        /// <summary>
        /// Written to XML only when it is not null.
        /// </summary>
        public string PenType { get; set; }

        /// <summary>
        /// Null means no guide colour, and Write then leaves out the guide-color attribute.
        /// </summary>
        public CraftingGuideColor? GuideColor { get; set; }

        public IEnumerable<ICraftingDocumentElement> Children =>
            Array.Empty<ICraftingDocumentElement>(); // because we're not a composite



        // from ICraftingDocumentElement

        private bool _isSelected = false;
        /// <summary>
        /// Any attempt to select a locked or hidden element stores false instead, so selection can
        /// be true only while both flags are clear.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected; set
            {
                if (_isLocked == false && _isHidden == false)
                {
                    _isSelected = value;
                }
                else
                {
                    _isSelected = false;
                }
            }
        }

        private bool _forMultiply = false;
        public bool ForMultiply
        {
            get => _forMultiply;
            set
            {
                _forMultiply = value;
            }
        }

        private bool _isHidden = false;
        /// <summary>
        /// Hiding drops the selection, and unhiding does not restore it.
        /// </summary>
        public bool IsHidden
        {
            get => _isHidden; set
            {
                _isHidden = value;
                if (_isHidden)
                {
                    IsSelected = false;
                }
            }
        }

        private bool _isLocked = false;
        /// <summary>
        /// Locking drops the selection, and unlocking does not restore it.
        /// </summary>
        public bool IsLocked
        {
            get => _isLocked; set
            {
                _isLocked = value;
                if (_isLocked)
                {
                    IsSelected = false;
                }
            }
        }

        private bool _isOutsideCanvas = false;
        public bool IsOutsideCanvas
        {
            get => _isOutsideCanvas; set
            {
                _isOutsideCanvas = value;
            }
        }

        private bool _isDisableResize = false;
        public bool IsDisableResize
        {
            get => _isDisableResize; set
            {
                _isDisableResize = value;
            }
        }

        /// <summary>
        /// Null means no local transform. Read replaces it only when the transform attribute
        /// parses.
        /// </summary>
        public CraftingMatrix? Transform { get; set; }
        public string Name { get; set; }

        public int Identifier { get; set; }



        /// <summary>
        /// The text last accepted by SetLetteringProperties or read from XML. It is not shaped
        /// again on its own, because the drawn outline lives in SvgPathData.
        /// </summary>
        public string Letters { get; set; }
        /// <summary>
        /// Its Left, Right or MidX serves as the alignment anchor for shaping. Only Left and Width
        /// reach XML, so Top and Bottom are 0 after a read.
        /// </summary>
        public SKRect LetterBounds { get; set; }

        public ICraftingDocumentElement Parent { get; set; }

        private bool _isProtected;

        /// <summary>
        /// Transforms the bare outline by the element's total matrix and returns Skia's tight
        /// bounds, which follow the curves rather than their control points and add nothing for
        /// stroke. Returns null when there is no path data or the data fails to parse.
        /// </summary>
        public SKRect? TightTransformedBoundingRect()
        {
            string data = SvgPathData;
            if (string.IsNullOrEmpty(data))
            { 
                return null;
            }

            var path = SKPath.ParseSvgPathData(data);
            if (path == null)
            {
                return null;
            }

            var transform = this.GetTotalMatrix();
            path.Transform(transform);
            return path.TightBounds;
        }


        // -- ICraftingDocumentPathElement --
        #region ICraftingDocumentPathElement

        CraftingDocumentRGB? ICraftingDocumentPathElement.Fill
        {
            // These explicit interface members forward to the inherited properties, so a change
            // through either view alters the same value. FillRule and FillOpacity are read-only
            // through this interface.
            get => this.Fill; set => this.Fill = value;
        }

        CraftingDocumentRGB? ICraftingDocumentPathElement.Stroke
        {
            get => this.Stroke; set => this.Stroke = value;
        }

        FillRule ICraftingDocumentPathElement.FillRule => this.FillRule;

        float? ICraftingDocumentPathElement.StrokeWidth { get => this.StrokeWidth; set => this.StrokeWidth = value; }

        float? ICraftingDocumentPathElement.StrokeCutLength { get => this.StrokeCutLength; set => this.StrokeCutLength = value; }
        float? ICraftingDocumentPathElement.StrokeGapLength { get => this.StrokeGapLength; set => this.StrokeGapLength = value; }

        float? ICraftingDocumentPathElement.FillOpacity => this.FillOpacity;

        float? ICraftingDocumentPathElement.StrokeOpacity
        { get => this.StrokeOpacity; set => this.StrokeOpacity = value; }
        #endregion


        internal void SetCraftingPathType(string pathType)
        {

            // Matches are exact and case-sensitive. Null or an unknown value leaves PathType
            // unchanged, which is cut for a new element. The name "perforated cut", with a space,
            // maps to perforated_cut, the inverse of GetCraftingPathType.
            if (pathType?.Equals("print") == true)
            {
                this.PathType = CraftingPathType.print;
            }
            else if (pathType?.Equals("pen") == true)
            {
                this.PathType = CraftingPathType.pen;
            }
            else if (pathType?.Equals("cut") == true)
            {
                this.PathType = CraftingPathType.cut;
            }
            else if (pathType?.Equals("perforated cut") == true)
            {
                this.PathType = CraftingPathType.perforated_cut;
            }
            else if (pathType?.Equals("score") == true)
            {
                this.PathType = CraftingPathType.score;
            }
            else if (pathType?.Equals("engrave") == true)
            {
                this.PathType = CraftingPathType.engrave;
            }
            else if (pathType?.Equals("deboss") == true)
            {
                this.PathType = CraftingPathType.deboss;
            }
            else if (pathType?.Equals("guide") == true)
            {
                this.PathType = CraftingPathType.guide;
            }
            else if (pathType?.Equals("capturematguide") == true)
            {
                this.PathType = CraftingPathType.capturematguide;
            }
        }

        internal string GetCraftingPathType()
        {
            // Any unlisted enum value is written as cut, which SetCraftingPathType reads back as
            // cut.
            return PathType switch
            {
                CraftingPathType.print => "print",
                CraftingPathType.pen => "pen",
                CraftingPathType.cut => "cut",
                CraftingPathType.perforated_cut => "perforated cut",
                CraftingPathType.score => "score",
                CraftingPathType.engrave => "engrave",
                CraftingPathType.deboss => "deboss",
                CraftingPathType.guide => "guide",
                CraftingPathType.capturematguide => "capturematguide",
                _ => "cut"
            };
        }

        internal void SetCraftingGuideColor(string color)
        {
            // Cleared first, so null or an unrecognized name ends with no guide colour. The names
            // are distinct, so at most one of the checks below matches.
            this.GuideColor = null;
            if (color?.Equals("red") == true)
            {
                this.GuideColor = CraftingGuideColor.Red;
            }
           
            if (color?.Equals("yellow") == true)
            {
                this.GuideColor = CraftingGuideColor.Yellow;
            }

            if (color?.Equals("green") == true)
            {
                this.GuideColor = CraftingGuideColor.Green;
            }

            if (color?.Equals("cyan") == true)
            {
                this.GuideColor = CraftingGuideColor.Cyan;
            }
            if (color?.Equals("blue") == true)
            {
                this.GuideColor = CraftingGuideColor.Blue;
            }

            if (color?.Equals("magenta") == true)
            {
                this.GuideColor = CraftingGuideColor.Magenta;
            }
        }

        internal string GetCraftingGuideColor(CraftingGuideColor guideColor)
        {
            // Unlisted values map to an empty string, which SetCraftingGuideColor reads back as no
            // guide colour.
            return guideColor switch
            {
                CraftingGuideColor.Red => "red",
                CraftingGuideColor.Yellow => "yellow",
                CraftingGuideColor.Green => "green",
                CraftingGuideColor.Cyan => "cyan",
                CraftingGuideColor.Blue => "blue",
                CraftingGuideColor.Magenta => "magenta",
                _ => ""
            };
           
        }

        /// <summary>
        /// Applies shared path styling in one step. FillOpacity, the outline and the lettering
        /// settings are left untouched.
        /// </summary>
        public void SetPathProperties(PathProperties properties, CraftingDocumentRGB materialColor)
        {
            this.PathType = properties.PathType;
            this.PenType = properties.PenType;
            this.Stroke = properties.Stroke;
            this.StrokeWidth = properties.StrokeWidth;
            this.StrokeCutLength = properties.StrokeCutLength;
            this.StrokeGapLength = properties.StrokeGapLength;
            this.StrokeOpacity = properties.StrokeOpacity;
            this.Fill = properties.Fill;
            this.FillRule = properties.FillRule;
            this.GuideColor = properties.GuideColor;
            this.MaterialColor = materialColor;
        }

        // Yields the segments of the path data, transformed by matrixToApply
        public IEnumerable<PathElementSegment> GetSegments(SKMatrix matrixToApply)
        {

            LetteringElement self = this;
            // Without path data, or with data that fails to parse, the sequence is empty.
            if (string.IsNullOrEmpty(self.SvgPathData))
            {
                yield break;
            }

            SKPath path = SKPath.ParseSvgPathData(self.SvgPathData);
            if (path == null)
            {
                yield break;
            }

            // The matrix is applied to the whole parsed path up front, so every yielded point is
            // already in the caller's space.
            path.Transform(matrixToApply);

            SKPoint[] pt4 = new SKPoint[4];
            // One segment object and one points4 array are reused for every yield, so a caller
            // must read or copy each segment's points before asking for the next one.
            PathElementSegment ret = new PathElementSegment
            {
                points4 = new(float, float)[4]
            };

            void CopyPoints(int nFrom, int nTo) // helper for using pt4 array
            {
                for (int i = nFrom; i <= nTo; i++)
                {
                    ret.points4[i].Item1 = pt4[i].X;
                    ret.points4[i].Item2 = pt4[i].Y;
                }
            }
  
            // With forceClose set to false, the iterator reports contours exactly as stored,
            // without adding closing lines.
            var iterator = path.CreateIterator(false);
            bool done = false;
            while (!done)
            {
                var verb = iterator.Next(pt4);
                switch (verb)
                {
                    case SKPathVerb.Move:
                        ret.type = PathElementSegmentType.moveTo;
                        CopyPoints(0, 1);
                        yield return ret;
                        break;
                    case SKPathVerb.Line:
                        // For a line, index 0 holds the current point and index 1 holds the end
                        // point, and both are copied.
                        ret.type = PathElementSegmentType.lineTo;
                        CopyPoints(0, 1);
                        yield return ret;
                        break;
                    case SKPathVerb.Quad:
                        // Quadratic curve expressed as a cubic one,
                        // calculated from pt4[0 1 2]
                        ret.type = PathElementSegmentType.cubicBezierTo;

                        var start = pt4[0];
                        var c = pt4[1];
                        var end = pt4[2];

                        ret.points4[0].Item1 = start.X;
                        ret.points4[0].Item2 = start.Y;

                        // This is degree elevation: each cubic control point lies two thirds of
                        // the way from an end point toward the quadratic control point. Example:
                        // start (0,0), control (3,3) and end (6,0) give cubic controls (2,2) and
                        // (4,2), which trace the same curve.
                        ret.points4[1].Item1 = start.X + 0.6666666666666667f * (c.X - start.X);
                        ret.points4[1].Item2 = start.Y + 0.6666666666666667f * (c.Y - start.Y);

                        ret.points4[2].Item1 = end.X + 0.6666666666666667f * (c.X - end.X);
                        ret.points4[2].Item2 = end.Y + 0.6666666666666667f * (c.Y - end.Y);

                        ret.points4[3].Item1 = end.X;
                        ret.points4[3].Item2 = end.Y;

                        yield return ret;
                        break;
                    // Conic segments and Close yield nothing, so consumers receive neither conic
                    // curves nor explicit closing segments.
                    case SKPathVerb.Conic:
                        break;
                    case SKPathVerb.Cubic:
                        ret.type = PathElementSegmentType.cubicBezierTo;
                        CopyPoints(0, 3);
                        yield return ret;
                        break;
                    case SKPathVerb.Close:
                        break;
                    case SKPathVerb.Done:
                        // Done ends the loop, and with it the sequence.
                        done = true;
                        break;
                    default:
                        break;
                }
            }
            
        }

        /// <summary>
        /// Folds every glyph outline into one path with Skia's union operation, starting from an
        /// empty path, so overlapping glyphs merge into a single outline. Empty input gives an
        /// empty path. Enumerating the glyphs here is what makes CreateLettering update
        /// LetterBounds.
        /// </summary>
        private SKPath UnionLetteringPaths(IEnumerable<SKPath> paths)
        {
            var unionPath = new SKPath();
            foreach (SKPath path in paths)
            {
                unionPath = unionPath.Op(path, SKPathOp.Union);
            }

            return unionPath;
        }

        /// <summary>
        /// Rebuilds the outline from text and properties and returns true, or returns false with no
        /// change when nothing differs. The properties are copied into a new instance, so later
        /// edits to the caller's object do not reach this element. When IsNewElementAdded is set,
        /// the size 21 is written into the caller's object before the copy.
        /// </summary>
        public bool SetLetteringProperties(string text, LetteringProperties properties, bool IsNewElementAdded=false)
        {
            bool TextCreatesValidBoundingBox(string textToTry)
            {
                // Count() forces the iterator to run to the end just to learn whether any outline
                // comes out. That run overwrites LetterBounds, which the finally block puts back.
                SKRect copyOfBounds = LetterBounds;

                try
                {
                    var paths = CreateLettering(textToTry, properties, LetterBounds);
                    if (paths == null || paths.Count() == 0)
                    {
                        return false;
                    }
                    return true;
                }
                finally
                {
                    LetterBounds = copyOfBounds;
                }
            }

            // Empty or unchanged text, combined with properties equal by ==, counts as no change.
            // Example: passing the current Letters and the same properties instance returns false
            // without rebuilding.
            if (string.IsNullOrEmpty(text) || text == this.Letters)
            {
                if (LetterProperties == properties)
                {
                    return false;
                }
            }

            // Whitespace-only text keeps the current Letters while the new properties still apply.
            if (string.IsNullOrWhiteSpace(text))
            {
                text = this.Letters;
            }

            if (IsNewElementAdded)
            {
                // A newly added element always starts at size 21, whatever size was passed.
                properties.SizeInMm = 21;
            }

            // If the text yields no glyph outlines at all, the previous Letters are shaped
            // instead.
            if (!TextCreatesValidBoundingBox(text))
            {
                text = this.Letters;
            }

            this.Letters = text;
            this.LetterProperties = new LetteringProperties
            {
                FontFamilyKey = properties.FontFamilyKey,
                FontStyleKey = properties.FontStyleKey,
                SizeInMm = properties.SizeInMm,
                Gap = properties.Gap,
                LineHeight = properties.LineHeight,
                Alignment = properties.Alignment
            };
            // Lettering is always stored with the even-odd rule, which overrides any fill rule set
            // earlier.
            FillRule = FillRule.evenodd;

            // The current LetterBounds supplies the alignment anchor. It is replaced once the
            // union has consumed every glyph, and only then is the union's SVG data stored.
            var paths = CreateLettering(text, properties, LetterBounds);
            SKPath unionPath = UnionLetteringPaths(paths);
            this.SetPathD(unionPath.ToSvgPathData());
            return true;
        }
        /// <summary>
        /// Null arguments keep the current setting. For example, passing only a new size re-shapes
        /// with the existing font keys, gap, line height and alignment. The new-element flag is
        /// never set from this overload.
        /// </summary>
        public bool SetLetteringProperties(string text, string fontFamilyKey, string fontStyleKey, decimal? sizeInMm, int? gap, double? lineHeight, LetteringAlignment? alignment)
        {
            LetteringProperties tempProperties = new LetteringProperties
            {
                FontFamilyKey = fontFamilyKey ?? this.LetterProperties.FontFamilyKey,
                FontStyleKey = fontStyleKey ?? this.LetterProperties.FontStyleKey,
                SizeInMm = sizeInMm != null ? (decimal)sizeInMm : this.LetterProperties.SizeInMm,
                Gap = gap != null ? (int)gap : this.LetterProperties.Gap,
                LineHeight = lineHeight != null ? (double)lineHeight : this.LetterProperties.LineHeight,
                Alignment = alignment != null ? (LetteringAlignment)alignment : this.LetterProperties.Alignment
            };

            return this.SetLetteringProperties(text, tempProperties);
        }

        public IEnumerable<SKPath> GetLetteringPaths()
        {
            // Returns null when no typeface is found for the stored keys, rather than using the
            // default typeface that CreateLettering would fall back to. The returned sequence is
            // lazy, and enumerating it to the end rewrites LetterBounds.
            var typeface = CraftingDocument.LetteringHelper?.TypefaceFromFamilyName(LetterProperties?.FontFamilyKey ?? "", LetterProperties.FontStyleKey ?? "");
            if (typeface != null)
            {
                return this.CreateLettering(this.Letters, LetterProperties, LetterBounds);
            }
            return null;
        }

        private void SetLetteringPosition(string boundsLeft)
        {
            // An unparsable value leaves LetterBounds unchanged. A parsed value resets the bounds
            // to zero width at that x, with Top and Bottom set to 0, so the width has to be
            // applied afterwards.
            if (float.TryParse(boundsLeft, NumberStyles.Float, CultureInfo.InvariantCulture, out float left))
            {
                this.LetterBounds = new SKRect
                {
                    Left = left,
                    Right = left
                };
            }

        }
        private void SetLetteringWidth(string boundsWidth)
        {
            // Keeps the current Left and extends the bounds right by the width. Example: a left of
            // 12.5 followed by a width of 40 gives 12.5..52.5, and Top and Bottom become 0.
            if (float.TryParse(boundsWidth, NumberStyles.Float, CultureInfo.InvariantCulture, out float width))
            {
                float left = this.LetterBounds.Left;
                this.LetterBounds = new SKRect
                {
                    Left = left,
                    Right = left + width
                };
            }
        }

        public void Write(XmlWriter xtw, bool includeChildElements)
        {
            // Numbers are written in the invariant culture so the file reads back the same under
            // any locale.
            xtw.WriteStartElement("lettering");
            xtw.WriteAttributeString("letters", this.Letters);
            xtw.WriteAttributeString("font-family-key", LetterProperties.FontFamilyKey ?? "");
            xtw.WriteAttributeString("font-style-key", LetterProperties.FontStyleKey ?? "");
            xtw.WriteAttributeString("letters-size", LetterProperties.SizeInMm.ToString(CultureInfo.InvariantCulture));
            xtw.WriteAttributeString("letters-gap", LetterProperties.Gap.ToString(CultureInfo.InvariantCulture));
            xtw.WriteAttributeString("line-height", LetterProperties.LineHeight.ToString(CultureInfo.InvariantCulture));
            xtw.WriteAttributeString("letter-alignment", LetterProperties.GetAlignment());
            // Only the Left and Width of the bounds are stored; Top and Bottom are not kept.
            xtw.WriteAttributeString("letter-bounds-left", this.LetterBounds.Left.ToString(CultureInfo.InvariantCulture));
            xtw.WriteAttributeString("letter-bounds-width", this.LetterBounds.Width.ToString(CultureInfo.InvariantCulture));
            xtw.WriteAttributeString("crafting-type", this.GetCraftingPathType());
            // Lower-cased so it matches the exact "true" check in Read.
            xtw.WriteAttributeString("crafting-disableresize", IsDisableResize.ToString().ToLower());

            if (this.PenType != null)
            {
                xtw.WriteAttributeString("pen-type", this.PenType);
            }

            if (this.Fill.HasValue)
            {
                var fill = this.Fill.Value;
                // Colours are written as # followed by two lowercase hex digits per channel.
                // Example: r 255, g 0, b 16 gives #ff0010.
                xtw.WriteAttributeString("fill", "#" + fill.r.ToString("x2") + fill.g.ToString("x2") + fill.b.ToString("x2"));
                // The fill rule is written whether or not a fill colour is set.
                xtw.WriteAttributeString("fill-rule", FillRule == CraftingDocumentNS.FillRule.evenodd ? "evenodd" : "nonzero");
            }
            else
            {
                xtw.WriteAttributeString("fill", "none");
                xtw.WriteAttributeString("fill-rule", FillRule == CraftingDocumentNS.FillRule.evenodd ? "evenodd" : "nonzero");
            }




            // Stroke colour and width are written only together, and a colour without a width is
            // saved as stroke none.
            if (this.Stroke.HasValue && this.StrokeWidth.HasValue)
            {
                var stroke = this.Stroke.Value;
                var width = this.StrokeWidth.Value;
                xtw.WriteAttributeString("stroke", "#" + stroke.r.ToString("x2") + stroke.g.ToString("x2") + stroke.b.ToString("x2"));
                xtw.WriteAttributeString("stroke-width", width.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                xtw.WriteAttributeString("stroke", "none");
            }

            // Cut and gap lengths are saved only for perforated cuts, and stroke opacity only for
            // the two guide types. Other path types do not write these values.
            if( PathType == CraftingPathType.perforated_cut)
            {
                if (StrokeCutLength.HasValue)
                {
                    var cutLength = this.StrokeCutLength.Value;
                    xtw.WriteAttributeString("stroke-cut-length", cutLength.ToString(CultureInfo.InvariantCulture));
                }
                if (StrokeGapLength.HasValue)
                {
                    var gapLength = this.StrokeGapLength.Value;
                    xtw.WriteAttributeString("stroke-gap-length", gapLength.ToString(CultureInfo.InvariantCulture));
                }
            }
            if (PathType == CraftingPathType.guide)
            {
                if (StrokeOpacity.HasValue)
                {
                    var opacity = this.StrokeOpacity.Value;
                    xtw.WriteAttributeString("stroke-opacity", opacity.ToString(CultureInfo.InvariantCulture));
                }
            }

            if (PathType == CraftingPathType.capturematguide)
            {
                if (StrokeOpacity.HasValue)
                {
                    var opacity = this.StrokeOpacity.Value;
                    xtw.WriteAttributeString("stroke-opacity", opacity.ToString(CultureInfo.InvariantCulture));
                }
            }

            if (this.GuideColor.HasValue)
            {
                var guideColor = GetCraftingGuideColor(this.GuideColor.Value);
                xtw.WriteAttributeString("guide-color", guideColor);
            }

            {
                var materialColor = MaterialColor;
                // Material colour is always written, so Read's white default applies only to files
                // that lack it.
                xtw.WriteAttributeString("material-color", "#" + materialColor.r.ToString("x2") + materialColor.g.ToString("x2") + materialColor.b.ToString("x2"));
            }
            // Protected elements leave out d and write the key id, vector and encrypted text
            // instead.
            if (IsProtected)
            {
                xtw.WriteAttributeString("key", KeyID);
                xtw.WriteAttributeString("vector", InitializationVector);
                xtw.WriteAttributeString("encrypted", EncryptedData);
            }
            else
            {
                xtw.WriteAttributeString("d", this.SvgPathData);
            }

            // transform
            ElementFactory.WriteTransformAndName(xtw, this.Transform, this.Name);

            xtw.WriteEndElement();
        }

        /// <summary>
        /// White, used for new elements and whenever material-color is missing or fails to parse.
        /// </summary>
        static private CraftingDocumentRGB DefaultMaterialColor()
        {
            return new CraftingDocumentRGB
            {
                r = 255,
                g = 255,
                b = 255
            };
        }

        /// <summary>
        /// Fills this element from a lettering node's attributes. It throws
        /// CraftingDocumentOpenSaveException when there is neither a d attribute nor the full key,
        /// vector and encrypted trio. LetterProperties is edited in place rather than replaced, and
        /// the outline is taken from d as stored without shaping Letters again.
        /// </summary>
        public void Read(XmlNode node)
        {
            var xnodeName = node.Attributes.GetNamedItem("name");
            if (xnodeName != null) { this.Name = xnodeName.Value; }
            var xnodeLetters = node.Attributes.GetNamedItem("letters");
            if (xnodeLetters != null) { this.Letters = xnodeLetters.Value; }

            var xnodeFfamily = node.Attributes.GetNamedItem("font-family-key");
            // A missing font key keeps the current value rather than clearing it.
            LetterProperties.FontFamilyKey = xnodeFfamily?.Value ?? LetterProperties.FontFamilyKey;
            var xnodeFstyle = node.Attributes.GetNamedItem("font-style-key");
            LetterProperties.FontStyleKey = xnodeFstyle?.Value ?? LetterProperties.FontStyleKey;

            var xnodeFsize = node.Attributes.GetNamedItem("letters-size");
            // Missing size, gap, line height and alignment fall back to 20, 0, 1.2 and left
            // respectively.
            if (xnodeFsize != null) { this.LetterProperties.SetLettersSize(xnodeFsize.Value); }
            else { this.LetterProperties.SetLettersSize("20"); }
            var xnodeGap = node.Attributes.GetNamedItem("letters-gap");
            if (xnodeGap != null) { this.LetterProperties.SetLettersGap(xnodeGap.Value); }
            else { this.LetterProperties.SetLettersGap("0"); }

            var lineHeight = node.Attributes.GetNamedItem("line-height");
            if (lineHeight != null) { this.LetterProperties.SetLineHeight(lineHeight.Value); }
            else { this.LetterProperties.SetLineHeight("1.2"); }

            var xnodeIsDisableResize = node.Attributes.GetNamedItem("crafting-disableresize");
            if (xnodeIsDisableResize != null)
            {
                // Only the exact string true enables it; any other value clears it.
                IsDisableResize = xnodeIsDisableResize.Value == "true" ? true : false;
            }
            var xnodeAlignment = node.Attributes.GetNamedItem("letter-alignment");
            if (xnodeAlignment != null) { this.LetterProperties.SetAlignment(xnodeAlignment.Value); }
            else { this.LetterProperties.SetAlignment("left"); }

            var xnodeLeft = node.Attributes.GetNamedItem("letter-bounds-left");
            // Position must be applied before width, because SetLetteringWidth builds on the Left
            // that was just set.
            if (xnodeLeft != null) { this.SetLetteringPosition(xnodeLeft.Value); }
            var xnodeWidth = node.Attributes.GetNamedItem("letter-bounds-width");
            if (xnodeWidth != null) { this.SetLetteringWidth(xnodeWidth.Value); }

            var xnodeCraftingType = node.Attributes.GetNamedItem("crafting-type");
            if (xnodeCraftingType != null)
            {
                this.SetCraftingPathType(xnodeCraftingType.Value);
            }
            var xnodePenType = node.Attributes.GetNamedItem("pen-type");
            if (xnodePenType != null)
            {
                PenType = xnodePenType.Value;
            }
            var xnodeFill = node.Attributes.GetNamedItem("fill");
            // A missing fill is read as none.
            if (xnodeFill != null) { this.SetFillColour(xnodeFill.Value); }
            else { this.SetFillColour("none"); }

            var xnodeGuideColor = node.Attributes.GetNamedItem("guide-color");
            // Without the attribute, the current guide colour is kept.
            if (xnodeGuideColor != null) { this.SetCraftingGuideColor(xnodeGuideColor.Value); }

 
            var xnodeMaterialColor = node.Attributes.GetNamedItem("material-color");  
            if(xnodeMaterialColor == null)
            {
                this.MaterialColor = DefaultMaterialColor();
            }
            else
            {
                try
                {
                    // Any failure in FromHex falls back to white instead of failing the whole
                    // read.
                    var materialColor = CraftingDocumentRGB.FromHex(xnodeMaterialColor.Value);
                    this.MaterialColor = materialColor;
                }
                catch (System.Exception)
                {
                    this.MaterialColor = DefaultMaterialColor();                   
                }
            }
            
            // FillRule
            var xnodeFillRule = node.Attributes.GetNamedItem("fill-rule");
            if (xnodeFillRule != null)
            {
                SetFillRule(xnodeFillRule.Value);
            }

            var xnodeFillOpacity = node.Attributes.GetNamedItem("fill-opacity");
            if (xnodeFillOpacity != null)
            {
                SetFillOpacity(xnodeFillOpacity.Value);
            }
            else
            {
                // Fill opacity defaults to 1.0 when the attribute is absent.
                SetFillOpacity("1.0");
            }
            
            // 'd' OR 'key', 'vector', 'encrypted'
            var xnodeProtected_KeyId = node.Attributes.GetNamedItem("key");
            var xnodeProtected_InitializationVector = node.Attributes.GetNamedItem("vector");
            var xnodeProtected_EncryptedData = node.Attributes.GetNamedItem("encrypted");
            // All three protection attributes must be present; a partial set is ignored.
            if (xnodeProtected_KeyId != null && xnodeProtected_InitializationVector != null && xnodeProtected_EncryptedData != null)
            {
                this.KeyID = xnodeProtected_KeyId.Value;
                this.InitializationVector = xnodeProtected_InitializationVector.Value;
                this.EncryptedData = xnodeProtected_EncryptedData.Value;
                this.IsProtected = true;
            }

            var xnodeD = node.Attributes.GetNamedItem("d");
            if (xnodeD != null)
            {
                SetPathD(xnodeD.Value);
                this.IsProtected = false; // if there was a 'key' that would be ignored
            }


            // An element with no d and no complete protection trio is rejected.
            if (xnodeD == null && !this.IsProtected)
            {
                throw new CraftingDocumentOpenSaveException("Bad ccm.path element data.", innerException: null);
            }

            var xnodeStroke = node.Attributes.GetNamedItem("stroke");

            // A missing stroke reads as none; width, lengths and opacity are applied only when
            // present.
            if (xnodeStroke != null) { SetStrokeColour(xnodeStroke.Value); }
            else { SetStrokeColour("none"); }

            var xnodeStrokeWidth = node.Attributes.GetNamedItem("stroke-width");
            if (xnodeStrokeWidth != null)
            {
                SetStrokeWidth(xnodeStrokeWidth.Value);
            }

            var xnodeStrokeCutLength = node.Attributes.GetNamedItem("stroke-cut-length");
            if (xnodeStrokeCutLength != null)
            {
                SetStrokeCutLength(xnodeStrokeCutLength.Value);
            }

            var xnodeStrokeGapLength = node.Attributes.GetNamedItem("stroke-gap-length");
            if (xnodeStrokeGapLength != null)
            {
                SetStrokeGapLength(xnodeStrokeGapLength.Value);
            }

            var xnodeStrokeOpacity = node.Attributes.GetNamedItem("stroke-opacity");
            if (xnodeStrokeOpacity != null)
            {
                SetStrokeOpacity(xnodeStrokeOpacity.Value);
            }

            // transform
            var xnodeTransform = node.Attributes.GetNamedItem("transform");
            if (xnodeTransform != null)
            {
                // An unparsable transform keeps the previous Transform.
                if (ElementFactory.TryParse(xnodeTransform.Value, out CraftingMatrix transform))
                {
                    Transform = transform;
                }
            }

            // note that ccm.path has no child elements
        }

        // building block for encryption, from ICraftingElementProtectable
        public byte[] GetDataToEncrypt()
        {
            // The encryption input is the UTF-8 bytes of the path data; null means there is
            // nothing to protect.
            if (string.IsNullOrEmpty(this.SvgPathData))
            {
                return null;
            }

            return Encoding.UTF8.GetBytes(this.SvgPathData);
        }

        // building block for decryption, from ICraftingElementProtectable
        public void SetDecryptedData(byte[] decryptedData)
        {
            // Decrypted bytes are decoded as UTF-8 and pass through SetPathD, just like a d
            // attribute that was read.
            this.SetPathD(Encoding.UTF8.GetString(decryptedData));
        }

        /// <summary>
        /// Pen, cut, score, perforated cut, engrave and deboss all count as cutting. Draw compares
        /// this value with its usage filter.
        /// </summary>
        public CraftingUsage Usage =>
            this.PathType switch
            {
            CraftingPathType.pen or CraftingPathType.cut or CraftingPathType.score or CraftingPathType.perforated_cut or CraftingPathType.engrave or CraftingPathType.deboss => CraftingUsage.cutting,
            CraftingPathType.print => CraftingUsage.printing,
            CraftingPathType.guide => CraftingUsage.guide,
            CraftingPathType.capturematguide => CraftingUsage.capturematguide,
            _ => CraftingUsage.none
        };


        // from ICraftingElementProtectable
        public bool IsProtected
        {
            get => this._isProtected;
            set
            {
                this._isProtected = value;
            }
        }

        public string EncryptedData { get; set; }
        public string InitializationVector { get; set; }
        public string KeyID { get; set; }

        /// <summary>
        /// New elements are cut paths until a crafting type is set.
        /// </summary>
        public CraftingPathType PathType { get; set; } = CraftingPathType.cut;
        /// <summary>
        /// Starts as a fresh instance because Read and the size-only overload read and edit the
        /// existing properties.
        /// </summary>
        public LetteringProperties LetterProperties { get; set; } = new LetteringProperties();
        public CraftingDocumentRGB MaterialColor { get; set; } = DefaultMaterialColor();
    }
}
