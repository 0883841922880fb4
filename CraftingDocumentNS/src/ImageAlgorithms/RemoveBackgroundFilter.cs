/*
 * Makes pixels whose color lies within a tolerance of a picked color transparent, then clears
 * small leftover opaque islands. Process fills in the settings and runs FilterImage, which edits a
 * pixel array and hands the finished image to a callback. In one mode every matching pixel becomes
 * transparent; in the other, only matching pixels reachable from the image border through
 * FloodFill do. DFS then labels each 4-connected group of remaining pixels, and groups no larger
 * than the size threshold are cleared.
 */
using SkiaSharp;

namespace CraftingDocumentNS.ImageAlgorithms;

public class RemoveBackgroundFilter
{
    /// <summary>
    /// Value used for comparing pixels and set transparent or not.
    /// </summary>
    /// <value>range [0; 255].</value>
    private float ToleranceValue { get; set; }
    private SKImage Image { get; set; }
    private (byte r, byte g, byte b) PickedColor { get; set; }
    /// <summary>
    /// Value is used for counting pixel group.
    /// </summary>
    /// <value>range (0; 100].</value>
    private float PixelGroupValue { get; set; }
    private bool RemoveInnerAreaToggle { get; set; }

    public static void Process(SKImage image, (byte r, byte g, byte b) pickedColor, float pixelGroupValue, bool removeInnerAreaToggle, float toleranceValue, Action<SKImage> takeResult)
    {
        RemoveBackgroundFilter filter = new RemoveBackgroundFilter
        {
            Image = image,
            PickedColor = pickedColor,
            PixelGroupValue = pixelGroupValue,
            RemoveInnerAreaToggle = removeInnerAreaToggle,
            ToleranceValue = toleranceValue,
        };

        filter.FilterImage(takeResult);
    }

    /// <summary>
    /// Pixels that are already fully transparent always match. Otherwise the sum of absolute
    /// channel differences, between 0 and 765, is compared with ToleranceValue. For example,
    /// (200,100,50) against (210,95,50) gives 15, which matches at tolerance 20 but not at 10.
    /// </summary>
    private bool ShouldSetTransparent(SKColor pixelColor, SKColor color)
    {
        if (pixelColor.Alpha == 0)
        {
            return true;
        }

        return Math.Abs(pixelColor.Red - color.Red)
            + Math.Abs(pixelColor.Green - color.Green)
            + Math.Abs(pixelColor.Blue - color.Blue)
            <= ToleranceValue;
    }

