using System;


namespace quasaBex.EmbSupport.Interfaces
{
    /// <summary>
    /// QR-code stitch generator that shares the result type with IPhotostitch.
    /// </summary>
    public interface IQRStitch
    {
        /// <summary>
        /// Produces QR stitch
        /// </summary>
        /// <param name="nCol">Number of columns (both of image and of output grid)</param>
        /// <param name="nRow">Number of rows</param>
        /// <param name="pImageQRCode">Character array 0 (dark) or 1 (light), row by row (nCol*nRow)+1 for the trailing null</param>
        /// <param name="wantsImage">true if the image of the stitches should be returned</param>
        /// <param name="blockSizeInTenthOfMM">Width and height of each block</param>
        /// <param name="autoTrim">Stop stitching once pattern is complete</param>
        StitchCreationResult MakeQRCodeStitchC(
         /*in*/ UInt32 nCol,
         /*in*/ UInt32 nRow,
                char[] pImageQRCode,
         /*in*/ bool wantsImage,
         /*in*/ Int32 stitchEffects,
         /*in*/ Int32 coloursOptions,
         /*in*/ Int32 blockSizeInTenthOfMM,
         /*in*/ bool autoTrim,
         /*in*/ Int32 stitchAngle
        );


        /// <summary>
        /// Takes VP4 file bytes and returns the same design in VP3 format.
        /// </summary>
        byte[] ConvertVp4BytesToVp3BytesC(byte[] embroideryVP4FileBytes);
    }
}
