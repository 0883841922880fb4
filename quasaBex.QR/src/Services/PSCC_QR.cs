/*
 * Connects QR embroidery generation to a native library whose functions are supplied as delegates
 * when a QRStitch is created. Generation returns a StitchCreationResult that carries a closure for
 * releasing the native result. Conversion copies VP4 bytes into unmanaged memory, calls the native
 * converter and copies the VP3 output back. The extension method chains the two steps,
 * base64-encodes both files, copies the preview and releases the native result in its finally
 * block.
 */
using System.Runtime.InteropServices;
using quasaBex.EmbSupport.Interfaces;
using System.Linq;
using System;
using System.Collections.Generic;
using quasaBex.EmbSupport.Interfaces.Interfaces;

namespace quasaBex.QR.Services;


public struct PSCC_QRCodeResult
{
    public uint returnCode;
    public uint wImagePreview;
    public uint hImagePreview;
    public List<uint>? imagePixelsABGR;
    public string? embroideryVP3FileBytesAsBase64String;
    public string? embroideryVP4FileBytesAsBase64String;
}

public class QRStitch : IQRStitch
{

    // Delegates wired to the native library

    public required Func<(nint vp4, uint n), PSCC_Result> PSCC_ConvertVp4BytesToVp3BytesC;
    /// <summary>
    /// Releases a native PSCC_Result by ref, so callers pass the same variable they received from
    /// the native call.
    /// </summary>
    public required ActionRef<PSCC_Result> PSCC_FreeResult { get; set; }

    // Action doesn't support ref, so define your own delegate type:
    public delegate void ActionRef<T>(ref T item);

    /// <summary>
    /// Marked required, so an object initializer must assign it; the tuple bundles the parameters
    /// that MakeQRCodeStitchC forwards unchanged.
    /// </summary>
    public required Func<(uint nCol, uint nRow, char[] pImageQRCode, bool wantsImage, int stitchEffects, int coloursOptions, int blockSizeInTenthOfMM,
        bool autoTrim, int stitchAngle), PSCC_Result> PSCC_MakeQRCodeStitchC
    {
        get;
        set;
    }


    byte[] IQRStitch.ConvertVp4BytesToVp3BytesC(byte[] embroideryVP4FileBytes)
    {
        // Release steps are queued as each resource is acquired and run in order in the finally
        // block, so each early return frees only what already exists.
        var cleanup = new List<Action>();

        try
        {
            int inSize = embroideryVP4FileBytes.Length;

            IntPtr vp4Ptr = Marshal.AllocHGlobal(inSize);
            if (vp4Ptr == IntPtr.Zero)
            {
                return Array.Empty<byte>();
            }
            // Registered after the zero-pointer check, so the finally block never frees a zero
            // pointer.
            cleanup.Add(() => Marshal.FreeHGlobal(vp4Ptr));
            Marshal.Copy(embroideryVP4FileBytes, 0, vp4Ptr, inSize);

            var res = PSCC_ConvertVp4BytesToVp3BytesC((vp4Ptr, (uint)inSize));

            // Registered before returnCode is checked, so a failed native result is still
            // released.
            cleanup.Add(() => PSCC_FreeResult(ref res));

            if (res.returnCode != 0)
            {
                return Array.Empty<byte>();
            }

            uint nOut = res.nEmbroideryFileBytes;
            IntPtr outPtr = res.embroideryFileBytes;

            if (outPtr == IntPtr.Zero)
            {
                return Array.Empty<byte>();
            }

            // Copies the native output into managed memory before the finally block frees it; an
            // nOut of 0 gives an empty array.
            var outBytes = new byte[(int)nOut];
            Marshal.Copy(outPtr, outBytes, 0, (int)nOut);
            return outBytes;
        }
        finally
        {
            foreach (var act in cleanup)
            {
                act();
            }
        }
    }

    public StitchCreationResult MakeQRCodeStitchC(
        uint nCol,
        uint nRow,
        char[] pImageQRCode,
        bool wantsImage,
        int stitchEffects,
        int coloursOptions,
        int blockSizeInTenthOfMM,
        bool autoTrim,
        int stitchAngle)
    {
        var res = PSCC_MakeQRCodeStitchC(
            (nCol, nRow, pImageQRCode,
                        wantsImage,
                        stitchEffects, coloursOptions, blockSizeInTenthOfMM, autoTrim, stitchAngle));

        // The freeResult lambda captures res, so invoking it later passes that same captured
        // variable by ref to PSCC_FreeResult; the extension below invokes it in a finally block.
        return new StitchCreationResult
        {
            returnCode = res.returnCode,
            warningFlags = res.warningFlags,
            imagePixelsABGR = EmbSupportNativeHelpers.MakeImagePixels(res.imagePixelsABGR, res.wImage, res.hImage),
            wImage = res.wImage,
            hImage = res.hImage,
            embroideryFileBytes =
            EmbSupportNativeHelpers.MakeEmbroideryFileBytes(res.embroideryFileBytes, res.nEmbroideryFileBytes),
            embroideryLeft = res.embroideryLeft,
            embroideryTop = res.embroideryTop,
            embroideryRight = res.embroideryRight,
            embroideryBottom = res.embroideryBottom,
            // Bind the exact native release function:
            freeResult = () => PSCC_FreeResult(ref res)
        };

    }


}
public static class QRStitchExtensions
{
    /// <summary>
    /// Returns a result with both files and the preview filled only when generation succeeds;
    /// otherwise the other fields stay default and returnCode holds the native error code.
    /// </summary>
    public static PSCC_QRCodeResult MakeQRCodeStitchAndPreview(
        this quasaBex.EmbSupport.Interfaces.IQRStitch qr,
        uint nCol, uint nRow,
        char[] pImageQRCode,
        bool wantsImage,
        int stitchEffects,
        int coloursOptions,
        int blockSizeInTenthOfMM,
        bool autoTrim,
        int stitchAngle)
    {
        var output = new PSCC_QRCodeResult();

        // Declared outside the try so the finally block can reach it; it stays null if
        // MakeQRCodeStitchC throws.
        quasaBex.EmbSupport.Interfaces.StitchCreationResult? res = null;
        try
        {

            // 1) Generate stitch
            res = qr.MakeQRCodeStitchC(
                nCol, nRow, pImageQRCode,
                wantsImage, stitchEffects,
                coloursOptions, blockSizeInTenthOfMM,
                autoTrim, stitchAngle);

            output.returnCode = res.returnCode;

            if (res.returnCode == 0)
            {
                output.embroideryVP4FileBytesAsBase64String =
                    Convert.ToBase64String(res.embroideryFileBytes);

                // 2) Copy preview info
                output.wImagePreview = res.wImage;
                output.hImagePreview = res.hImage;
                // ToList copies the pixels into the output before the finally block runs
                // freeResult.
                output.imagePixelsABGR = res.imagePixelsABGR.ToList();

                // 3) Convert VP4 → VP3
                var vp3Bytes = qr.ConvertVp4BytesToVp3BytesC(res.embroideryFileBytes);
                // QRStitch reports a failed conversion with an empty array rather than null, so in
                // that case the VP3 string becomes empty instead of staying null.
                if (vp3Bytes != null)
                {
                    output.embroideryVP3FileBytesAsBase64String = Convert.ToBase64String(vp3Bytes);
                }
            }

            return output;
        }
        finally
        {
            if (res != null)
            {
                // Runs for success and error codes alike, so the native result is released on both
                // paths.
                res.freeResult?.Invoke();
            }
        }
    }

}
