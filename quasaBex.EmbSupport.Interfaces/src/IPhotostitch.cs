/*
 * Declares the stitch-generation contract and its option enums, plus PSCC_Result, a struct whose
 * pointer and count fields the native helpers copy into a managed StitchCreationResult.
 */
using System;
using UInt32 = System.UInt32;


namespace quasaBex.EmbSupport.Interfaces
{
    /// <summary>
    /// Several names share values: _min, _default and _1 are all 1, and _max equals _9, so the
    /// valid range is 1 to 9.
    /// </summary>
    public enum PhotostitchDensity {
        _min = 1,
        _default = 1,
        _1 = 1,
        _2 = 2,
        _3 = 3,
        _4 = 4,
        _5 = 5,
        _6 = 6,
        _7 = 7,
        _8 = 8,
        _9 = 9,
        _max = 9,
};

    /// <summary>
    /// Values are explicit from 0 to 3; PhotostitchDummy casts the chosen value to a byte when
    /// seeding its preview.
    /// </summary>
    public enum PhotostitchThread {
        RARay40_2296_Black=0,
        RARay40_2265_Charcoal=1,
        RARay40_2508_Rosewood=2,
        VpThreadArcticWhite=3
}

    public enum PhotostitchEmbroideryFormat
    {
        none,
        vp3,
        vp4,
        /// <summary>
        /// Has the same value as vp4, so a switch case on vp4 also matches it.
        /// </summary>
        VpFormatVp4 = vp4,
    }

    public enum PhotostitchQuickTraceType {
        satinLine,
        doubleTrace,
        quadTrace
};


    /// <summary>
    /// The pointer fields refer to native memory; nEmbroideryFileBytes gives the byte length, while
    /// MakeImagePixels derives the pixel block size as wImage*hImage*4.
    /// </summary>
    public struct PSCC_Result
    {
        public uint returnCode;
        public uint warningFlags;
        public IntPtr imagePixelsABGR;
        public uint wImage;
        public uint hImage;
        public IntPtr embroideryFileBytes;
        public uint nEmbroideryFileBytes;
        public int embroideryLeft;
        public int embroideryTop;
        public int embroideryRight;
        public int embroideryBottom;
    }

    public interface IPhotostitch
    {
        StitchCreationResult MakePhotoStitchC(
            uint wImage,
            uint hImage,
            uint[] pImagePixelsABGR,
            uint wOutput,
            uint hOutput,
            bool wantsImage,
            uint wPreview,
            uint hPreview,
            PhotostitchDensity density,
            PhotostitchThread threadNum,
            PhotostitchEmbroideryFormat embroideryFormat
            );

        StitchCreationResult MakeTraceStitch(
            uint wImage,
            uint hImage,
            uint[] pImagePixelsABGR,
            PhotostitchQuickTraceType traceType,
            float outputWidth,
            uint wPreview,
            uint hPreview,
            float borderWidth,
            byte borderDensity,
            float traceRunLength,
            PhotostitchThread threadNum,
            PhotostitchEmbroideryFormat embroideryFormat
            );


        byte[] ConvertVp4BytesToVp3BytesC(Byte[] embroideryVP4FileBytes);
    }
}
