/*
 * Reads and writes PNG thumbnails for ccm documents using SkiaSharp. Reading takes a data-URI PNG
 * and its pixel size from attributes of a ccm element in an XML stream. Writing computes the
 * elements' content bounds and reports them through an attribute callback. It then scales the
 * elements' stroke-inclusive bounds to fit the target pixel size and draws them onto a bitmap.
 * GetCropCoordinates finds the transparent border to trim, and GetPngBytes encodes the trimmed or
 * whole bitmap, using the default encoder when no options are given.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO;
using System.Xml;

namespace CraftingDocumentNS
{
	public static class CcmThumbnailHelper
	{
		/// <summary>
		/// Scans the whole document and takes the three attributes from every ccm element, so a
		/// later element overrides an earlier one. A result is returned only when all three were
		/// found and the thumbnail text begins with the PNG data-URI prefix. Any exception, such as
		/// malformed XML, a non-integer size or invalid base64, yields null.
		/// </summary>
		public static (byte[] imageBytesPng, int pixelWidthT, int pixelHeightT)? ExtractPngThumbnailFromCcmStream(Stream stream)
		{
			try
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are parsed rather than rejected, while entity expansion is capped at 1024
				// characters and the null resolver leaves external references unresolved.
				settings.DtdProcessing = DtdProcessing.Parse;
				settings.MaxCharactersFromEntities = 1024;
				settings.XmlResolver = null;
				var reader = XmlReader.Create(stream, settings);
				if (reader == null)
				{
					return null;
				}
				string? base64T = null;
				int? pixelWidthTV = null;
				int? pixelHeightV = null;
				using var desRdr = reader;
				while (desRdr.Read())
				{
					if (desRdr.NodeType == XmlNodeType.Element)
					{
						if (desRdr.Name == "ccm")
						{
							var attribCount = desRdr.AttributeCount;
							foreach (var aix in Enumerable.Range(0, attribCount))
							{
								desRdr.MoveToAttribute(aix);
								var name = desRdr.Name;
								var value = desRdr.Value;
								if (name == "thumbnail-in-base64")
								{
									base64T = value;
								}
								if (name == "thumbnail-width-in-px")
								{
									pixelWidthTV = int.Parse(value);
								}
								if (name == "thumbnail-height-in-px")
								{
									pixelHeightV = int.Parse(value);
								}
							}
						}
					}
				}
				if (base64T != null && pixelWidthTV != null && pixelHeightV != null)
				{
					var pngBase64Prefix = "data:image/png;base64,";
					if (base64T.StartsWith(pngBase64Prefix))
					{
						base64T = base64T.Substring(pngBase64Prefix.Length);
						return (Convert.FromBase64String(base64T), pixelWidthTV.Value, pixelHeightV.Value);
					}
				}
			}
			catch
			{
				return null;
			}
			return null;
		}

		public static SKPngEncoderOptions MakePngDefaultEncoder()
		{
			// Paeth filtering with zlib level 6; GetPngBytes uses this when no options are passed.
			return new SKPngEncoderOptions(SKPngEncoderFilterFlags.Paeth, 6);
		}

		public static SKPngEncoderOptions MakePngFastEncoder()
		{
			// faster encoding at the cost of larger images
			return new SKPngEncoderOptions(SKPngEncoderFilterFlags.Sub, 1);
		}

		// crops the image to the smallest size possible, with 1 pixel of padding  to prevent dither cutoff.
		internal static byte[] GetPngBytes(SKBitmap bmp, LTRB? crop, out int finalWidthV, out int finalHeightV, SKPngEncoderOptions? pngEncoderOptions = null)
		{
			// The pixmap views the bitmap's pixels in place, and the crop subset is taken from it.
			using var origPixmap = bmp.PeekPixels();

			// The first attempt encodes the cropped subset when a crop is given; if that throws,
			// the second attempt encodes the whole image. If both throw, both sizes are zero and
			// null is returned.
			for (int attemptNumber = 1; attemptNumber <= 2; attemptNumber++)
			{
				try
				{
					if (crop != null && attemptNumber == 1)
					{
						// Crop edges are inclusive, while SKRectI's right and bottom are
						// exclusive, so +2 steps one past the edge and adds one pixel of padding
						// to match the -1 on the other sides. All edges are clamped to the image.
						// For example, left 5 and right 20 on a 100-wide image give 4..22, an
						// 18-pixel-wide subset.
						int extractLeft = Math.Max(crop.Value.left - 1, 0);
						int extractTop = Math.Max(crop.Value.top - 1, 0);
						int extractRight = Math.Min(crop.Value.right + 2, origPixmap.Width);
						int extractBottom = Math.Min(crop.Value.bottom + 2, origPixmap.Height);
						using var pixmap = origPixmap.ExtractSubset(new SKRectI(extractLeft, extractTop, extractRight, extractBottom));
						return Work(pixmap, out finalWidthV, out finalHeightV, pngEncoderOptions);
					}
					else
					{
						return Work(origPixmap, out finalWidthV, out finalHeightV, pngEncoderOptions);
					}
				}
				catch (Exception e)
				{
					continue;
				}
			}
			finalWidthV = 0;
			finalHeightV = 0;
			return null;

			// returns an image encoded as bytes in PNG-formatted
			static byte[] Work(SKPixmap pixmapR, out int finalWidthVR, out int finalHeightVR, SKPngEncoderOptions? pngEncoderOptions)
			{
				var pngEncoderOptionsR = pngEncoderOptions ?? MakePngDefaultEncoder();
				using var encoded = pixmapR.Encode(pngEncoderOptionsR);
				finalWidthVR = pixmapR.Width;
				finalHeightVR = pixmapR.Height;
				return encoded.ToArray();
			}
		}

		/// <summary>
		/// Inclusive pixel bounds of the non-transparent content.
		/// </summary>
		internal struct LTRB
		{
			internal int left;
			internal int top;
			internal int right;
			internal int bottom;
		}

		/// <summary>
		/// Reads the alpha byte at offset 3 of each 4-byte pixel, so it relies on the Rgba8888
		/// layout of the thumbnail bitmap, and steps between rows by RowBytes. Null means no
		/// cropping. That happens when no edge row or column is transparent, or when the remaining
		/// content is one pixel or less wide or tall, which includes a fully transparent image.
		/// </summary>
		internal static LTRB? GetCropCoordinates(SKBitmap bitmap)
		{
			var bpr = bitmap.RowBytes;
			int top, bottom, left, right;
			{
				var bitmapBytes = bitmap.Bytes;

				// find topmost non-blank
				top = 0;
				// find bottom-most non-blank
				bottom = bitmap.Height - 1;

				// Walks rows inward from one edge and calls back for each fully transparent row
				// until it reaches the first row with any non-zero alpha. For example, with rows
				// 0-2 blank on a 10-row image, top ends at 3; with rows 9 and 8 blank, bottom ends
				// at 7.
				void findVerticalBounds(Action<int> callback_y, bool isDownwards)
				{
					for (int loopIndex = 0, heightOfBitmap = bitmap.Height; loopIndex < heightOfBitmap; loopIndex++)
					{
						int y = isDownwards switch
						{
							true => loopIndex,
							false => heightOfBitmap - loopIndex - 1
						};
						int xyIndex = bpr * y;

						bool currentRowIsBlank = true;
						for (int x = 0, widthOfBitmap = bitmap.Width; x < widthOfBitmap; x++)
						{
							bool currentPositionIsBlank = bitmapBytes[xyIndex + 3] == 0x00;
							if (!currentPositionIsBlank)
							{
								currentRowIsBlank = false;
								break;
							}
							xyIndex += 4;
						}
						if (!currentRowIsBlank)
						{
							break;
						}
						callback_y(y);
					}
				}
				findVerticalBounds(y => top = y + 1, isDownwards: true);
				findVerticalBounds(y => bottom = y - 1, isDownwards: false);
			}

			// find leftmost non-blank
			left = 0;
			// find rightmost non-blank
			right = bitmap.Width - 1;

			void findHorizontalBounds(Action<int> callback_x, bool isRightwards)
			{
				var bitmapBytes = bitmap.Bytes;
				for (int loopIndex = 0, widthOfBitmap = bitmap.Width; loopIndex < widthOfBitmap; loopIndex++)
				{
					int x = isRightwards switch
					{
						true => loopIndex,
						false => widthOfBitmap - loopIndex - 1
					};
					// A column walk starts at the pixel's byte offset in row 0 and steps down by
					// the row stride.
					int xyIndex = x * 4;

					bool currentColumnIsBlank = true;
					for (int y = 0, heightOfBitmap = bitmap.Height; y < heightOfBitmap; y++)
					{
						bool currentPositionIsBlank = bitmapBytes[xyIndex + 3] == 0x00;
						if (!currentPositionIsBlank)
						{
							currentColumnIsBlank = false;
							break;
						}
						xyIndex += bpr;
					}
					if (!currentColumnIsBlank)
					{
						break;
					}
					callback_x(x);
				}
			}
			findHorizontalBounds(x => left = x + 1, isRightwards: true);
			findHorizontalBounds(x => right = x - 1, isRightwards: false);

			var coords = new LTRB
			{
				left = left,
				top = top,
				right = right,
				bottom = bottom
			};

			var bitmapCroppedWidth = coords.right - coords.left + 1;
			var bitmapCroppedHeight = coords.bottom - coords.top + 1;

			if (coords.left >= coords.right || coords.top >= coords.bottom
				|| (bitmapCroppedWidth == bitmap.Width && bitmapCroppedHeight == bitmap.Height))
			{
				return null;
			}
			return coords;
		}

		/// <summary>
		/// Both bounding sizes are sent to xmlWriteAttribute before drawing. The returned width and
		/// height are those of the encoded image, which may be cropped.
		/// </summary>
		public static (byte[] imageBytesPng, int widthPixel, int heightPixel)
			GetPngThumbnailFileBytesForElements(IEnumerable<(ICraftingDocumentElement, ICraftingElementDrawable)> elementsToDraw, (int pixelsWT, int pixelsHT) targetImageSizeInPixels, Action<(string propName, string propValue)>? xmlWriteAttribute, SKPngEncoderOptions? pngEncoderOptions = null)
		{

			decimal contentWidthReal;
			decimal contentHeightReal;

			{
				var totalBounds = elementsToDraw.Select(xy => xy.Item1).CalculateTotalTransformedBounds();
				contentWidthReal = totalBounds == null ? 0 : (decimal)totalBounds.Value.Width;
				contentHeightReal = totalBounds == null ? 0 : (decimal)totalBounds.Value.Height;
				// required by spec to be accurate to one decimal place
				contentWidthReal = Math.Ceiling(contentWidthReal * 10) / 10;
				contentHeightReal = Math.Ceiling(contentHeightReal * 10) / 10;

			}

			xmlWriteAttribute?.Invoke(("content-bounding-width-in-mm", contentWidthReal.ToString(CultureInfo.InvariantCulture) ?? ""));
			xmlWriteAttribute?.Invoke(("content-bounding-height-in-mm", contentHeightReal.ToString(CultureInfo.InvariantCulture) ?? ""));

			SKRect sizing; // in mm
			{
				var sizingN = elementsToDraw.Select(xy => xy.Item1).CalculateTotalTransformedBoundsWithStrokesEtc();
				// With no bounds, a 1x1 rect keeps the scale division below from dividing by zero.
				sizing = sizingN == null ? new SKRect(0, 0, 1, 1) : sizingN.Value;
			}

			var (pixelsWT, pixelsHT) = targetImageSizeInPixels;

			SKRect DstRender()
			{
				// draw the image in a rect that fills most of the image, with a little margin so that it looks neat
				var bounds = new SKRect(0, 0, pixelsWT, pixelsHT);
				// Shrinking by 2 on each side leaves a 2-pixel margin. For example, 100x80 becomes
				// (2,2)-(98,78), which is 96x76.
				bounds.Inflate(-2, -2);
				return bounds;
			}

			var DstInside = DstRender();
			// Taking the smaller ratio keeps the aspect ratio and fits both dimensions. For
			// example, 48x19 mm content in 96x76 gives min(2, 4) = 2 pixels per mm.
			var ImgScale = (float)Math.Min(DstInside.Width / sizing.Width, DstInside.Height / sizing.Height);

			// Centers the content on the origin, scales it, then moves its center to the middle of
			// the drawing area.
			var paintMat = SKMatrix.CreateTranslation(-sizing.MidX, -sizing.MidY)
				.PostConcat(SKMatrix.CreateScale(ImgScale, ImgScale))
				.PostConcat(SKMatrix.CreateTranslation(DstInside.MidX, DstInside.MidY));

			// Rgba8888 puts alpha at byte 3 of each pixel, which GetCropCoordinates relies on.
			using var destBmp = new SKBitmap(pixelsWT, pixelsHT, SKColorType.Rgba8888, SKAlphaType.Premul);
			{
				using SKCanvas canvas = new SKCanvas(destBmp);
				canvas.SetMatrix(paintMat);

				CanvasDrawParams drawParams = new CanvasDrawParams
				{
					IsAntialiased = true,
					DrawSingleOutline = true
				};
				// Gives the drawing code a mapping from canvas points back to document coordinates
				// through the inverse of paintMat. Points pass through unchanged if the matrix
				// cannot be inverted.
				drawParams.SetupUnitConversion(x => { if (paintMat.TryInvert(out var mInv)) { return mInv.MapPoint(x); } return x; }, 1);

				foreach (var (para, drawableThisParagraph) in elementsToDraw)
				{
					// Each element draws with its own total matrix applied on top of the canvas
					// matrix.
					drawableThisParagraph.Draw(canvas, para.GetTotalMatrix(), drawParams);
				}
			}

			var coords = GetCropCoordinates(destBmp);

			var real = GetPngBytes(destBmp, coords, out int finalWidth, out int finalHeight, pngEncoderOptions: pngEncoderOptions);

			return (imageBytesPng: real, widthPixel: finalWidth, heightPixel: finalHeight);
		}
	}
}
