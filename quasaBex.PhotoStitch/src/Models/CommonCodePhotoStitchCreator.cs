/*
 * Turns a bit matrix into embroidery: the matrix becomes a list of opaque black-and-white pixels,
 * the design size is taken from its longer side, and the IPhotostitch service makes either a fill
 * stitch or a trace from it. Both creation methods take the same steps with the result. They build
 * the preview ImageSource through MakeImage, Base64-encode the VP4 bytes, copy the design bounds
 * and, if asked, convert the VP4 bytes to VP3, all before calling freeResult(). Any exception is
 * logged and returns a result whose file strings and preview are null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvarix.Crafting.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using quasaBex.App.Shared.Utility;
using quasaBex.EmbSupport.Interfaces;

namespace quasaBex.PhotoStitch.Models;

public class CommonCodePhotoStitchCreator
{
    /// <summary>
    /// Holds one uint per pixel, row by row with width as the inner index, so pixels.Count is width
    /// * height; alpha sits in the top byte.
    /// </summary>
    public struct ImageData
    {
        public uint width;
        public uint height;
        public List<uint> pixels;
    }


    public struct Vp3Vp4StitchAndPreview
    {
        public string? embroideryVP3FileBytesAsBase64String;
        public string? embroideryVP4FileBytesAsBase64String;
        /// <summary>
        /// These four bounds are copied unchanged from embroideryLeft/Top/Right/Bottom of the
        /// stitch result; the catch paths keep whatever was assigned before the exception.
        /// </summary>
        public int designLeftInTenthMM;
        public int designTopInTenthMM;
        public int designRightInTenthMM;
        public int designBottomInTenthMM;
        public ImageSource? stitchPreview;
        public uint nCol;
        public uint nRow;
    }


    /// <summary>
    /// Reads imagePixelsABGR in sequence, one row after another, so the list needs at least w * h
    /// entries or the indexer throws. Each value is split into alpha (bits 24-31), blue, green and
    /// red (bits 0-7), each scaled to 0..1; for example 0xff0000ff gives opaque red.
    /// </summary>
    private static ImageSource? MakeImage(int w, int h, List<uint> imagePixelsABGR)
    {
        var bmp_maker = new BmpMaker(w, h);
        var index = -1;
        foreach (var i in Enumerable.Range(0, h))
        {
            foreach (var j in Enumerable.Range(0, w))
            {
                index++;
                var pixel = imagePixelsABGR[index];
                var alpha = (float)((pixel >> 24) & 0xff) / 255.0f;
                var blue = (float)((pixel >> 16) & 0xff) / 255.0f;
                var green = (float)((pixel >> 8) & 0xff) / 255.0f;
                var red = (float)((pixel >> 0) & 0xff) / 255.0f;
                // The first argument counts rows from the far end: source row 0 is passed as h - 1
                // and the last source row as 0.
                bmp_maker.SetPixel(h - 1 - i, j, new Color(red, green, blue, alpha));
            }
        }

        return bmp_maker.Generate();
    }



    /// <summary>
    /// Set bits become 0xff000000 (opaque, every colour byte zero, so black) and clear bits become
    /// 0xffffffff (opaque white). Reading bitMatrix[i, j] with i along the width keeps the list in
    /// the row-major order ImageData uses. A 0 x 0 matrix gives an empty list.
    /// </summary>
    public static ImageData MakeBlackWhiteImageFromBitMatrix(IQRBitMatrix bitMatrix)
    {
        var image_data = new ImageData();
        image_data.width = (uint)bitMatrix.Width;
        image_data.height = (uint)bitMatrix.Height;
        var nPixels = bitMatrix.Width * bitMatrix.Height;
        image_data.pixels = new List<uint>(nPixels);
        for (var j = 0; j < image_data.height; j++)
        {
            for (var i = 0; i < image_data.width; i++)
            {
                if (bitMatrix[i, j]) // bitmatrix is transposed of what we want
                {
                    image_data.pixels.Add(0xff000000);
                }
                else
                {
                    image_data.pixels.Add(0xffffffff);
                }
            }
        }

        return image_data;
    }

    public static Vp3Vp4StitchAndPreview CallPhotoStitchCreationFunctionDirect(
        IPhotostitch photoStitch,
        IQRBitMatrix bitMatrix,
        uint longest_side_in_mm,
        byte density,
        bool wantsImage,
        uint wPreview,
        uint hPreview,
        bool includeVp3)
    {
        var vp3_vp4_ret_val = new Vp3Vp4StitchAndPreview();
        try
        {
            var image_data = MakeBlackWhiteImageFromBitMatrix(bitMatrix);
            var width_in_pixels = bitMatrix.Width;
            var height_in_pixels = bitMatrix.Height;
            uint wSizeInMm;
            uint hSizeInMm;

            // Both sizes are longest_side_in_mm times 10, and the shorter side is scaled by the
            // pixel ratio in integer arithmetic: with 50 and 200 x 100 pixels, w is 500 and h is
            // 50*10*100/200 = 250. Square matrices take the else branch and get equal sides. A 0 x
            // 0 matrix divides by zero there and ends in the catch.
            if ((width_in_pixels) > (height_in_pixels))
            {
                wSizeInMm = longest_side_in_mm * 10;
                hSizeInMm = (uint)(longest_side_in_mm * 10 * height_in_pixels / width_in_pixels);
            }
            else
            {
                // flip it; it is a vertical image
                hSizeInMm = longest_side_in_mm * 10;
                wSizeInMm = (uint)(longest_side_in_mm * 10 * width_in_pixels / height_in_pixels);
            }

            // The thread colour and output format are fixed, and density is cast straight to
            // PhotostitchDensity.
            var vp_thread_color = PhotostitchThread.VpThreadArcticWhite;
            var vp_thread_type = PhotostitchEmbroideryFormat.VpFormatVp4;
            var stitch_results = photoStitch.MakePhotoStitchC(
                image_data.width,
                image_data.height,
                image_data.pixels.ToArray(),
                wSizeInMm,
                hSizeInMm,
                wantsImage,
                wPreview,
                hPreview,
                (PhotostitchDensity)density,
                vp_thread_color,
                vp_thread_type);
            // The preview size comes from the result's wImage and hImage, not from wPreview and
            // hPreview.
            vp3_vp4_ret_val.stitchPreview = MakeImage((int)stitch_results.wImage, (int)stitch_results.hImage,
                stitch_results.imagePixelsABGR.ToList());
            vp3_vp4_ret_val.embroideryVP4FileBytesAsBase64String =
                Convert.ToBase64String(stitch_results.embroideryFileBytes);
            vp3_vp4_ret_val.designLeftInTenthMM = stitch_results.embroideryLeft;
            vp3_vp4_ret_val.designTopInTenthMM = stitch_results.embroideryTop;
            vp3_vp4_ret_val.designRightInTenthMM = stitch_results.embroideryRight;
            vp3_vp4_ret_val.designBottomInTenthMM = stitch_results.embroideryBottom;
            if (includeVp3)
            {
                // If the conversion returns null, the VP3 string stays null and the VP4 result is
                // still returned.
                var vp3_bytes = photoStitch.ConvertVp4BytesToVp3BytesC(stitch_results.embroideryFileBytes);
                if (vp3_bytes != null)
                {
                    vp3_vp4_ret_val.embroideryVP3FileBytesAsBase64String = Convert.ToBase64String(vp3_bytes);
                }
            }

            // Runs only after every field of stitch_results has been copied or converted.
            stitch_results.freeResult();
            return vp3_vp4_ret_val;
        }
        catch (Exception ex)
        {
            // Callers can detect failure by the null VP4 string.
            Console.WriteLine("Exception caught: {0}", ex);
            vp3_vp4_ret_val.embroideryVP3FileBytesAsBase64String = null;
            vp3_vp4_ret_val.stitchPreview = null;
            vp3_vp4_ret_val.embroideryVP4FileBytesAsBase64String = null;
            vp3_vp4_ret_val.nCol = 0;
            return vp3_vp4_ret_val;
        }
    }


    /// <summary>
    /// Takes the same steps as CallPhotoStitchCreationFunctionDirect but calls MakeTraceStitch with
    /// the trace settings. The size goes in as one float in millimetres, not multiplied by 10.
    /// </summary>
    public static Vp3Vp4StitchAndPreview CallTraceStitchCreationFunctionDirect(
        IPhotostitch photoStitch,
        IQRBitMatrix bitMatrix,
        uint longest_side_in_mm,
        byte traceType,
        float border_width_in_mm,
        byte borderDensity,
        float run_length_in_mm,
        uint wPreview,
        uint hPreview,
        bool includeVp3
    )
    {
        var vp3_vp4_ret_val = new Vp3Vp4StitchAndPreview();
        try
        {
            // traceType is cast straight to PhotostitchQuickTraceType.
            var photostitch_quick_trace_type = (PhotostitchQuickTraceType)traceType;
            var vp_thread_color = PhotostitchThread.VpThreadArcticWhite;
            var vp_thread_type = PhotostitchEmbroideryFormat.VpFormatVp4;
            var image_data = MakeBlackWhiteImageFromBitMatrix(bitMatrix);
            var trace_width = image_data.width;
            var trace_height = image_data.height;
            var longestSideInMm = (float)longest_side_in_mm;

            // For portrait matrices the length is scaled by width/height in unsigned integer
            // arithmetic before the float cast, so the result truncates: 30 mm with 70 x 90 pixels
            // gives 30*70/90 = 23, not 23.33. Square and landscape matrices, including 0 x 0, keep
            // longest_side_in_mm.
            if (trace_width < trace_height)
            {
                // flip it; it is a vertical image
                longestSideInMm = (float)(longest_side_in_mm * trace_width / trace_height);
            }

            var stitch_results = photoStitch.MakeTraceStitch(
                image_data.width,
                image_data.height,
                image_data.pixels.ToArray(),
                photostitch_quick_trace_type,
                longestSideInMm,
                wPreview,
                hPreview,
                border_width_in_mm,
                borderDensity,
                run_length_in_mm,
                vp_thread_color,
                vp_thread_type
            );
            vp3_vp4_ret_val.stitchPreview = MakeImage((int)stitch_results.wImage, (int)stitch_results.hImage,
                stitch_results.imagePixelsABGR.ToList());
            vp3_vp4_ret_val.embroideryVP4FileBytesAsBase64String =
                Convert.ToBase64String(stitch_results.embroideryFileBytes);
            vp3_vp4_ret_val.designLeftInTenthMM = stitch_results.embroideryLeft;
            vp3_vp4_ret_val.designTopInTenthMM = stitch_results.embroideryTop;
            vp3_vp4_ret_val.designRightInTenthMM = stitch_results.embroideryRight;
            vp3_vp4_ret_val.designBottomInTenthMM = stitch_results.embroideryBottom;
            if (includeVp3)
            {
                var vp3_bytes = photoStitch.ConvertVp4BytesToVp3BytesC(stitch_results.embroideryFileBytes);
                if (vp3_bytes != null)
                {
                    vp3_vp4_ret_val.embroideryVP3FileBytesAsBase64String = Convert.ToBase64String(vp3_bytes);
                }
            }

            stitch_results.freeResult();
            return vp3_vp4_ret_val;
        }
        catch (Exception ex)
        {
            // Builds the same failure result as the fill-stitch path.
            Console.WriteLine("Exception caught: {0}", ex);
            vp3_vp4_ret_val.embroideryVP3FileBytesAsBase64String = null;
            vp3_vp4_ret_val.stitchPreview = null;
            vp3_vp4_ret_val.embroideryVP4FileBytesAsBase64String = null;
            vp3_vp4_ret_val.nCol = 0;
            return vp3_vp4_ret_val;
        }
    }
}
