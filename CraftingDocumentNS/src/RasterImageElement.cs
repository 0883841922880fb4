using System;
using System.Collections.Generic;
using System.Xml;
using SkiaSharp;

namespace CraftingDocumentNS
{
    /// <summary>
    /// A PNG or JPG kept in the document as base64 data, sized in millimetres at 96 DPI (scale 1:1).
    /// </summary>
    public class RasterImageElement : ICraftingDocumentElement, ICloneable, ICraftingDocumentImageElement, ICraftingElementXml, ICraftingElementDrawable, ICraftingElementLeaf, ICraftingElementProtectable
    {
        internal static string pngDataHeaderUri => "data:image/png;base64,";
        internal static string jpgDataHeaderUri => "data:image/jpeg;base64,";
        /// <summary>
        /// 25.4 mm per inch over 96 px per inch is about 0.2646 mm per pixel. For example 96 px is
        /// 25.4 mm and 300 px is 79.375 mm.
        /// </summary>
        const float MmPerPx = 25.4f / 96;

        string _imageHeader;
        bool _isSelected, _isHidden, _isLocked;

        public SKImage Image { get; private set; }
        /// <summary>The encoded file as base64, without the data URI header.</summary>
        public string ImageData { get; private set; }
        public int WidthPx { get; private set; }
        public int HeightPx { get; private set; }
        public float WidthInMm => WidthPx * MmPerPx;
        public float HeightInMm => HeightPx * MmPerPx;

        public CraftingMatrix Transform { get; set; }
        public ICraftingDocumentElement Parent { get; set; }
        public IEnumerable<ICraftingDocumentElement> Children => Array.Empty<ICraftingDocumentElement>();
        public string Name { get; set; }
        public int Identifier { get; set; }
        public float Opacity { get; set; } = 1.0f;
        public CraftingUsage Usage { get; set; } = CraftingUsage.printing;
        public CraftingUsage ContainedUsage { get => Usage; set => Usage = value; }
        public bool ForMultiply { get; set; }
        public bool IsOutsideCanvas { get; set; }
        public bool IsTransformed { get; set; }
        public bool IsShiftIgnored { get; set; }
        public bool IsCuttingCompleted { get; set; }
        public bool IsDisableResize { get; set; }
        public bool IsProtected { get; set; }
        public string EncryptedData { get; set; }
        public string KeyID { get; set; }
        public string InitializationVector { get; set; }

        /// <summary>A locked or hidden element never becomes selected.</summary>
        public bool IsSelected { get => _isSelected; set => _isSelected = !IsLocked && !IsHidden && value; }
        /// <summary>
        /// Hiding or locking clears the selection; unhiding or unlocking does not restore it.
        /// </summary>
        public bool IsHidden { get => _isHidden; set { _isHidden = value; if (value) IsSelected = false; } }
        public bool IsLocked { get => _isLocked; set { _isLocked = value; if (value) IsSelected = false; } }

        /// <summary>
        /// Returns null when the bytes are not a PNG or JPG that Skia can decode.
        /// </summary>
        public static RasterImageElement CreateFromImageFileBytes(byte[] bytes)
        {
            var res = new RasterImageElement();
            return res.SetEncoded(bytes) ? res : null;
        }

        bool SetEncoded(byte[] bytes)
        {
            // The codec is used only to detect the format. Null bytes, or bytes Skia cannot read,
            // give no codec and so no header.
            using var codec = bytes == null ? null : SKCodec.Create(new SKMemoryStream(bytes));
            string header = codec?.EncodedFormat switch
            {
                SKEncodedImageFormat.Png => pngDataHeaderUri,
                SKEncodedImageFormat.Jpeg => jpgDataHeaderUri,
                _ => null
            };
            // Formats other than PNG and JPEG are rejected here even when Skia could decode them.
            var image = header == null ? null : SKImage.FromEncodedData(bytes);
            if (image == null)
                return false;
            // The base64 keeps the original encoded bytes, not a re-encoding, so Write saves the
            // file exactly as it was given.
            SetImageData(Convert.ToBase64String(bytes), image, image.Width, image.Height);
            return true;
        }

