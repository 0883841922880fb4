/*
 * Copies native buffers (a byte block and an ABGR pixel block addressed by IntPtr) into managed
 * arrays for a StitchCreationResult, and provides PhotostitchDummy, an IPhotostitch implementation
 * that does no real stitching. PhotostitchDummy hashes the input pixels plus density and thread
 * with Adler-32, seeds a Random with that hash, and draws ten random lines into a preview through
 * the nested Image class, so identical inputs give identical previews. Its embroidery output is
 * one of two base64 constants decoded on each call. Its trace and conversion methods reuse the
 * same preview path and constants.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace quasaBex.EmbSupport.Interfaces
{

    /// <summary>
    /// Managed form of a stitch result: it mirrors PSCC_Result, except that each pointer-plus-count
    /// pair becomes an array whose Length carries the count, and it adds freeResult.
    /// </summary>
    public class StitchCreationResult
    {
        public UInt32 returnCode;
        public UInt32 warningFlags;
        public UInt32[] imagePixelsABGR;
        public UInt32 wImage;
        public UInt32 hImage;
        public Byte[] embroideryFileBytes;
        public int embroideryLeft;
        public int embroideryTop;
        public int embroideryRight;
        public int embroideryBottom;
        public Action freeResult; // Frees memory allocated natively
    }

    namespace Interfaces
    {
        /// <summary>
        /// Declared inside a nested Interfaces namespace, so its full name is
        /// quasaBex.EmbSupport.Interfaces.Interfaces.EmbSupportNativeHelpers and callers must
        /// import that inner namespace.
        /// </summary>
        public static class EmbSupportNativeHelpers
        {
            /// <summary>
            /// Copies nEmbroideryFileBytes bytes from native memory into a new array; the native
            /// block is not released here.
            /// </summary>
            public static byte[] MakeEmbroideryFileBytes(IntPtr embroideryFileBytes, UInt32 nEmbroideryFileBytes)
            {
                // A null pointer or zero length yields an empty array rather than null, so callers
                // can read Length without a null check.
                if (embroideryFileBytes == IntPtr.Zero || nEmbroideryFileBytes == 0)
                {
                    return Array.Empty<byte>();
                }
                var result = new byte[nEmbroideryFileBytes];
                // The uint count is cast to int because Marshal.Copy takes an int length.
                Marshal.Copy( embroideryFileBytes, result, 0, (int) nEmbroideryFileBytes );
                return result;

            }

            /// <summary>
            /// Reads wImage*hImage pixels of 4 bytes each from native memory and assembles each
            /// 4-byte group into one uint; for example, a 2x3 image gives 6 pixels, 24 bytes copied
            /// and source offsets 0, 4, ..., 20.
            /// </summary>
            public static uint[] MakeImagePixels(IntPtr imagePixelsABGR, uint wImage, uint hImage)
            {
                var nPixels = (int)(wImage * hImage);
                var nBytes = wImage * hImage * 4; // bytes per ABGR
                // A null pointer or a zero area (either dimension 0) returns an empty array.
                if (imagePixelsABGR == IntPtr.Zero || nBytes == 0)
                {
                    return Array.Empty<UInt32>();
                }
                var bytes = new byte[nBytes];
                Marshal.Copy(imagePixelsABGR, bytes, 0, (int)nBytes);
                var result = new uint[nPixels];
                var sourceIx = 0;
                for (int destIx = 0; destIx < nPixels; destIx++, sourceIx += 4)
                {
                    // BitConverter uses the platform byte order, so the byte order in native
                    // memory decides which channel lands in the top byte of each uint.
                    result[destIx] = BitConverter.ToUInt32(bytes, sourceIx);
                }
                return result;
            }
        }

        public class PhotostitchDummy : IPhotostitch
        {
            /// <summary>
            /// Decoding both constants here makes construction throw FormatException if either text
            /// is not valid base64; the decoded bytes are discarded.
            /// </summary>
            public PhotostitchDummy()
            {
                Convert.FromBase64String(vp4_text_as_b64);
                Convert.FromBase64String(vp3_text_as_b64);
            }

            /// <summary>
            /// Adler-32 checksum: a starts at 1 and sums the bytes, b sums the successive values of
            /// a, both mod 65521, and the result packs b into the high 16 bits and a into the low
            /// 16. Empty input gives 1; the single byte 1 gives a=2, b=2, so 0x00020002.
            /// </summary>
            private static uint Adler32(IEnumerable<byte> bytez)
            {
                uint a = 1, b = 0;
                foreach (byte c in bytez)
                {
                    a = (a + c) % 65521;
                    b = (b + a) % 65521;
                }
                return (b << 16) | a;
            }

            /// <summary>
            /// Wrapper over a row-major w by h pixel array with pixel (x, y) at index x + y*w; it
            /// holds the array it is given, so drawing writes straight into that buffer.
            /// </summary>
            class Image
            {
                public int w { get; init; }
                public int h { get; init; }
                public uint[] img { get; init; }

                /// <summary>
                /// Walks the line step by step: steps is the larger of |dx| and |dy|, x and y
                /// advance by dx/steps and dy/steps, and steps+1 points are visited with
                /// coordinates truncated toward zero. For example, (0,0) to (4,2) gives steps 4,
                /// increments 1 and 0.5, and points (0,0), (1,0), (2,1), (3,1), (4,2).
                /// </summary>
                public void DrawLine(int x1, int y1, int x2, int y2, uint aabbggrr)
                {
                    int dx = x2 - x1;
                    int dy = y2 - y1;
                    int steps = Math.Abs(dx) > Math.Abs(dy) ? Math.Abs(dx) : Math.Abs(dy);
                    var xInc = ((float)dx) / steps;
                    var yInc  = ((float)dy) / steps;
                    float x = x1;
                    float y = y1;
                    for (int n = 0; n <= steps; n++)
                    {
                        var px = (int)x;
                        var py = (int)y;
                        // A point is written only when px and py are strictly above 0 and below w
                        // and h, so off-image points are dropped and never index outside img.
                        if (0 < px && px < w && 0 < py && py < h) img[px + py * w] = aabbggrr;
                        x += xInc;
                        y += yInc;
                    }
                }
            }

            /// <summary>
            /// Reads neither wImage, hImage, wOutput nor hOutput; the result depends only on the
            /// pixel array, density, thread, preview size, wantsImage and embroideryFormat, and
            /// returnCode and warningFlags stay 0.
            /// </summary>
            StitchCreationResult IPhotostitch.MakePhotoStitchC(uint wImage, uint hImage, uint[] pImagePixelsABGR, uint wOutput, uint hOutput, bool wantsImage, uint wPreview, uint hPreview, PhotostitchDensity density, PhotostitchThread threadNum, PhotostitchEmbroideryFormat embroideryFormat)
            {
                var result = new StitchCreationResult();
                // No native memory is allocated here, so freeResult is a no-op that callers can
                // still invoke as they would for a native result.
                result.freeResult = () => { };


                // Fixed bounds of -200, -200 to 250, 220, set regardless of input.
                result.embroideryLeft = -200;
                result.embroideryTop = -200;
                result.embroideryRight = 250;
                result.embroideryBottom = +220;

                // Lazy byte stream for the seed: each pixel yields its 4 bytes from most to least
                // significant, then one byte each for density and thread. It is only enumerated
                // inside the null check below, so a null pixel array is never walked.
                IEnumerable<byte> SeedBytes()
                {
                    foreach (uint c in pImagePixelsABGR)
                    {
                        yield return (byte)((c >> 24) & 0xFF);
                        yield return (byte)((c >> 16) & 0xFF);
                        yield return (byte)((c >> 8) & 0xFF);
                        yield return (byte)(c & 0xFF);
                    }
                    yield return (byte)density;
                    yield return (byte)threadNum;
                }

                if (wantsImage && pImagePixelsABGR != null)
                {
                    // The checksum is reinterpreted as an int, possibly negative, and used as the
                    // Random seed, so the same pixels, density and thread produce the same ten
                    // lines.
                    var seed = (int)Adler32(SeedBytes());

                    Random random = new Random(seed);
                    // When wantsImage is false or the pixel array is null, wImage, hImage and
                    // imagePixelsABGR keep their defaults of 0, 0 and null.
                    result.wImage = wPreview;
                    result.hImage = hPreview;
                    // The new array starts all zero, so pixels that no line touches stay 0; Image
                    // wraps this same array, so the lines drawn below land in
                    // result.imagePixelsABGR.
                    var img = new uint[wPreview * hPreview];
                    result.imagePixelsABGR = img;
                    var image = new Image { w = (int)wPreview, h = (int)hPreview, img = img };

                    for (int i = 0; i < 10; i++)
                    {
                        var x1 = random.Next(0, (int)wPreview);
                        var x2 = random.Next(0, (int)wPreview);
                        var y1 = random.Next(0, (int)hPreview);
                        var y2 = random.Next(0, (int)hPreview);

                        // The upper bound of Next is exclusive, so each channel lies in 128..254.
                        int red = 128 + random.Next(0, 127);
                        int green = 128 + random.Next(0, 127);
                        int blue = 128 + random.Next(0, 127);
                        // Packs alpha 0xFF into the top byte, then blue, green and red down to the
                        // low byte; for example, red 128, green 200 and blue 254 give 0xFFFEC880.
                        UInt32 colour = (uint)(0xFF000000 + red + green * 0x100 + blue * 0x10000);
                        
                        image.DrawLine(x1, y1, x2, y2, colour);
                    }                    
                }

                // none sets null; vp3 and vp4 decode a fresh array on every call, so each caller
                // gets its own copy. VpFormatVp4 has the same value as vp4 and takes that case,
                // and any other value leaves the field null.
                switch(embroideryFormat)
                {
                    case PhotostitchEmbroideryFormat.none:
                        result.embroideryFileBytes = null;
                        break;
                    case PhotostitchEmbroideryFormat.vp3:
                        result.embroideryFileBytes = Convert.FromBase64String(vp3_text_as_b64);
                        break;
                    case PhotostitchEmbroideryFormat.vp4:
                        result.embroideryFileBytes = Convert.FromBase64String(vp4_text_as_b64);
                        break;
                }

                return result;

            }

            StitchCreationResult IPhotostitch.MakeTraceStitch(uint wImage, uint hImage, uint[] pImagePixelsABGR, PhotostitchQuickTraceType traceType, float outputWidth, uint wPreview, uint hPreview, float borderWidth, byte borderDensity, float traceRunLength, PhotostitchThread threadNum, PhotostitchEmbroideryFormat embroideryFormat)
            {
                // Reuses the photo path with a 200 by 200 output, a preview always requested and
                // density _4; trace type, output width, border settings and run length do not
                // affect the result. The cast is needed because MakePhotoStitchC is an explicit
                // interface implementation.
                return ((IPhotostitch)this).MakePhotoStitchC(wImage, hImage, pImagePixelsABGR, 200, 200, true, wPreview, hPreview, PhotostitchDensity._4, threadNum, embroideryFormat);
            }


            byte[] IPhotostitch.ConvertVp4BytesToVp3BytesC(byte[] embroideryVP4FileBytes)
            {
                // The input bytes are not read; every call returns a newly decoded copy of the vp3
                // constant.
                return Convert.FromBase64String(vp3_text_as_b64);
            }

            /// <summary>
            /// Base64 text decoded into the bytes returned for vp4 requests;
            /// Convert.FromBase64String skips the line breaks and indentation inside the verbatim
            /// string as whitespace.
            /// </summary>
            private string vp4_text_as_b64 =
            @"
JVZwNCUBAAAATXNhCt90KTyHa0QshC8APHz356BpbmZvAAAAACoBAABudHRuAAAAAAwBAAACAG50
ZXMAAHN0Z3P+AExldHRlcmluZzogDQpMZXR0ZXJzOiB2cDQNCkNhdGVnb3J5OiBUcmFkaXRpb25h
bA0KRm9udDogTWljcm8gOC01MG1tLCBTaXplOiA4IG1tLCBHYXA6IDANCldpZHRoOiAxMDAlLCBI
ZWlnaHQ6IDEwMCUNCkxpbmUgdHlwZTogSG9yaXpvbnRhbA0KQWxpZ25tZW50OiBDZW50ZXIsIExp
bmUgU3BhY2luZzogMS4yIG1tDQpSdW5uaW5nIFN0aXRjaDogU3RpdGNoIExlbmd0aD0xLjVtbQ0K
RG91YmxlIFN0aXRjaDogU3RpdGNoIExlbmd0aD0xLjVtbQ0KWgAAAAEAAAABALT/x/84AC8AAWhv
b3AAAAAAUgAAACYASHZQZmFmZl8yNDB4MTUwX0Rlc2lnbmVyX0pld2VsX0hvb3BfSUkjAEh1c3F2
YXJuYSBWaWtpbmcgREVTSUdORVIgRVBJQ+KEoiAzANwFYAkAc2JkcwAAAAAuAgAAAQBzYmRuAAAA
ACACAAAAAAAAAAAAAAAAAAAAAAAAAG50dG4AAAAADAEAAAIAbnRlcwAAc3Rnc/4ATGV0dGVyaW5n
OiANCkxldHRlcnM6IHZwNA0KQ2F0ZWdvcnk6IFRyYWRpdGlvbmFsDQpGb250OiBNaWNybyA4LTUw
bW0sIFNpemU6IDggbW0sIEdhcDogMA0KV2lkdGg6IDEwMCUsIEhlaWdodDogMTAwJQ0KTGluZSB0
eXBlOiBIb3Jpem9udGFsDQpBbGlnbm1lbnQ6IENlbnRlciwgTGluZSBTcGFjaW5nOiAxLjIgbW0N
ClJ1bm5pbmcgU3RpdGNoOiBTdGl0Y2ggTGVuZ3RoPTEuNW1tDQpEb3VibGUgU3RpdGNoOiBTdGl0
Y2ggTGVuZ3RoPTEuNW1tDQoAAQAAAO7/LwB0aHJkAAAAACwAAAAWAFJvYmlzb24tQW50b24gUmF5
b24gNDAEADIzMjMFAEhvbGx5CCgRWiAAALIAAAD4/gYC/P4GAvH88fzx+/P9DQMPBQ8EDwT78fry
9vPv/hECCg0GDgUP/fgCBv/9AgWAAxLnBgT7/QQC+/0MCA8K8fb0+Pf69Pj09/f6+AAIAAkGDAkM
CBT3/fD68fT38AH3A/8Q/woB9gHwCf0Q/wwJBg8DEP74Agb//AEGgAMJ8Pz4Awb+/AMG+fL49Pbz
8/0NAwoNCAwHDgjzC/D0+PD1EAsMCBEM7/QI9PwHA/v+AwP7
";
    /// <summary>
    /// Base64 text decoded into the bytes returned for vp3 requests and by
    /// ConvertVp4BytesToVp3BytesC.
    /// </summary>
    string vp3_text_as_b64 =@"
JXZzbSUAADAAUAByAG8AZAB1AGMAZQBkACAAYgB5ACAAVgBTAE0AIABHAHIAbwB1AHAAIABBAEIA
AgAAAAWSAfwAUwBlAHQAdABpAG4AZwBzADoATABlAHQAdABlAHIAaQBuAGcAOgAgAAoATABlAHQA
dABlAHIAcwA6ACAAdgBwADMACgBDAGEAdABlAGcAbwByAHkAOgAgAFQAcgBhAGQAaQB0AGkAbwBu
AGEAbAAKAEYAbwBuAHQAOgAgAE0AaQBjAHIAbwAgADgALQA1ADAAbQBtACwAIABTAGkAegBlADoA
IAA4ACAAbQBtACwAIABHAGEAcAA6ACAAMAAKAFcAaQBkAHQAaAA6ACAAMQAwADAAJQAsACAASABl
AGkAZwBoAHQAOgAgADEAMAAwACUACgBMAGkAbgBlACAAdAB5AHAAZQA6ACAASABvAHIAaQB6AG8A
bgB0AGEAbAAKAEEAbABpAGcAbgBtAGUAbgB0ADoAIABDAGUAbgB0AGUAcgAsACAATABpAG4AZQAg
AFMAcABhAGMAaQBuAGcAOgAgADEALgAyACAAbQBtAAoAUgB1AG4AbgBpAG4AZwAgAFMAdABpAHQA
YwBoADoAIABTAHQAaQB0AGMAaAAgAEwAZQBuAGcAdABoAD0AMQAuADUAbQBtAAoARABvAHUAYgBs
AGUAIABTAHQAaQB0AGMAaAA6ACAAUwB0AGkAdABjAGgAIABMAGUAbgBnAHQAaAA9ADEALgA1AG0A
bQAKAAAakAAAEZT//+Vw///ubAAAAFoAAQwAAQADAAAAA3QAAAAAAAAAAAAAAP//5XAAABqQ///u
bAAAEZQAADUgAAAjKAH8AFMAZQB0AHQAaQBuAGcAcwA6AEwAZQB0AHQAZQByAGkAbgBnADoAIAAK
AEwAZQB0AHQAZQByAHMAOgAgAHYAcAAzAAoAQwBhAHQAZQBnAG8AcgB5ADoAIABUAHIAYQBkAGkA
dABpAG8AbgBhAGwACgBGAG8AbgB0ADoAIABNAGkAYwByAG8AIAA4AC0ANQAwAG0AbQAsACAAUwBp
AHoAZQA6ACAAOAAgAG0AbQAsACAARwBhAHAAOgAgADAACgBXAGkAZAB0AGgAOgAgADEAMAAwACUA
LAAgAEgAZQBpAGcAaAB0ADoAIAAxADAAMAAlAAoATABpAG4AZQAgAHQAeQBwAGUAOgAgAEgAbwBy
AGkAegBvAG4AdABhAGwACgBBAGwAaQBnAG4AbQBlAG4AdAA6ACAAQwBlAG4AdABlAHIALAAgAEwA
aQBuAGUAIABTAHAAYQBjAGkAbgBnADoAIAAxAC4AMgAgAG0AbQAKAFIAdQBuAG4AaQBuAGcAIABT
AHQAaQB0AGMAaAA6ACAAUwB0AGkAdABjAGgAIABMAGUAbgBnAHQAaAA9ADEALgA1AG0AbQAKAEQA
bwB1AGIAbABlACAAUwB0AGkAdABjAGgAOgAgAFMAdABpAHQAYwBoACAATABlAG4AZwB0AGgAPQAx
AC4ANQBtAG0ACmRkAAAQAAAAAAAAAAAAAAAQAHh4UFABAAAwAFAAcgBvAGQAdQBjAGUAZAAgAGIA
eQAgAFYAUwBNACAARwByAG8AdQBwACAAQQBCAAEABQAAAAEA///s3P//+1ABALMAdwAAAAUoAAQy
NTkwAAlIb3QgUGVvbnkAFlJvYmlzb24tQW50b24gUmF5b24gNDAAACS4AAAINAABAAAAALUK9gD9
+AIG//wCBvvx+/H78fz0BAwFDwUPBQ8J8wnzBfH48AgQ+w/3DfcNBfn8BQL9/QWAAx8AAAgA+gAE
APoADwASAO4A8QD2APEA8QD2/PkEBwAKAA8ADxMLC/UJ9AHx+PP2+fMI9wUJ+w34CgcIDf8P9wz1
Cwb6+wUD/fwEgAMYBwYF/PwDA/v8DAoPAQ33A/b68vL69v4U+QTx9vTxBPcKCfYP/AoM/A/zCAf8
+wMD/vsDAA==
";
            }
    }
}