    private void FilterImage(Action<SKImage> takeResult)
    {
        using var skBitmap = SKBitmap.FromImage(Image);
        var width = skBitmap.Width;
        var height = skBitmap.Height;
        // For example, a 1000×500 image with PixelGroupValue 1 gives 500000 * 1 / 10000 = 50, so
        // islands of 50 pixels or fewer are cleared. At 0 nothing is cleared, because every group
        // has at least one pixel.
        var minPixelsCountInGroup = (int)(width * height * PixelGroupValue / 10_000f); // 10_000f because `PixelGroupValue` is in [0, 100] and `f` because TextFiel requiers `float`.
        using var outputBitmap = new SKBitmap(width, height, skBitmap.ColorType, SKAlphaType.Premul);
        var pickedColor = new SKColor(PickedColor.r, PickedColor.g, PickedColor.b);
        // transparent records the cleared pixels so the grouping pass skips them; visited is used
        // only by FloodFill.
        bool[,] transparent = new bool[width, height];
        bool[,] visited = new bool[width, height];
        // Holds the group id of each remaining pixel. 0 means transparent or not yet labeled, so
        // ids start at 1 and a transparent pixel can never fall in a deleted group.
        int[,] pixelGroups = new int[width, height];
        var deletedPixelGroups = new HashSet<int>();

        // Both arrays are row-major, indexed as x + y * width, which matches pixelOffset in the
        // loops.
        var skImageInputPixels = skBitmap.Pixels;
        var skImageOutputPixels = outputBitmap.Pixels;

        // In this mode, matching pixels anywhere become transparent, enclosed areas included.
        if (RemoveInnerAreaToggle)
        {
            for (int y = 0; y < height; y++)
            {
                var yOffset = y * width;
                var pixelOffset = yOffset;
                for (int x = 0; x < width; x++)
                {
                    var pixel = skImageInputPixels[pixelOffset];
                    if (ShouldSetTransparent(pixel, pickedColor))
                    {
                        skImageOutputPixels[pixelOffset] = SKColors.Transparent;
                        transparent[x, y] = true;
                    }
                    else 
                    {
                        skImageOutputPixels[pixelOffset] = pixel;
                    }
                    pixelOffset++;
                }
            }
        }
        else
        {
            // Every pixel is copied first and already transparent ones are recorded. The flood
            // fill then clears only the matching region connected to the border, leaving enclosed
            // areas of the same color in place.
            for (int y = 0; y < height; y++)
            {
                var yOffset = y * width;
                var pixelOffset = yOffset;
                for (int x = 0; x < width; x++)
                {
                    skImageOutputPixels[pixelOffset] = skImageInputPixels[pixelOffset];
                    if (skImageOutputPixels[pixelOffset].Alpha == 0)
                    {
                        transparent[x, y] = true;
                    }
                    pixelOffset++;
                }
            }
            FloodFill(outputBitmap, skImageOutputPixels, pickedColor, transparent, visited);
        }

        // Each unlabeled opaque pixel starts a new group, which DFS fills completely before the
        // scan continues, so each group is counted once.
        int groupId = 1;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                if (!transparent[x, y] && pixelGroups[x, y] == 0)
                {
                    int pixelCountInGroup = 0;
                    DFS(transparent, x, y, width, height, pixelGroups, ref pixelCountInGroup, groupId);
                    if (pixelCountInGroup <= minPixelsCountInGroup)
                    {
                        deletedPixelGroups.Add(groupId);
                    }
                    groupId++;
                }
            }
        }

        for (int y = 0; y < height; y++)
        {
            var yOffset = y * width;
            var pixelOffset = yOffset;
            for (int x = 0; x < width; x++)
            {
                if (deletedPixelGroups.Contains(pixelGroups[x, y]))
                    skImageOutputPixels[pixelOffset] = SKColors.Transparent;
                pixelOffset++;
            }
        }

        // Writes the edited array back into the bitmap before the image is built from it.
        outputBitmap.Pixels = skImageOutputPixels;
        var resultImage = SKImage.FromBitmap(outputBitmap);

        takeResult(resultImage);
    }

    /// <summary>
    /// Iterative 4-neighbour fill using an explicit stack. Out-of-range, transparent or already
    /// labeled positions are pushed but dropped when popped, and x and y are reused as the current
    /// position.
    /// </summary>
    private void DFS(bool[,] matrix, int x, int y, int width, int height, int[,] group, ref int count, int groupId)
    {
        var stack = new Stack<Tuple<int, int>>();
        stack.Push(new Tuple<int, int>(x, y));
        while (stack.Count > 0)
        {
            var current = stack.Pop();
            x = current.Item1;
            y = current.Item2;
            if (x >= 0 && x < width && y >= 0 && y < height && !matrix[x, y] && group[x, y] == 0)
            {
                group[x, y] = groupId;
                count += 1;
                stack.Push(new Tuple<int, int>(x + 1, y));
                stack.Push(new Tuple<int, int>(x - 1, y));
                stack.Push(new Tuple<int, int>(x, y + 1));
                stack.Push(new Tuple<int, int>(x, y - 1));
            }
        }
    }

    /// <summary>
    /// Seeds every border pixel (corners twice) and spreads only through matching pixels, already
    /// transparent ones included. visited ensures each position is handled once, and a non-matching
    /// pixel is marked visited without spreading, so it acts as a wall. The arrays must match the
    /// bitmap size, with outputPixels in row-major order.
    /// </summary>
    public void FloodFill(SKBitmap skBitmap, SKColor[] outputPixels, SKColor targetColor, bool[,] transparent, bool[,] visited)
    {
        var stack = new Stack<SKPointI>();

        // Add pixels on the perimeter of the bitmap to the stack
        for (int y = 0; y < skBitmap.Height; y++)
        {
            stack.Push(new SKPointI(0, y));
            stack.Push(new SKPointI(skBitmap.Width - 1, y));
        }

        for (int x = 0; x < skBitmap.Width; x++)
        {
            stack.Push(new SKPointI(x, 0));
            stack.Push(new SKPointI(x, skBitmap.Height - 1));
        }

        while (stack.Count != 0)
        {
            var point = stack.Pop();

            var pixelOffset = point.X + point.Y * skBitmap.Width;

            if (point.X >= 0 && point.Y >= 0 && point.X < skBitmap.Width && point.Y < skBitmap.Height && pixelOffset < outputPixels.Length && !visited[point.X, point.Y])
            {
                var pixelColor = outputPixels[pixelOffset];
                if (ShouldSetTransparent(pixelColor, targetColor))
                {
                    outputPixels[pixelOffset] = SKColors.Transparent;
                    transparent[point.X, point.Y] = true;

                    stack.Push(new SKPointI(point.X + 1, point.Y));
                    stack.Push(new SKPointI(point.X - 1, point.Y));
                    stack.Push(new SKPointI(point.X, point.Y + 1));
                    stack.Push(new SKPointI(point.X, point.Y - 1));
                }
                visited[point.X, point.Y] = true;
            }
        }
    }
}