        /// <summary>
        /// The image and pixel sizes are stored as given and are not checked against the data. With
        /// null data the previous header is kept.
        /// </summary>
        public void SetImageData(string imageData, SKImage image, int widthPx, int heightPx)
        {
            ImageData = imageData;
            Image = image;
            WidthPx = widthPx;
            HeightPx = heightPx;
            // PNG data starts with bytes 89 50 4E 47, which read "iVBOR" in base64.
            if (imageData != null)
                _imageHeader = imageData.StartsWith("iVBOR") ? pngDataHeaderUri : jpgDataHeaderUri;
        }

        /// <summary>Shares the decoded image and data; the transform is cloned.</summary>
        public object Clone()
        {
            // The memberwise copy shares the image, the base64 data and the encrypted strings with
            // this element.
            var c = (RasterImageElement)MemberwiseClone();
            c.Transform = (CraftingMatrix)Transform?.Clone();
            // The copy starts detached and belongs to no parent until it is added somewhere.
            c.Parent = null;
            return c;
        }

        /// <summary>
        /// A width of zero or less gives no rectangle, for example a protected element read without
        /// width and height. Height is not checked.
        /// </summary>
        SKRect? MappedRect(SKMatrix m) => WidthPx <= 0 ? null : m.MapRect(new SKRect(0, 0, WidthInMm, HeightInMm));

        public SKRect? TightTransformedBoundingRect() => MappedRect(this.GetTotalMatrix());

        public SKRect? BoundingRectWithStrokesEtc(SKMatrix elementTotalMatrix) => MappedRect(elementTotalMatrix);

        /// <summary>
        /// Draws the image into its millimetre rectangle. Guides are drawn with the element's
        /// opacity, except when drawing a border.
        /// </summary>
        public void Draw(SKCanvas canvas, SKMatrix ctm, CanvasDrawParams drawParams)
        {
            if (Image == null)
                return;
            // When a material colour or a usage filter is set, only matching elements are drawn.
            if (drawParams.MaterialColorToDraw != null && !this.MaterialColor().Equals(drawParams.MaterialColorToDraw.Value))
                return;
            if (drawParams.UsageToDraw != null && Usage != drawParams.UsageToDraw.Value)
                return;
            using var paint = new SKPaint() { IsAntialias = drawParams.IsAntialiased };
            // Only guide usages take the opacity. Opacity 0.5 gives alpha 127, since 127.5 is
            // truncated. Other usages draw fully opaque.
            if ((Usage == CraftingUsage.guide || Usage == CraftingUsage.capturematguide) && !drawParams.UsedForBorder)
                paint.Color = paint.Color.WithAlpha((byte)(255f * Opacity));
            using (new SKAutoCanvasRestore(canvas, true))
            {
                // The restore object undoes this concat once the image is drawn.
                canvas.Concat(ctm);
                canvas.DrawImage(Image, new SKRect(0, 0, WidthInMm, HeightInMm), new SKSamplingOptions(SKFilterMode.Linear), paint);
            }
        }

        /// <summary>
        /// Protected elements write the key id, vector and encrypted data instead of the plain
        /// data.
        /// </summary>
        public void Write(XmlWriter xtw, bool includeChildElements = true)
        {
            xtw.WriteStartElement("image");
            // Sizes are written in millimetres. Read rounds them back to pixels.
            xtw.WriteAttributeString("width", WidthInMm.ToStringInvariant());
            xtw.WriteAttributeString("height", HeightInMm.ToStringInvariant());
            ElementFactory.WriteTransformAndName(xtw, Transform, Name);
            xtw.WriteAttributeString("type", $"{Usage}");
            xtw.WriteAttributeString("opacity", Opacity.ToStringInvariant());
            xtw.WriteAttributeString("crafting-disableresize", IsDisableResize.ToString().ToLower());
            if (IsProtected)
            {
                xtw.WriteAttributeString("key", KeyID);
                xtw.WriteAttributeString("vector", InitializationVector);
                // The data URI header is put in front of the encrypted data as well, because Read
                // takes the header from this attribute when there is no href.
                xtw.WriteAttributeString("encrypted", _imageHeader + EncryptedData);
            }
            else
            {
                xtw.WriteAttributeString("xlink:href", _imageHeader + ImageData);
            }
            xtw.WriteEndElement();
        }

