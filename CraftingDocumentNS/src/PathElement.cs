/*
 * Represents one vector path in a crafting document: SVG path data plus a crafting path type,
 * material and guide colour, stroke settings and protection state. Read fills the properties from
 * an XML node's attributes, Write emits them again, and protected paths carry key, vector and
 * encrypted strings in place of the "d" data. Drawing, both bounds methods and GetSegments each
 * re-parse SvgPathData into an SKPath on every call and return nothing when the data is empty or
 * unparsable. Selection depends on the hidden and locked flags, and Usage, derived from PathType,
 * drives the draw filter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using SkiaSharp;

namespace CraftingDocumentNS
{
    internal class PathElement : ElementWithStrokeAndFill, ICraftingDocumentElement, ICloneable, ICraftingElementXml, ICraftingElementDrawable, ICraftingDocumentPathElement, ICraftingElementLeaf, ICraftingElementProtectable
    {
        /// <summary>
        /// Written only through the IsSelected setter, which is also what IsHidden and IsLocked use
        /// to clear it.
        /// </summary>
        private bool _isSelected;
        private bool _isHidden;
        private bool _isLocked;
        private bool _isProtected;
        private bool _isDisableResize;

        /// <summary>
        /// Stays cut when Read finds no crafting-type or an unrecognised one, because
        /// SetCraftingPathType leaves the value untouched in that case.
        /// </summary>
        public CraftingPathType PathType { get; set; } = CraftingPathType.cut;
        /// <summary>
        /// Starts as white (255, 255, 255); Draw skips this element when the draw parameters ask
        /// for a different material colour.
        /// </summary>
        public CraftingDocumentRGB MaterialColor { get; set; } = DefaultMaterialColor();
        public bool IsTransformed { get; set; }
        public bool IsCuttingCompleted { get; set; } 
        public bool IsShiftIgnored { get; set; }
        public string PenType { get; set; }
        public CraftingGuideColor? GuideColor {  get; set; }

        /// <summary>
        /// A path is a leaf, so it always reports an empty child list.
        /// </summary>
        public IEnumerable<ICraftingDocumentElement> Children => Array.Empty<ICraftingDocumentElement>();

        public bool IsSelected 
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Refuses selection while locked or hidden: after IsLocked = true, setting
                // IsSelected = true still leaves it false, and unlocking later does not bring the
                // selection back.
                if(_isLocked || _isHidden)
                {
                    _isSelected = false;
                }
                else
                {
                    _isSelected = value;
                }
            }
        }
        public bool ForMultiply { get; set; }
        public bool IsOutsideCanvas { get; set; }
        public CraftingMatrix Transform { get; set; }
        public string Name { get; set; }
        public int Identifier { get; set; }
        public ICraftingDocumentElement Parent { get; set; }

        /// <summary>
        /// Gives the bounds of the geometry alone, with no stroke width, after applying the
        /// element's total matrix; returns null when the path data is empty or cannot be parsed.
        /// </summary>
        public SKRect? TightTransformedBoundingRect()
        {
            var svgPathData = this.SvgPathData;
            if (string.IsNullOrEmpty(svgPathData))
            {
                return null;
            }
            var path = SKPath.ParseSvgPathData(svgPathData);
            if (path == null)
            {
                return null;
            }
            // Transform changes the parsed path in place, so TightBounds is measured in the space
            // that the total matrix maps into.
            path.Transform(CraftingExtensions.GetTotalMatrix(this));
            return path.TightBounds;
        }

        /// <summary>
        /// These explicit interface members pass through to the inherited stroke and fill
        /// properties; FillRule and FillOpacity can only be read through the interface.
        /// </summary>
        CraftingDocumentRGB? ICraftingDocumentPathElement.Fill { get => Fill; set => Fill = value; }
        CraftingDocumentRGB? ICraftingDocumentPathElement.Stroke { get => Stroke; set => Stroke = value; }
        FillRule ICraftingDocumentPathElement.FillRule => this.FillRule;
        float? ICraftingDocumentPathElement.StrokeWidth { get => StrokeWidth; set => StrokeWidth = value; }
        float? ICraftingDocumentPathElement.FillOpacity => FillOpacity;
        float? ICraftingDocumentPathElement.StrokeOpacity { get => StrokeOpacity; set => StrokeOpacity = value; }
        float? ICraftingDocumentPathElement.StrokeCutLength { get => StrokeCutLength; set => StrokeCutLength = value; }
        float? ICraftingDocumentPathElement.StrokeGapLength { get => StrokeGapLength; set => StrokeGapLength = value; }

        /// <summary>
        /// Unlike TightTransformedBoundingRect, it uses the matrix the caller passes in and leaves
        /// the result to PathRenderer.Bound, which is given the element and so can use its stroke
        /// settings.
        /// </summary>
        public SKRect? BoundingRectWithStrokesEtc(SKMatrix elementTotalMatrix)
        {
            var svgPathData = this.SvgPathData;
            if (string.IsNullOrEmpty(svgPathData))
            {
                return null;
            }
            var path = SKPath.ParseSvgPathData(svgPathData);
            if (path == null)
            {
                return null;
            }
            // Only "evenodd" maps to EvenOdd, and every other rule becomes Winding (nonzero), to
            // match the fill-rule attribute that Write emits.
            path.FillType = this.FillRule == FillRule.evenodd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            var objv = new PathRenderer()
            {
                path = path,
                ctm = elementTotalMatrix,
                elem = this,
            };
            return objv.Bound();
        }

        public void Draw(SKCanvas canvas, SKMatrix ctm, CanvasDrawParams drawParams)
        {
            // Both filters must pass for the path to draw. For example, with UsageToDraw =
            // printing, a path of type cut has Usage cutting and is skipped.
            if(drawParams.MaterialColorToDraw != null)
            {
                if (!this.MaterialColor.Equals(drawParams.MaterialColorToDraw.Value))
                {
                    return;
                }
            }
            if (drawParams.UsageToDraw != null)
            {
                if (this.Usage != drawParams.UsageToDraw.Value)
                {
                    return;
                }
            }
            // Path data that is empty or cannot be parsed draws nothing and raises no error.
            var svgPathData = this.SvgPathData;
            if (string.IsNullOrEmpty(svgPathData))
            {
                return;
            }
            var path = SKPath.ParseSvgPathData(svgPathData);
            if (path == null)
            {
                return;
            }
            path.FillType = this.FillRule == FillRule.evenodd ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
            var pr = new PathRenderer()
            {
                path = path,
                ctm = ctm,
                drawParams = drawParams,
                elem = this,
                canvas = canvas,
            };
            pr.Draw();
        }

        /// <summary>
        /// Selection state is copied before IsHidden and IsLocked are set. Setting either to true
        /// then clears the selection on the copy. Identifier, Parent and the cut-state flags are
        /// not copied.
        /// </summary>
        public object Clone()
        {
            return new PathElement
            {
                Transform = (CraftingMatrix)(this.Transform?.Clone()),
                ForMultiply = this.ForMultiply,
                Name = this.Name,
                IsSelected = this.IsSelected,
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

        internal void SetCraftingPathType(string pathType)
        {
            // Matching is exact and case-sensitive; null or an unknown string leaves PathType
            // unchanged. "perforated cut", with a space, is the inverse of GetCraftingPathType, so
            // Write followed by Read round-trips the type.
            if (pathType?.Equals("print") == true)
            {
                PathType = CraftingPathType.print;
            }
            else if (pathType?.Equals("pen") == true)
            {
                PathType = CraftingPathType.pen;
            }
            else if (pathType?.Equals("cut") == true)
            {
                PathType = CraftingPathType.cut;
            }
            else if (pathType?.Equals("perforated cut") == true)
            {
                PathType = CraftingPathType.perforated_cut;
            }
            else if (pathType?.Equals("score") == true)
            {
                PathType = CraftingPathType.score;
            }
            else if (pathType?.Equals("engrave") == true)
            {
                PathType = CraftingPathType.engrave;
            }
            else if (pathType?.Equals("deboss") == true)
            {
                PathType = CraftingPathType.deboss;
            }
            else if (pathType?.Equals("guide") == true)
            {
                PathType = CraftingPathType.guide;
            }
            else if (pathType?.Equals("capturematguide") == true)
            {
                PathType = CraftingPathType.capturematguide;
            }
        }
        internal string GetCraftingPathType()
        {
            // Any enum value not listed is written as "cut".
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
                _ => "cut",
            };
        }

        internal void SetCraftingGuideColor(string color)
        {
            // Resetting to null first means that a null or unrecognised string clears the guide
            // colour; the names are distinct, so at most one of the following checks matches.
            GuideColor = null;
            if (color?.Equals("red") == true)
            {
                GuideColor = CraftingGuideColor.Red;
            }
            if (color?.Equals("yellow") == true)
            {
                GuideColor = CraftingGuideColor.Yellow;
            }
            if (color?.Equals("green") == true)
            {
                GuideColor = CraftingGuideColor.Green;
            }
            if (color?.Equals("cyan") == true)
            {
                GuideColor = CraftingGuideColor.Cyan;
            }
            if (color?.Equals("blue") == true)
            {
                GuideColor = CraftingGuideColor.Blue;
            }
            if (color?.Equals("magenta") == true)
            {
                GuideColor = CraftingGuideColor.Magenta;
            }
        }
        internal string GetCraftingGuideColor(CraftingGuideColor guideColor)
        {
            // Reads the argument rather than the property. An unknown enum value gives "", which
            // Write would emit as guide-color="" and Read would turn back into null.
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
        /// Copies only the stroke, fill, pen, path-type and guide values plus the material colour;
        /// FillRule, FillOpacity, Transform and the path data are left as they were.
        /// </summary>
        public void SetPathProperties(PathProperties properties, CraftingDocumentRGB materialColor)
        {
            PathType = properties.PathType;
            PenType = properties.PenType;
            Stroke = properties.Stroke;
            StrokeWidth = properties.StrokeWidth;
            StrokeCutLength = properties.StrokeCutLength;
            StrokeGapLength = properties.StrokeGapLength;
            StrokeOpacity = properties.StrokeOpacity;
            Fill = properties.Fill;
            GuideColor = properties.GuideColor;
            MaterialColor = materialColor;

        }

        /// <summary>
        /// Lazy iterator: nothing is parsed until enumeration starts. The path is transformed by
        /// matrixToApply before it is walked, so the coordinates are already mapped.
        /// </summary>
        public IEnumerable<PathElementSegment> GetSegments(SKMatrix matrixToApply)
        {
            if (string.IsNullOrEmpty(this.SvgPathData))
            {
                yield break;
            }
            var path = SKPath.ParseSvgPathData(this.SvgPathData);
            if (path == null)
            {
                yield break;
            }
            path.Transform(matrixToApply);            
            // Four slots, because the iterator writes up to four points for a cubic (start, two
            // controls, end).
            var pts = new SKPoint[4];
            // Every yielded segment shares this one points4 array, and the next step overwrites
            // it, so a caller that keeps segments must copy the coordinates first. Slots a verb
            // does not copy keep values from earlier segments.
            var ret = new PathElementSegment();
            ret.points4 = new (float, float)[4];
            void CopyPoints(int nFrom, int nTo)
            {
                for (int i = nFrom; i <= nTo; i++)
                {
                    ret.points4[i].Item1 = pts[i].X;
                    ret.points4[i].Item2 = pts[i].Y;
                }
            }
            // forceClose is false, so no closing line is added. Close verbs are also skipped
            // below, so a closed contour yields no closing segment.
            using (var iter = path.CreateIterator(false))
            {
                for (bool bSeenDone = false; !bSeenDone;)
                {
                    var verb = iter.Next(pts);
                    switch (verb)
                    {
                        case SKPathVerb.Move:
                            ret.type = PathElementSegmentType.moveTo;
                            CopyPoints(0, 1);
                            yield return ret;
                            break;
                        case SKPathVerb.Line:
                            ret.type = PathElementSegmentType.lineTo;
                            CopyPoints(0, 1);
                            yield return ret;
                            break;
                        // Quadratics are raised to cubics: each cubic control point lies
                        // two-thirds of the way toward the quad control point. For P0=(0,0),
                        // P1=(3,3), P2=(6,0) this gives controls (2,2) and (4,2), ending at (6,0).
                        case SKPathVerb.Quad:
                            ret.type = PathElementSegmentType.cubicBezierTo;
                            {
                                var pt0 = pts[0];
                                var pt1 = pts[1];
                                var pt2 = pts[2];
                                ret.points4[0].Item1 = pt0.X;
                                ret.points4[0].Item2 = pt0.Y;
                                ret.points4[1].Item1 = pt0.X + 2.0f/3.0f * (pt1.X - pt0.X);
                                ret.points4[1].Item2 = pt0.Y + 2.0f/3.0f * (pt1.Y - pt0.Y);
                                ret.points4[2].Item1 = pt2.X + 2.0f/3.0f * (pt1.X - pt2.X);
                                ret.points4[2].Item2 = pt2.Y + 2.0f/3.0f * (pt1.Y - pt2.Y);
                                ret.points4[3].Item1 = pt2.X;
                                ret.points4[3].Item2 = pt2.Y;
                            }
                            yield return ret;
                            break;
                        // Conic segments yield nothing, so curves stored as conics are missing
                        // from the output.
                        case SKPathVerb.Conic:
                            break;
                        case SKPathVerb.Cubic:
                            ret.type = PathElementSegmentType.cubicBezierTo;
                            CopyPoints(0, 3);
                            yield return ret;
                            break;
                        case SKPathVerb.Close:
                            break;
                        // Done is the only exit from the loop.
                        case SKPathVerb.Done:
                            bSeenDone = true;
                            break;
                    }
                }
            }
        }

        public void Write(System.Xml.XmlWriter xtw, bool includeChildElements)
        {
            // includeChildElements has no effect here, since a path has no children.
            xtw.WriteStartElement("path");
            xtw.WriteAttributeString("crafting-type", this.GetCraftingPathType());
            // bool.ToString gives "True"/"False", so it is lowercased to match Read, which accepts
            // only the exact string "true".
            xtw.WriteAttributeString("crafting-disableresize", this.IsDisableResize.ToString().ToLower());
            if (this.PenType != null)
            {
                xtw.WriteAttributeString("pen-type", this.PenType);
            }
            if (this.Fill != null)
            {
                var f = this.Fill.Value;
                // Colours are written as lowercase #rrggbb; for example r=255, g=0, b=16 gives
                // "#ff0010". fill-rule is written in both branches.
                xtw.WriteAttributeString("fill", $"#{f.r:x2}{f.g:x2}{f.b:x2}");
                xtw.WriteAttributeString("fill-rule", this.FillRule == FillRule.evenodd ? "evenodd" : "nonzero");
            }
            else
            {
                xtw.WriteAttributeString("fill", "none");
                xtw.WriteAttributeString("fill-rule", this.FillRule == FillRule.evenodd ? "evenodd" : "nonzero");
            }
            // A stroke colour without a width, or a width without a colour, is written as
            // stroke="none".
            if (this.Stroke != null && this.StrokeWidth != null)
            {
                var f = this.Stroke.Value;
                var d = this.StrokeWidth.Value;
                xtw.WriteAttributeString("stroke", $"#{f.r:x2}{f.g:x2}{f.b:x2}");
                // Invariant culture keeps '.' as the decimal separator, so 0.5 is written "0.5"
                // and never "0,5".
                xtw.WriteAttributeString("stroke-width", $"{d.ToString(CultureInfo.InvariantCulture)}");
            }
            else
            {
                xtw.WriteAttributeString("stroke", "none");
            }

            // Cut and gap lengths are written only for perforated cuts, and stroke-opacity only
            // for guide and capture-mat-guide paths; in every other case these values are dropped
            // on save.
            if (this.PathType == CraftingPathType.perforated_cut)
            {
                if(this.StrokeCutLength != null)
                {
                    var d = this.StrokeCutLength.Value;
                    xtw.WriteAttributeString("stroke-cut-length", $"{d.ToString(CultureInfo.InvariantCulture)}");
                }
                if(this.StrokeGapLength != null)
                {
                    var d = this.StrokeGapLength.Value;
                    xtw.WriteAttributeString("stroke-gap-length", $"{d.ToString(CultureInfo.InvariantCulture)}");
                }
            }

            if(this.PathType == CraftingPathType.guide)
            {
                if(this.StrokeOpacity != null)
                {
                    var d = this.StrokeOpacity.Value;
                    xtw.WriteAttributeString("stroke-opacity", $"{d.ToString(CultureInfo.InvariantCulture)}");
                }
            }

            if(this.PathType == CraftingPathType.capturematguide)
            {
                if(this.StrokeOpacity != null)
                {
                    var d = this.StrokeOpacity.Value;
                    xtw.WriteAttributeString("stroke-opacity", $"{d.ToString(CultureInfo.InvariantCulture)}");
                }
            }

            if(this.GuideColor != null)
            {
                xtw.WriteAttributeString("guide-color", this.GetCraftingGuideColor(this.GuideColor.Value));
            }

            {
                // The material colour is always written, so a reload keeps it instead of falling
                // back to the default.
                var mc = this.MaterialColor;
                xtw.WriteAttributeString("material-color", $"#{mc.r:x2}{mc.g:x2}{mc.b:x2}");
            }

            // A protected path writes the key, vector and encrypted strings and leaves out "d", so
            // the plain path data is absent from its output.
            if (this.IsProtected)
            {
                xtw.WriteAttributeString("key", this.KeyID);
                xtw.WriteAttributeString("vector", this.InitializationVector);
                xtw.WriteAttributeString("encrypted", this.EncryptedData);
            }
            else
            {
                xtw.WriteAttributeString("d", this.SvgPathData);
            }
            ElementFactory.WriteTransformAndName(xtw, this.Transform, Name);

            xtw.WriteEndElement();
        }

        private static CraftingDocumentRGB DefaultMaterialColor()
        {
            // Builds a fresh value on each call.
            return new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
        }

        public void Read(System.Xml.XmlNode node)
        {
            // Attributes are read in a fixed order. Most missing attributes leave their properties
            // unchanged, but fill, stroke and fill-opacity get explicit defaults and material
            // colour falls back to white.
            var nodeName = node.Attributes.GetNamedItem("name");
            if(nodeName != null)
            {
                this.Name = nodeName.Value;
            }
            var craftingType = node.Attributes.GetNamedItem("crafting-type");
            if (craftingType != null)
            {
                this.SetCraftingPathType(craftingType.Value);
            }
            var disableResize = node.Attributes.GetNamedItem("crafting-disableresize");
            if (disableResize != null)
            {
                // Only the exact string "true" sets the flag; "True" or "1" clears it.
                this.IsDisableResize = disableResize.Value == "true" ? true : false;
            }
            var penType = node.Attributes.GetNamedItem("pen-type");
            if (penType != null)
            {
                this.PenType = penType.Value;
            }
            var fill = node.Attributes.GetNamedItem("fill");
            if (fill != null)
            {
                this.SetFillColour(fill.Value);
            }
            else
            {
                // A missing fill is treated the same as fill="none".
                this.SetFillColour("none");
            }
            var guideColor = node.Attributes.GetNamedItem("guide-color");
            if (guideColor != null)
            {
                this.SetCraftingGuideColor(guideColor.Value);
            }

            var materialColor = node.Attributes.GetNamedItem("material-color");
            if (materialColor == null)
            {
                this.MaterialColor = DefaultMaterialColor();
            }
            else
            {
                // Any exception from FromHex, such as a malformed hex string, falls back to white
                // instead of failing the whole read.
                try
                {
                    var mc = CraftingDocumentRGB.FromHex(materialColor.Value);
                    this.MaterialColor = mc;
                }
                catch(Exception)
                {
                    this.MaterialColor = DefaultMaterialColor();
                }

            }

            var fillRule = node.Attributes.GetNamedItem("fill-rule");
            if (fillRule != null)
            {
                this.SetFillRule(fillRule.Value);
            }
            var fillOpacity = node.Attributes.GetNamedItem("fill-opacity");
            if (fillOpacity != null)
            {
                this.SetFillOpacity(fillOpacity.Value);
            }
            else
            {
                // A missing fill-opacity is read as "1.0".
                this.SetFillOpacity("1.0");
            }

            var key = node.Attributes.GetNamedItem("key");
            var vector = node.Attributes.GetNamedItem("vector");
            var encrypted = node.Attributes.GetNamedItem("encrypted");
            // All three attributes are needed to mark the path protected; key and vector without
            // encrypted do not count.
            if (key != null && vector != null && encrypted != null)
            {
                this.KeyID = key.Value;
                this.InitializationVector = vector.Value;
                this.EncryptedData = encrypted.Value;
                this.IsProtected = true;
            }

            // Plain "d" data takes priority: when it is present the path is unprotected, even if
            // the encrypted triplet was also read and stays stored.
            var d = node.Attributes.GetNamedItem("d");
            if (d != null)
            {
                this.SetPathD(d.Value);
                this.IsProtected = false;
            }

            // A node with neither "d" nor a full key/vector/encrypted set fails here, unless this
            // instance was already protected before Read.
            if (d == null && !this.IsProtected)
            {
                throw new CraftingDocumentOpenSaveException("Bad ccm.path element data.");
            }

            var stroke = node.Attributes.GetNamedItem("stroke");
            if (stroke != null)
            {
                this.SetStrokeColour(stroke.Value);
            }
            else
            {
                this.SetStrokeColour("none");
            }

            var strokeWidth = node.Attributes.GetNamedItem("stroke-width");
            if(strokeWidth != null)
            {
                this.SetStrokeWidth(strokeWidth.Value);
            }

            var strokeCutLength = node.Attributes.GetNamedItem("stroke-cut-length");
            if(strokeCutLength != null)
            {
                this.SetStrokeCutLength(strokeCutLength.Value);
            }
            
            var strokeGapLength = node.Attributes.GetNamedItem("stroke-gap-length");
            if(strokeGapLength != null)
            {
                this.SetStrokeGapLength(strokeGapLength.Value);
            }

            var strokeOpacity = node.Attributes.GetNamedItem("stroke-opacity");
            if(strokeOpacity != null)
            {
                this.SetStrokeOpacity(strokeOpacity.Value);
            }

            // The transform is replaced only when it parses; otherwise the previous Transform
            // stays, which is null for a new element.
            var transform = node.Attributes.GetNamedItem("transform");
            if (transform != null)
            {
                if (ElementFactory.TryParse(transform.Value, out var t))
                {
                    this.Transform = t;
                }
            }
        }
        /// <summary>
        /// Returns the UTF-8 bytes of the path data, or null when there is none; SetDecryptedData
        /// reverses this by decoding UTF-8 into SetPathD.
        /// </summary>
        public byte[] GetDataToEncrypt()
        {
            if (this.SvgPathData == null) return null;
            return Encoding.UTF8.GetBytes(this.SvgPathData);
        }
        public void SetDecryptedData(byte[] decryptedData)
        {
            // IsProtected is not changed here, so the caller decides whether the path stays
            // protected.
            SetPathD(Encoding.UTF8.GetString(decryptedData));
        }


        public CraftingUsage Usage
        {
            get
            {
                // Pen, cut, perforated cut, score, engrave and deboss all count as cutting; Draw
                // compares this value against UsageToDraw.
                switch (this.PathType)
                {
                    case CraftingPathType.pen:
                    case CraftingPathType.cut:
                    case CraftingPathType.perforated_cut:
                    case CraftingPathType.score:
                    case CraftingPathType.engrave:
                    case CraftingPathType.deboss:
                        return CraftingUsage.cutting;
                    case CraftingPathType.print:
                        return CraftingUsage.printing;
                    case CraftingPathType.guide:
                        return CraftingUsage.guide;
                    case CraftingPathType.capturematguide:
                        return CraftingUsage.capturematguide;
                    default:
                        return CraftingUsage.none;
                }
            }
        }

        public bool IsHidden { get => _isHidden; set 
            {
                _isHidden = value;
                // Hiding clears the selection through the IsSelected setter; showing the path
                // again does not restore it.
                if(_isHidden)
                {
                    IsSelected = false;
                }
            } 
        } 
        public bool IsLocked { get => _isLocked; set 
            {
                _isLocked = value;
                // Locking clears the selection the same way, and unlocking leaves it cleared.
                if(_isLocked)
                {
                    IsSelected = false;
                }
            } 
        }
        public bool IsProtected { get => _isProtected; set => _isProtected = value; }
        public bool IsDisableResize { get => _isDisableResize; set => _isDisableResize = value; }

        /// <summary>
        /// These three strings are set by Read from the key, vector and encrypted attributes and
        /// are written back by Write when IsProtected is true.
        /// </summary>
        public string EncryptedData { get; set; }
        public string InitializationVector { get; set; }
        public string KeyID { get; set; }
    }

}
