// Stand-in for the native stitch library's QR entry points (PSCC_MakeQRCodeStitchC,
// PSCC_ConvertVp4BytesToVp3BytesC, PSCC_FreeResult), in the shapes quasaBex.QR.Services.QRStitch binds.
// Results live in unmanaged memory as the native ones do. The stitch preview and the design bounds
// come from the QR modules; the VP4/VP3 file bytes are the sample files of the project's own managed
// stand-in (PhotostitchDummy), as no VP4 writer exists here.
using System.Runtime.InteropServices;
using quasaBex.EmbSupport.Interfaces;
using quasaBex.EmbSupport.Interfaces.Interfaces;

namespace QRStitchNative;

public static class PSCC
{
    static readonly IPhotostitch Files = new PhotostitchDummy();

    /// <summary>pImageQRCode holds nCol*nRow cells row by row, '0' (or 0) dark, anything else light.
    /// Colour option 0 stitches the dark modules in black, 1 the light ones in white. Bounds are in
    /// tenths of a millimetre, centred on 0; returnCode 1 for a matrix shorter than nCol*nRow.</summary>
    public static PSCC_Result MakeQRCodeStitchC((uint nCol, uint nRow, char[] pImageQRCode, bool wantsImage, int stitchEffects,
        int coloursOptions, int blockSizeInTenthOfMM, bool autoTrim, int stitchAngle) args)
    {
        int nc = (int)args.nCol, nr = (int)args.nRow;
        if (nc == 0 || nr == 0 || args.pImageQRCode == null || args.pImageQRCode.Length < nc * nr || args.blockSizeInTenthOfMM <= 0)
            return new PSCC_Result { returnCode = 1 };
        bool Stitched(int x, int y) => (args.pImageQRCode[y * nc + x] is '0' or '\0') == (args.coloursOptions != 1);
        var res = new PSCC_Result
        {
            embroideryLeft = -nc * args.blockSizeInTenthOfMM / 2,
            embroideryTop = -nr * args.blockSizeInTenthOfMM / 2,
        };
        res.embroideryRight = res.embroideryLeft + nc * args.blockSizeInTenthOfMM;
        res.embroideryBottom = res.embroideryTop + nr * args.blockSizeInTenthOfMM;
        if (args.wantsImage)
        {
            // Each module is a block of fill rows (1 px thread, 1 px gap) across the stitch angle.
            int p = Math.Max(2, 256 / Math.Max(nc, nr));
            bool vertical = Math.Abs(args.stitchAngle) % 180 == 90;
            uint thread = args.coloursOptions == 1 ? 0xFFFFFFFFu : 0xFF000000u;
            var px = new int[nc * p * nr * p];
            for (int y = 0; y < nr * p; y++)
                for (int x = 0; x < nc * p; x++)
                    if (Stitched(x / p, y / p) && (vertical ? x : y) % 2 == 0)
                        px[y * nc * p + x] = unchecked((int)thread);
            res.wImage = (uint)(nc * p);
            res.hImage = (uint)(nr * p);
            res.imagePixelsABGR = Marshal.AllocHGlobal(px.Length * 4);
            Marshal.Copy(px, 0, res.imagePixelsABGR, px.Length);
        }
        var vp4 = Files.MakePhotoStitchC(0, 0, null, 0, 0, false, 0, 0, PhotostitchDensity._default,
            PhotostitchThread.VpThreadArcticWhite, PhotostitchEmbroideryFormat.vp4).embroideryFileBytes;
        SetFile(ref res, vp4);
        return res;
    }

    public static PSCC_Result ConvertVp4BytesToVp3BytesC((nint vp4, uint n) args)
    {
        if (args.vp4 == 0 || args.n == 0) return new PSCC_Result { returnCode = 1 };
        var input = new byte[args.n];
        Marshal.Copy(args.vp4, input, 0, input.Length);
        var res = new PSCC_Result();
        SetFile(ref res, Files.ConvertVp4BytesToVp3BytesC(input));
        return res;
    }

    public static void FreeResult(ref PSCC_Result r)
    {
        if (r.imagePixelsABGR != 0) Marshal.FreeHGlobal(r.imagePixelsABGR);
        if (r.embroideryFileBytes != 0) Marshal.FreeHGlobal(r.embroideryFileBytes);
        r.imagePixelsABGR = r.embroideryFileBytes = 0;
        r.nEmbroideryFileBytes = 0;
    }

    static void SetFile(ref PSCC_Result r, byte[] bytes)
    {
        r.nEmbroideryFileBytes = (uint)bytes.Length;
        r.embroideryFileBytes = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, r.embroideryFileBytes, bytes.Length);
    }
}