        public void Read(XmlNode node)
        {
            // Only attributes that are present overwrite values, so a missing type or opacity
            // keeps the defaults.
            Name = node.Attributes.GetNamedItem("name")?.Value;
            var transform = node.Attributes.GetNamedItem("transform");
            if (transform != null && ElementFactory.TryParse(transform.Value, out CraftingMatrix matrix))
                Transform = matrix;
            IsDisableResize = node.Attributes.GetNamedItem("crafting-disableresize")?.Value == "true";
            if (Enum.TryParse<CraftingUsage>(node.Attributes.GetNamedItem("type")?.Value, out var usage))
                Usage = usage;
            if (float.TryParse(node.Attributes.GetNamedItem("opacity")?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float op))
                Opacity = Math.Clamp(op, 0, 1);

            string StripHeader(string v)
            {
                // This sets the header field as a side effect. The prefix must match exactly, and
                // any other prefix gives null.
                _imageHeader = v.StartsWith(pngDataHeaderUri) ? pngDataHeaderUri : v.StartsWith(jpgDataHeaderUri) ? jpgDataHeaderUri : null;
                return _imageHeader == null ? null : v.Substring(_imageHeader.Length);
            }

            var encrypted = node.Attributes.GetNamedItem("encrypted");
            var key = node.Attributes.GetNamedItem("key");
            var vector = node.Attributes.GetNamedItem("vector");
            // All three attributes and a known header are needed. Otherwise the element is not
            // marked protected.
            if (encrypted != null && key != null && vector != null && StripHeader(encrypted.Value) is string enc)
            {
                KeyID = key.Value;
                InitializationVector = vector.Value;
                EncryptedData = enc;
                IsProtected = true;
                // Until decrypted only the size is known.
                if (float.TryParse(node.Attributes["width"]?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float w) &&
                    float.TryParse(node.Attributes["height"]?.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float h))
                {
                    // This inverts WidthInMm. For example 25.4 mm / 0.2646 gives 96 px, and
                    // rounding recovers the pixel count that was written.
                    WidthPx = (int)Math.Round(w / MmPerPx);
                    HeightPx = (int)Math.Round(h / MmPerPx);
                }
            }

            // When href is also present it is decoded, sets the image and overwrites the header
            // taken from the encrypted data.
            var href = node.Attributes["xlink:href"];
            if (href != null)
            {
                var data = StripHeader(href.Value);
                // Invalid base64 makes Convert.FromBase64String throw FormatException, not the
                // open/save exception.
                if (data == null || !SetEncoded(Convert.FromBase64String(data)))
                    throw new CraftingDocumentOpenSaveException("Bad image png/jpeg href data");
            }
            else if (!IsProtected)
            {
                // A protected element may omit href; an unprotected one must have it.
                throw new CraftingDocumentOpenSaveException("Bad image png/jpeg href data");
            }
        }

        /// <summary>
        /// Returns the original encoded file bytes, or null while there is no plain data.
        /// </summary>
        public byte[] GetDataToEncrypt() => ImageData == null ? null : Convert.FromBase64String(ImageData);

        /// <summary>On failure the stored data is cleared.</summary>
        public void SetDecryptedData(byte[] decryptedData)
        {
            // On success the data, image and pixel size come from the decrypted bytes. On failure
            // the size read from the file is kept.
            if (!SetEncoded(decryptedData))
            {
                ImageData = null;
                Image = null;
            }
        }
    }
}
