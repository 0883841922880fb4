/*
 * Names the four photo editing modes: Photo, Stitch, Eraser, Crop.
 */
namespace quasaBex.PhotoStitch.Models;

public enum PhotoEditingModeEnum
{
    Photo,
    Stitch,
    Eraser,
    Crop
}
