/*
 * Wraps one SVG image as a document element. The SVG source is parsed with the Svg library, sized
 * in millimetres, rendered once to an SKPicture through Svg.Skia, and kept with its base64 data
 * for saving. Create and Read both pass a parsed document to FinishCreate, which sets width,
 * height and viewBox, renders the picture, and only then stores the document, size and picture on
 * the element. Draw replays the picture through a caller matrix with a paint chosen by usage. The
 * bounding methods either scan rendered pixels or map the millimetre rectangle. Write and Read
 * save and load the element as an XML image tag carrying a data URI, and GetDataToEncrypt and
 * SetDecryptedData move the raw SVG bytes into and out of protected form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Svg;
using SkiaSharp;
using Svg.Skia;
using Svg.Transforms;

namespace CraftingDocumentNS
{
    public class EmbeddedSvgElement : ICraftingDocumentElement, ICloneable, ICraftingDocumentImageElement, ICraftingElementXml, ICraftingElementDrawable, ICraftingElementLeaf, ICraftingElementProtectable
    {
        /// <summary>
        /// Bounds val to the range lo to hi. Read uses it to keep a parsed opacity within 0 to 1,
        /// so 1.7 becomes 1 and -0.2 becomes 0.
        /// </summary>
        static float ClampF(float val, float lo, float hi) => Math.Max(lo, Math.Min(hi, val));

        /// <summary>
        /// Draw only uses this as the paint alpha for guide and capturematguide usage, and Create
        /// sets it to 1.
        /// </summary>
        public float Opacity { get; set; }

        public bool IsTransformed { get; set; } = false;
        public bool IsCuttingCompleted { get; set; } = false;
        public bool IsShiftIgnored { get; set; } = false;

        /// <summary>
        /// Read by FinishCreate when an SVG has a percentage size and a valid viewBox: if true, the
        /// raw viewBox numbers are kept instead of being converted from pixels to millimetres.
        /// Create always builds a fresh element, so the flag only matters for Read or
        /// SetDecryptedData called on an element where it was set first.
        /// </summary>
        public bool UseOriginalWidthAndSizeInsteadConverted { get; set; } = false;
        /// <summary>
        /// Copies by reference: the clone shares the parsed document, picture and data strings with
        /// this element, and only the transform matrix is cloned. Identifier, Parent,
        /// IsCuttingCompleted and IsShiftIgnored are not carried over.
        /// </summary>
        public object Clone()
        {
            // Beyond the fields listed in the summary, _bounds, IsTransformed, IsOutsideCanvas and
            // UseOriginalWidthAndSizeInsteadConverted are also left at their defaults. IsSelected
            // is assigned before IsHidden and IsLocked, so the later setters still clear the
            // selection when either flag is true.
            return
                new EmbeddedSvgElement()
                {
                    Transform = (CraftingMatrix)Transform?.Clone(),
                    ForMultiply = ForMultiply,
                    Name = Name,
                    IsSelected = IsSelected,
                    _widthInMm = _widthInMm,
                    _heightInMm = _heightInMm,
                    Opacity = Opacity,
                    Usage = Usage,
                    _document = _document,
                    _imageHeader = _imageHeader, 
                    _imageData = _imageData,
                    _picture = _picture,
                    IsHidden = IsHidden,
                    IsLocked = IsLocked,
                    IsProtected = IsProtected,
                    IsDisableResize = IsDisableResize,
                    DpiSource = DpiSource,
                    KeyID = KeyID,
                    InitializationVector = InitializationVector,
                    EncryptedData = EncryptedData
                };
        }

        public IEnumerable<ICraftingDocumentElement> Children => Array.Empty<ICraftingDocumentElement>();
        public CraftingMatrix Transform { get; set; }
        public ICraftingDocumentElement Parent { get; set; }
        public string Name { get; set; }
        public int Identifier { get; set; }
        public int? DpiSource { get; set; }

        bool _isSelected = false;
        /// <summary>
        /// Selection cannot be true while the element is locked or hidden. Setting true on a locked
        /// element stores false.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (IsLocked || IsHidden)
                    _isSelected = false;
                else
                    _isSelected = value;
            }
        }

        bool _forMultiply = false;
        public bool ForMultiply { 
            get => _forMultiply; 
            set
            {
                _forMultiply = value;
            } }

        bool _isHidden = false;
        public bool IsHidden {
            get => _isHidden;
            set
            {
                _isHidden = value;
                // Hiding clears any selection, keeping the rule that hidden elements are never
                // selected. Un-hiding does not restore the selection.
                if (_isHidden)
                {
                    IsSelected = false;
                }
            }
        }
        bool _isLocked = false;
        public bool IsLocked
        { 
            get => _isLocked;
            set
            {
                _isLocked = value;
                // Locking clears the selection in the same way hiding does.
                if (_isLocked)
                {
                    IsSelected = false;
                }
            }
        }
        bool _isOutsideCanvas = false;
        public bool IsOutsideCanvas {
            get => _isOutsideCanvas;
            set
            {
                _isOutsideCanvas = value;
            }
        }

        public CraftingUsage Usage { get; set; } = CraftingUsage.printing;

        /// <summary>
        /// Alias of Usage for callers that ask a leaf element for the usage it contains.
        /// </summary>
        public CraftingUsage ContainedUsage { 
            get => Usage;
            set
            {
                Usage = value;
            }
        }

        bool _isDisableResize = false;

        public bool IsDisableResize
        {
            get => _isDisableResize; 
            set => _isDisableResize = value;
        }

        /// <summary>
        /// Recorded in a space where one unit equals one millimetre, because FinishCreate renders
        /// the SVG with its millimetre sizes relabelled as pixels.
        /// </summary>
        SKPicture _picture;
        /// <summary>
        /// Cull rectangle of _picture, assigned only after a successful render in FinishCreate.
        /// </summary>
        SKRect _bounds;
        /// <summary>
        /// Parsed document, shared by reference with any clones and returned by SvgDocument.
        /// </summary>
        SvgDocument _document;
        float _widthInMm; //Size in millimeters in Scale 1:1
        float _heightInMm; //Size in millimeters in Scale 1:1
        /// <summary>
        /// The data URI prefix, and the base64 SVG bytes. Write joins them into the href attribute,
        /// and GetDataToEncrypt decodes _imageData back to raw bytes.
        /// </summary>
        string _imageHeader = null;
        string _imageData = null;
        bool _isProtected;

        /// <summary>
        /// Returns null when nothing has been rendered. Otherwise it draws the picture into a
        /// transparent bitmap the size of its cull rectangle, rounded up, and finds the smallest
        /// pixel box with any alpha. It then maps that box through the element's total matrix from
        /// GetTotalMatrix. If no pixel has alpha, the untransformed cull rectangle is returned
        /// instead.
        /// </summary>
        public SKRect? TightTransformedBoundingRect()
        {
            if (_picture == null)
                return null;

            SKRect bounds = _picture.CullRect;

            // Erstelle ein temporäres Bitmap, um die alphaMatte zu analysieren
            using (var bitmap = new SKBitmap((int)Math.Ceiling(bounds.Width), (int)Math.Ceiling(bounds.Height)))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.Transparent);
                    canvas.DrawPicture(_picture);

                    // The minimums start at the far edges and the maximums at 0, so the first
                    // visible pixel sets all four.
                    float minX = bounds.Width;
                    float minY = bounds.Height;
                    float maxX = 0;
                    float maxY = 0;
                    bool hasAlpha = false;

                    // Scanne das Bitmap
                    var pixels = bitmap.Pixels;
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            SKColor pixel = pixels[y * bitmap.Width + x];
                            // Any non-zero alpha counts, so faint antialiased edges widen the box.
                            // Visible pixels at x 3 through 10 give a box from 3 to 11, since the
                            // maximum gets 1 added to cover the last pixel.
                            if (pixel.Alpha > 0)
                            {
                                hasAlpha = true;
                                minX = Math.Min(minX, x);
                                minY = Math.Min(minY, y);
                                maxX = Math.Max(maxX, x);
                                maxY = Math.Max(maxY, y);
                            }
                        }
                    }

                    // Wenn keine alpha Pixel gefunden:
                    if (!hasAlpha)
                        return bounds;

                    // Erstelle engarmige alphaMatte
                    bounds = new SKRect(minX, minY, maxX + 1, maxY + 1);

                    // Transformiere die alphaMatte
                    var total = this.GetTotalMatrix();
                    // MapRect returns the axis-aligned box around the mapped rectangle, so
                    // rotation can only enlarge it.
                    bounds = total.MapRect(bounds);
                }
            }

            return bounds;
        }
        /// <summary>
        /// When the given matrix matches the element's own total matrix, the pixel-exact tight box
        /// is used. Otherwise the box is computed by mapping the millimetre size rectangle through
        /// the given matrix.
        /// </summary>
        public SKRect? BoundingRectWithStrokesEtc(SKMatrix elementTotalMatrix)
        {
            // Compares every matrix entry, pairing them by position, with an absolute tolerance of
            // 1e-7.
            bool Near(SKMatrix a, SKMatrix b)
            {
                float eps = 1e-07f;
                foreach (var p in a.Values.Zip(b.Values))
                {
                    if (Math.Abs(p.First - p.Second) > eps)
                        return false;
                }

                return true;
            }

            if (Near(elementTotalMatrix, this.GetTotalMatrix()))
            {
                return TightTransformedBoundingRect();
            }
            else
            {
                if (elementTotalMatrix == null)
                    return TightTransformedBoundingRect();
                else
                    return BoundingRectFromTransformedWidthHeight(elementTotalMatrix);
            }
        }

        /// <summary>
        /// Maps the four corners of the rectangle from 0,0 to width,height in millimetres and takes
        /// their extremes. A 10 by 20 rectangle rotated by 90 degrees therefore yields a box 20
        /// wide and 10 high.
        /// </summary>
        private SKRect? BoundingRectFromTransformedWidthHeight(SKMatrix elementTotalMatrix)
        {
            var pp0 = new SKPoint(0, 0);
            var pp1 = new SKPoint(_widthInMm, 0);
            var pp2 = new SKPoint(_widthInMm, _heightInMm);
            var pp3 = new SKPoint(0, _heightInMm);
            SKPoint[] points = new[] { pp0, pp1, pp2, pp3 };
            var total = elementTotalMatrix;
            points = total.MapPoints(points);
            // Both axes are sorted separately, because after rotation or skew, different corners
            // hold the X and Y extremes.
            var px = points.OrderBy(x => x.X);
            var py = points.OrderBy(x => x.Y);
            var minX = px.First().X;
            var maxX = px.Last().X;
            var minY = py.First().Y;
            var maxY = py.Last().Y;

            return new SKRect(minX, minY, maxX, maxY);
        }

        internal SvgDocument SvgDocument => _document;

        /// <summary>
        /// Builds a new collection with the element's own transforms first, followed by those of
        /// each ancestor up to the root, found by recursing through Parent.
        /// </summary>
        static SvgTransformCollection GetTransforms(SvgElement element)
        {
            var list = new List<SvgTransform>(element.Transforms?.ToArray() ?? Array.Empty<SvgTransform>());
            if (element.Parent != null)
            {
                var moreTransforms = GetTransforms(element.Parent);
                list.AddRange(moreTransforms);
            }

            var svgTransforms = new SvgTransformCollection();
            svgTransforms.AddRange(list);
            return svgTransforms;
        }

        /// <summary>
        /// Parses the UTF-8 bytes with the Svg library, returning null when Open yields no
        /// document. The stream is disposed before returning, so the document must not depend on it
        /// later.
        /// </summary>
        private static SvgDocument CreateSvgDocumentFromSource(byte[] svgStringAsUtf8Bytes)
        {
            SvgDocument document = null;
            using (var ms = new MemoryStream(svgStringAsUtf8Bytes))
            {
                // Parse SVG document
                document = SvgDocument.Open<SvgDocument>(ms);

                if (document == null)
                    return null;
            }
            return document;
        }

        /// <summary>
        /// Returns null if parsing or rendering fails. On success, the UTF-8 bytes are kept as
        /// base64 so Write can emit them unchanged as a data URI.
        /// </summary>
        public static EmbeddedSvgElement Create(string svg, int? DPI = null)
        {
            var svgStringAsUtf8Bytes = Encoding.UTF8.GetBytes(svg);

            var document = CreateSvgDocumentFromSource(svgStringAsUtf8Bytes);
            if (document == null)
                return null;

            var res = new EmbeddedSvgElement();
            var dataString = Convert.ToBase64String(svgStringAsUtf8Bytes);

            if (!FinishCreate(res, document, dataString, DPI))
                return null;

            res.Opacity = 1.0f;
            res.Usage = CraftingUsage.printing;
            // A null DPI is kept as null, and FinishCreate has already converted pixel units at 96
            // in that case.
            res.DpiSource = DPI;

            return res;
        }

        /// <summary>
        /// Returns true when the parsed width is none, empty or exactly 100 percent. It only looks
        /// at the width.
        /// </summary>
        public static bool HasSizeDefined(string svg)
        {
            var document = CreateSvgDocumentFromSource(Encoding.UTF8.GetBytes(svg));
            bool SvgUnitWHIsOk(SvgUnit unit)
            {
                var defWH = new SvgUnit(SvgUnitType.Percentage, 100);
                return !unit.IsNone && !unit.IsEmpty && !unit.Equals(defWH);
            };
            return !SvgUnitWHIsOk(document.Width);
        }

        /// <summary>
        /// Rejects NaN, both infinities, zero and negative values.
        /// </summary>
        internal static bool IsPositiveFinite(float v) => !float.IsNaN(v) && !float.IsInfinity(v) && v > 0;

        /// <summary>
        /// Mutates doc in place to millimetre width and height, renders it, and returns false if no
        /// picture results. The assignments to res are queued as actions and run only after
        /// rendering succeeds, so a failed render leaves the element's document, size and picture
        /// unchanged.
        /// </summary>
        static bool FinishCreate(EmbeddedSvgElement res, SvgDocument doc, string data, int? DPI)
        {
            List<Action> actions = new List<Action>();

            actions.Add(() =>{res._document = doc;});

            bool SvgUnitWHIsOk(SvgUnit unit)
            {
                var defWH = new SvgUnit(SvgUnitType.Percentage, 100);
                return !unit.IsNone && !unit.IsEmpty && !unit.Equals(defWH);
            }

            bool haveViewbox()
            {
                var w = doc.ViewBox.Width;
                var h = doc.ViewBox.Height;
                return IsPositiveFinite(w)  && IsPositiveFinite(h);
            }

            // With a percentage width or height and a usable viewBox, the viewBox size is taken as
            // pixels. For example, a 100 percent width with a viewBox 192 wide at DPI 96 becomes
            // 192 × 25.4 / 96 = 50.8 mm.
            if ((doc.Width.Type == SvgUnitType.Percentage || doc.Height.Type == SvgUnitType.Percentage) && haveViewbox())
            {
                // use a viewbox
                if (res.UseOriginalWidthAndSizeInsteadConverted)
                {
                    doc.Width = new SvgUnit(doc.ViewBox.Width);
                    doc.Height = new SvgUnit(doc.ViewBox.Height);
                }
                else
                {
                    doc.Width = ConvertToMm(new SvgUnit(SvgUnitType.Pixel, doc.ViewBox.Width), DPI);
                    doc.Height = ConvertToMm(new SvgUnit(SvgUnitType.Pixel, doc.ViewBox.Height), DPI);
                }
            }
            else if (!haveViewbox() && SvgUnitWHIsOk(doc.Width) && SvgUnitWHIsOk(doc.Height))
            {
                // Without a viewBox but with explicit width and height, a viewBox is created from
                // those numbers so the content keeps its coordinates. The numbers are then treated
                // as pixels whatever their unit, so 96 by 48 at the default DPI becomes 25.4 by
                // 12.7 mm.
                doc.ViewBox = new SvgViewBox()
                {
                    MinX = 0,
                    MinY = 0,
                    Width = doc.Width.Value,
                    Height = doc.Height.Value
                };
                doc.Width = ConvertToMm(new SvgUnit(SvgUnitType.Pixel, doc.Width.Value), DPI);
                doc.Height = ConvertToMm(new SvgUnit(SvgUnitType.Pixel, doc.Height.Value), DPI);
            }

            else
            {
                // In every other case, width and height are converted according to their own unit
                // through ConvertToMm.
                doc.Width = ConvertToMm(doc.Width, DPI);
                doc.Height = ConvertToMm(doc.Height, DPI);
            }

            // These lambdas read doc at run time, after the units are restored below. They still
            // store the millimetre numbers, which are the same values in either unit.
            actions.Add(() =>{res._widthInMm = doc.Width.Value;});
            actions.Add(() =>{res._heightInMm = doc.Height.Value;});

            var oldWidth = doc.Width;
            var oldHeight = doc.Height;
            // Relabels the millimetre numbers as pixels, so Svg.Skia renders one millimetre as one
            // picture unit. A 50.8 mm width renders 50.8 units wide.
            doc.Width = new SvgUnit(SvgUnitType.Pixel, doc.Width.Value);
            doc.Height = new SvgUnit(SvgUnitType.Pixel, doc.Height.Value);

            var svgSkia = new SKSvg();
            var picture = svgSkia.FromSvgDocument(doc);

            // At this point doc holds the pixel labels, but no queued action has run, so res is
            // untouched.
            if (picture == null)
                return false;

            res._bounds = picture.CullRect;
            actions.Add(() =>{res._picture = picture;});

            // Restores the millimetre units on the document before it is stored, so later reads of
            // doc.Width still report millimetres.
            doc.Width = oldWidth;
            doc.Height = oldHeight;

            foreach (var action in actions)
                action();

            // Set after the actions, so the data string stored is always the one matching the
            // picture just rendered.
            res._imageHeader = svgDataHeaderUri;
            res._imageData = data;

            return true;
        }

        internal static string svgDataHeaderUri => "data:image/svg+xml;base64,";

        /// <summary>
        /// Multiplies the value by a per-unit millimetre factor. Pixel, user and unitless values
        /// use 25.4 divided by DPI, with 96 as the default, so 300 px at DPI 72 gives 300 × 25.4 /
        /// 72 ≈ 105.83 mm. Any unit not listed is kept as its number, with factor 1.
        /// </summary>
        public static SvgUnit ConvertToMm(SvgUnit value, int? DPI = null)
        {
            SvgUnit Converted(float m)
            {
                return new SvgUnit(SvgUnitType.Millimeter, m * value.Value);
            }
            switch (value.Type)
            {
                case SvgUnitType.None:
                case SvgUnitType.Pixel:
                case SvgUnitType.User:
                    {
                        if(DPI.HasValue)
                            return Converted(25.4f / DPI.Value);
                        else
                            return Converted(25.4f / 96);
                    }
                case SvgUnitType.Pica: return Converted(25.4f / 6);
                case SvgUnitType.Point: return Converted(0.35277777779f);
                case SvgUnitType.Centimeter: return Converted(10);
                case SvgUnitType.Inch: return Converted(25.4f);
                case SvgUnitType.Millimeter: return Converted(1);
                case SvgUnitType.Em: return Converted(1.0f / 6);
                case SvgUnitType.Percentage: return Converted(25.4f / 6);
                case SvgUnitType.Ex: return Converted(1.0f / 12);
            }
            return Converted(1);
        }

        /// <summary>
        /// Skips drawing when a material colour or usage filter is set and this element does not
        /// match it. Otherwise the picture is drawn through ctm with a paint chosen by usage.
        /// </summary>
        public void Draw(SKCanvas canvas, SKMatrix ctm, CanvasDrawParams drawParams)
        {
            CraftingDocumentRGB elementColor = this.MaterialColor();

            if (drawParams.MaterialColorToDraw != null && 
                !elementColor.Equals(drawParams.MaterialColorToDraw.Value))
                return;

            if (drawParams.UsageToDraw != null && Usage != drawParams.UsageToDraw.Value)
            {
                return;
            }

            var paint = new SKPaint()
            {
                IsAntialias = drawParams.IsAntialiased
            };

            // Builds a fresh matrix from a copy of the value array before it is passed by ref to
            // DrawPicture.
            ctm = new SKMatrix((float[])ctm.Values.Clone());

            // CraftingUsage oder guide soll eine abgeschwächte Farbe bekommen...
            if (Usage == CraftingUsage.guide && !drawParams.UsedForBorder)
            {
                // Guide and capture mat guide elements are drawn with their Opacity as alpha
                // unless a border is being drawn. An opacity of 0.5 gives alpha 127.
                paint.Color = paint.Color.WithAlpha((byte)(255f * Opacity));
            }
            else if (Usage == CraftingUsage.capturematguide && !drawParams.UsedForBorder)
            {
                paint.Color = paint.Color.WithAlpha((byte)(255f * Opacity));
            }
            else if (drawParams.UseForMultiply)
            {
                // Multiply drawing replaces the paint with the element's material colour at half
                // alpha, 127, and applies only when the usage is neither guide type or when a
                // border is drawn.
                paint = new SKPaint()
                {
                    IsAntialias = drawParams.IsAntialiased,
                    Color = new SKColor(elementColor.r, elementColor.g, elementColor.b, (byte)(0.5f * 255))
                };
            }
            
            canvas.DrawPicture(_picture, ref ctm, paint);
        }

        public SKPicture GetPicture()
        {
            return _picture;
        }

        /// <summary>
        /// Writes one image tag whose width and height are the stored millimetre sizes in invariant
        /// culture, so Read can parse them back with the invariant culture.
        /// </summary>
        public void Write(XmlWriter xtw, bool includeChildElements)
        {
            xtw.WriteStartElement("image");
            xtw.WriteAttributeString("width", _widthInMm.ToStringInvariant() ?? "");
            xtw.WriteAttributeString("height", _heightInMm.ToStringInvariant() ?? "");
            ElementFactory.WriteTransformAndName(xtw, Transform, Name);
            xtw.WriteAttributeString("type", $"{Usage}");
            xtw.WriteAttributeString("opacity", Opacity.ToStringInvariant() ?? "");
            xtw.WriteAttributeString("crafting-disableresize", IsDisableResize.ToString().ToLower());
            // A null DpiSource is written as an empty string, which Read turns back into null.
            xtw.WriteAttributeString("dpi-source", DpiSource.ToString());
            // A protected element writes its key, vector and encrypted payload in place of
            // xlink:href. The header prefix is prepended to the payload so Read can check it.
            if (IsProtected)
            {
                xtw.WriteAttributeString("key", KeyID);
                xtw.WriteAttributeString("vector", InitializationVector);
                xtw.WriteAttributeString("encrypted", _imageHeader + EncryptedData);
            }
            else
            {
                xtw.WriteAttributeString("xlink:href", _imageHeader + _imageData);
            }
            xtw.WriteEndElement();
        }

        /// <summary>
        /// Reads attributes in an order the later steps depend on. dpi-source is read before the
        /// href is rendered, so FinishCreate converts pixels at the saved DPI, and the width and
        /// height read here are overwritten by FinishCreate whenever an href is present. It throws
        /// CraftingDocumentOpenSaveException when size, href data or both href and protection are
        /// missing or invalid.
        /// </summary>
        public void Read(XmlNode node)
        {
            void ThrowBadHrefData()
            {
                throw new CraftingDocumentOpenSaveException("Bad image svg+xml href data");
            }

            var name = node.Attributes.GetNamedItem("name");
            if (name != null)
                Name = name.Value;

            var transform = node.Attributes.GetNamedItem("transform");
            if (transform != null && ElementFactory.TryParse(transform.Value, out CraftingMatrix matrix))
                Transform = matrix;

            var disableResize = node.Attributes.GetNamedItem("crafting-disableresize");
            if(disableResize!= null)
            {
                IsDisableResize = disableResize.Value == "true" ? true : false;
            }
            var dpiSource = node.Attributes.GetNamedItem("dpi-source");
            if (dpiSource != null)
                DpiSource = string.IsNullOrEmpty(dpiSource.Value) ? (int?)null : ((dpiSource.Value == "96") ? (int?)96 : (int?)72);

            var usage = CraftingUsage.printing;
            var u = node.Attributes.GetNamedItem("type");
            if (u != null)
            {
                // On an unknown type string, TryParse sets usage to the enum's default value.
                Enum.TryParse<CraftingUsage>(u.Value, out usage);
            }

            float opacity = 1;
            // Printing elements always load with opacity 1, and the saved opacity is only honoured
            // for other usages.
            if (usage != CraftingUsage.printing)
            {
                var o = node.Attributes.GetNamedItem("opacity");
                if (o != null)
                {
                    if (float.TryParse(o.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float op))
                        opacity = ClampF(op, 0, 1);
                }
            }

            var xlen = node.Attributes["width"];
            var ylen = node.Attributes["height"];

            if (xlen == null || ylen == null)
            {
                throw new CraftingDocumentOpenSaveException("Failed in ccm open - missing image.width or image.height");
            }

            // Uses Parse rather than TryParse, so a malformed number here throws instead of
            // falling back.
            var width = float.Parse(xlen.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            var height = float.Parse(ylen.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);

            _widthInMm = width;
            _heightInMm = height;

            var encryptKeyId = node.Attributes.GetNamedItem("key");
            var encryptVector = node.Attributes.GetNamedItem("vector");
            var encryptedData = node.Attributes.GetNamedItem("encrypted");

            // All three attributes must be present. IsProtected is only set when the payload
            // starts with the SVG data URI header, and the stored EncryptedData excludes that
            // header.
            if (encryptKeyId != null && encryptVector != null && encryptedData != null)
            {
                KeyID = encryptKeyId.Value;
                InitializationVector = encryptVector.Value;
                var dataHeaderSvg = svgDataHeaderUri;
                if (encryptedData.Value.StartsWith(dataHeaderSvg))
                {
                    _imageHeader = dataHeaderSvg;
                    string restOfString = encryptedData.Value.Substring(dataHeaderSvg.Length);

                    EncryptedData = restOfString;
                    IsProtected = true;
                }
                Opacity = opacity;
                Usage = usage;
            }

            var href = node.Attributes["xlink:href"];

            if (href != null)
            {
                var dataHeaderSvg = svgDataHeaderUri;
                // A missing value or a different prefix is rejected before any Base64 decoding.
                if(href.Value?.StartsWith(dataHeaderSvg) != true)
                    ThrowBadHrefData();
                string restOfString = href.Value.Substring(dataHeaderSvg.Length);

                // Convert from Base64 encoded string to byte array
                byte[] icimBytes = Convert.FromBase64String(restOfString);

                var document = CreateSvgDocumentFromSource(icimBytes);
                if (document == null)
                    ThrowBadHrefData();
                
                // Reuses this element as the target, so a successful render replaces its document,
                // size and picture in place.
                if (!FinishCreate(this, document, restOfString, DpiSource))
                    ThrowBadHrefData();

                Opacity = opacity;
                Usage = usage;
            }

            // An element must end up either with rendered href data or in protected form, waiting
            // for SetDecryptedData.
            if (href == null && !IsProtected)
            {
                ThrowBadHrefData();
            }
        }

        public SvgViewBox GetDocumentViewBox()
        {
            return SvgDocument.ViewBox;
        }

        /// <summary>
        /// Decodes the stored base64 back to the original SVG bytes. It returns null when no plain
        /// data is held, for example for an element loaded only in protected form, or after a
        /// failed SetDecryptedData.
        /// </summary>
        public byte[] GetDataToEncrypt()
        {
            if (_imageData == null)
                return null;
            return Convert.FromBase64String(_imageData);
        }

        /// <summary>
        /// Rebuilds the picture from the decrypted bytes at the source DPI, or the default 96 when none is set. On failure
        /// the stored data is cleared.
        /// </summary>
        public void SetDecryptedData(byte[] decryptedData)
        {
            // On success, FinishCreate stores the base64 of the decrypted bytes as _imageData, so
            // GetDataToEncrypt returns these same bytes afterwards.
            bool finishCreateOk = false;
            var document = CreateSvgDocumentFromSource(decryptedData);

            if (document != null)
            {
                var dataString = Convert.ToBase64String(decryptedData);
                if (FinishCreate(this, document, dataString, DpiSource))
                {
                    finishCreateOk = true;
                }
            }
            if (!finishCreateOk)
            {
                _imageData = null;
            }
        }

        public bool IsProtected
        {
            get => _isProtected; 
            set => _isProtected = value;
        }

        public string EncryptedData { get; set; }

        public string InitializationVector { get; set; }

        public string KeyID { get; set; }
    }
}
