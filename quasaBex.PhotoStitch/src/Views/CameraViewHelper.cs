/*
 * Starts a Camera.MAUI view at the resolution that scores highest for stitching, or at the default
 * size when the camera reports none. Shape counts most: square beats near-square beats the rest,
 * and a width or height in the preferred bands only breaks ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Camera.MAUI;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace quasaBex.PhotoStitch.Views;

///<summary>Helper methods to select a camera resolution suitable for PhotoStitch.
///<para>The current code prefers square, close to 720p, and close to 1080p.</para>
///</summary>
public static class CameraViewHelper
{
    public static async Task<CameraResult> StartCameraViewForPhotostitchAsync(this CameraView cameraView)
    {
        var sizes = cameraView.Camera.AvailableResolutions;
        if (sizes == null || sizes.Count == 0)
        {
            // With no reported resolutions there is nothing to score, and this also keeps an empty
            // sequence away from Last, which would throw.
            return await cameraView.StartCameraAsync(default(Size));
        }

        var size = ChooseResolutionForPhotostitch(cameraView.Camera.AvailableResolutions);
        if (DeviceInfo.Platform.Equals(DevicePlatform.iOS))
        {
            // On iOS only, the preview is mirrored when the camera name contains front in any
            // letter case; a null name leaves it unmirrored.
            cameraView.MirroredImage = cameraView.Camera.Name?.Contains("front", StringComparison.InvariantCultureIgnoreCase) ?? false;
        }
        return await cameraView.StartCameraAsync(size);
    }

    public static Size ChooseResolutionForPhotostitch(IEnumerable<Size> cameraSizes)
    {
        // OrderBy is stable, so among equal scores Last returns the size that came latest in the
        // input.
        return cameraSizes.Select(size =>
        {
            double score()
            {
                double score = 0;
                // A zero height gets aspect 1000, so it earns no shape bonus. Example: 1440x1440
                // scores 10 + 1 = 11, while 1920x1080 (aspect 1.78) scores only 0.5.
                var aspect = size.Height == 0 ? 1000 : size.Width / size.Height;
                if (size.Width == size.Height)
                {
                    score += 10; // square
                }
                else if (0.74 < aspect && aspect < 1.34)
                {
                    score += 5; // close to square
                }

                if (isInRange(1300, 1700))
                {
                    score += 1.0; //close to 720p
                }
                else if (isInRange(1000, 2000))
                {
                    score += 0.5;
                }
                else if (isInRange(2000, 3000))
                {
                    score += 0.25;
                }
                else if (isInRange(500, 1000))
                {
                    score += 0.2;
                }

                return score;
            }

            bool isInRange(int low, int high) => low <= size.Width && size.Width <= high || low <= size.Height && size.Height <= high;

            return (size: size, score: score());
        }).OrderBy(ss => ss.score).ToList().Last().size;
    }
}
