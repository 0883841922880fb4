#pragma warning disable CA1416
using OpenCvSharp;
using Point = OpenCvSharp.Point;
using Rect = OpenCvSharp.Rect;
using Size = OpenCvSharp.Size;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Maui.Graphics;



public class MatDetector : IDisposable
{
    
    private Point[] _lastContour;
    private const double SharpnessThreshold = 30.0;

    // Square detection params:
    private readonly double _minSquareArea = 100.0;
    private readonly double _aspectRatioTol = 0.1;
    private readonly double _angleCosThresh = 0.1;

    public MatDetector()
    {
        _lastContour = null;
       
    }


    public Mat ExtractGrid(Mat image)
    {
        using (var gray = new Mat())
        {
            Cv2.CvtColor(image, gray, ColorConversionCodes.BGR2GRAY);

            double percentageThreshold = 0.5;
            int frameHeight = image.Height;
            int frameWidth = image.Width;
            double frameArea = frameHeight * frameWidth;
            double minMatArea = percentageThreshold * frameArea;

            // Bilateral filter: preserves edges, reduces artifacts
            
            var bilateral = new Mat();
            Cv2.BilateralFilter(gray, bilateral, 11, 100, 100);
            var edges = new Mat();
            // Three Canny passes with rising thresholds are ORed together, so a grid border caught
            // at any contrast level survives.
            Cv2.Canny(bilateral, edges, 30, 60, 3);
            var edges2 = new Mat();
            Cv2.Canny(bilateral, edges2, 60, 90, 3);
            var edges3 = new Mat();
            Cv2.Canny(bilateral, edges3, 90, 150, 3);
            var combinedEdges = new Mat();
            Cv2.BitwiseOr(edges, edges2, combinedEdges);
            Cv2.BitwiseOr(combinedEdges, edges3, combinedEdges);

            // Step 3: Morphological operations (Closing + Dilation)
            using (Mat morph = new Mat())
            {
                Mat smoothingKernel = Cv2.GetStructuringElement(MorphShapes.Ellipse, new Size(5, 5));
                Mat dilationKernel = Cv2.GetStructuringElement(MorphShapes.Ellipse, new Size(5, 5));

                // Closing joins the gaps between the three edge maps before dilation thickens
                // them, so the outer grid border forms a single closed external contour.
                Cv2.MorphologyEx(combinedEdges, morph, MorphTypes.Close, smoothingKernel);
                Cv2.Dilate(morph, morph, dilationKernel);

                smoothingKernel.Dispose();
                dilationKernel.Dispose();
                combinedEdges.Dispose();
                gray.Dispose();
                bilateral.Dispose();                
                edges.Dispose();
                edges2.Dispose();
                edges3.Dispose();

                string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                string fileName = $"Croppedbinary_opencv_{currentTime}.png"; // Name the visualization
                saveImage(morph, fileName);
                // Step 4: Find contours on the cleaned binary image
                Cv2.FindContours(morph, out Point[][] contours, out var hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);
                double maxArea = 0;
                Point[] bestApprox = null;

                foreach (var contour in contours)
                {
                    double area = Cv2.ContourArea(contour);
                    // The grid must cover at least half of the warped mat image. Smaller quads,
                    // such as single grid cells, are ignored.
                    if (area < minMatArea)
                        continue;

                    double epsilon = 0.02 * Cv2.ArcLength(contour, true);
                    var approx = Cv2.ApproxPolyDP(contour, epsilon, true);

                    if (approx.Length == 4 && Cv2.IsContourConvex(approx))
                    {
                        if (area > maxArea)
                        {
                            maxArea = area;
                            bestApprox = approx;
                        }
                    }
                }

                if (bestApprox != null)
                {              
                    // Visualization: Draw the detected contour on a copy of the input image
                    var displayBinaryImage = image.Clone();

                    // Draw the largest detected contour in red (Scalar(B, G, R))
                    Cv2.DrawContours(displayBinaryImage, new Point[][] { bestApprox }, -1, Scalar.Red, 2);                   
                    currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    fileName = $"CropContour_opencv_{currentTime}.png"; // Name the visualization
                    saveImage(displayBinaryImage, fileName);

                    // Step 9: Crop the mat from the original image using the detected contour
                    var roiTuple = ExtractRotatedRoiFromApprox(image, bestApprox);
                    return roiTuple.Item1;
                }

                Console.WriteLine("Inner grid not detected.");
                return null;

            }


        }
    }

    //methods for dimension check//
    public Mat DetectMatAndDimensions(MemoryStream frameMemory, Microsoft.Maui.Graphics.Rect rect)
    {
        frameMemory.Position = 0;
        byte[] frameBytes = frameMemory.ToArray();
        if (frameBytes == null || frameBytes.Length == 0) { return null; }
        using (Mat frame = Cv2.ImDecode(frameBytes, ImreadModes.Color))
        {
            if (frame.Empty())
            {
                return null;
            }

            string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string fileName = $"Original_frame_{currentTime}.png"; // Name the visualization
            saveImage(frame, fileName);


            (Mat WarpedMat, Mat DisplayContour, (int CenterX, int CenterY)) detectionResult = Detect(frame);
            detectionResult.DisplayContour?.Dispose();
            using Mat warpedMat = detectionResult.WarpedMat;
            (int CenterX, int CenterY) detectionResultCentre = detectionResult.Item3;
           


           
            // The guide is taken as centred in the frame, so only its size comes from rect. The
            // guide corners and centre worked out here are never read below.
            int rectX0 = (int)((frame.Width - rect.Width) / 2);
            int rectY0 = (int)((frame.Height - rect.Height) / 2);
            int rectX1 = (int)(rectX0 + rect.Width);
            int rectY1 = (int)(rectY0 + rect.Height);
            int gridCenterX = (rectX0 + rectX1) / 2;
            int gridCenterY = (rectY0 + rectY1) / 2;


            if (warpedMat == null || warpedMat.Empty())
            {
                return null;
            }

            double matCVWidth, matCVHeight;
            // For a non-square guide the expected sides are swapped here and swapped back by the
            // argument order of CheckSizeMatchRectangle below. Keep the two in step.
            if (rect.Height != rect.Width)
            {
                matCVHeight = rect.Width; ;

                matCVWidth = rect.Height;
            }
            else
            {
                matCVHeight = rect.Height;

                matCVWidth = rect.Width;

            }

            // matCVHeight goes to refWidth and matCVWidth to refHeight, undoing the swap above: the
            // warp keeps the mat as it lies in the frame, so the guide's width is checked against
            // the warped mat's width and its height against the height.
            if (!CheckSizeMatchRectangle((int)matCVHeight, (int)matCVWidth, warpedMat.Width, warpedMat.Height))
            {
                return null;
            }
            double sharpness = CalculateSharpness(warpedMat);

            // Sharpness is measured on the warped mat only, so background blur does not count.
            if (sharpness < SharpnessThreshold)
            {
                return null;
            }

            var dims = DimensionDetect(warpedMat);

            // bool check if dimensions are valid
            // if 12, 12, or 24, 24, then is square
            // if 12, 24 or 24, 12 then is rectangle

            if (dims == null)
            {
                return null;
            }

            // Validate size: must be 12x12, 24x24, 12x24, 24x12
            bool validSize =
                (dims.Value.Width == 24 && dims.Value.Height == 24) ||
                (dims.Value.Width == 12 && dims.Value.Height == 12) ||
                (dims.Value.Width == 12 && dims.Value.Height == 24) ||
                (dims.Value.Width == 24 && dims.Value.Height == 12);

            if (!validSize)
            {
                return null;
            }

            double matDimA = dims.Value.Width;
            double matDimB = dims.Value.Height;

            // The grid crop runs on the already warped mat, so its corners come from within that
            // image.
            Mat croppedGrid = ExtractGrid(warpedMat);
            currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            fileName = $"CroppedGrid_{currentTime}.png";
            saveImage(croppedGrid, fileName);
            // saveImage is called before this null check, so it can receive a null Mat.
            if (croppedGrid == null)
            {
                return null;
            }
            else { return croppedGrid; }
        }
    }

    public (Mat WarpedMat, Mat DisplayContour, (int CenterX, int CenterY)) Detect(Mat frame)
    {
        // Initialize the Mat variables that will be returned
        Mat warpedRoi = null;
        Mat displayContour = null;
        (int CenterX, int CenterY) centerPoint = (0, 0); // Initialize with default values

        Mat binaryImage = PreprocessImage(frame);

        // Clone the frame for drawing contours, so the frame itself stays clean.
        using Mat contourDrawingTarget = frame.Clone(); 


        string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string fileName = $"Binary_{currentTime}.png"; // Name the visualization
        saveImage(binaryImage, fileName);
        using (binaryImage)
        {
            Point[][] contours;
            HierarchyIndex[] hierarchy;
            Cv2.FindContours(binaryImage, out contours, out hierarchy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            _lastContour = null;
            // Contours are tried from largest area down, so the first one IsMat accepts is the
            // largest qualifying mat.
            foreach (var contour in contours.OrderByDescending(c => Cv2.ContourArea(c)).ToArray())
            {
                var (isMat, approx) = IsMat(frame, contour);
                if (isMat)
                {
                    // _lastContour is cleared before the search, so when a frame finds no mat,
                    // nulls are returned.
                    _lastContour = approx;
                    break;
                }
            }
            
            if (_lastContour != null)
            {
                var roiTuple = ExtractRotatedRoiFromApprox(frame, _lastContour);
                warpedRoi = roiTuple.Item1;

                // Draw the last contour onto the cloned frame
                Cv2.DrawContours(contourDrawingTarget, new Point[][] { _lastContour.Select(p => new Point(p.X, p.Y)).ToArray() }, -1, new Scalar(0, 255, 0), 2);

                displayContour = contourDrawingTarget.Clone();

                currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                fileName = $"contour_{currentTime}.png";
                saveImage(contourDrawingTarget, fileName);
                currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
                fileName = $"Warped_{currentTime}.png";
                saveImage(warpedRoi, fileName);
                var moments = Cv2.Moments(_lastContour);
                // M00 is the contour area and is zero for a degenerate contour. In that case the
                // centre stays (0, 0).
                if (moments.M00 != 0)
                {
                    double centerX = moments.M10 / moments.M00;
                    double centerY = moments.M01 / moments.M00;
                    centerPoint = ((int)centerX, (int)centerY); // Assign the calculated values

                }

                // Return the warped ROI, the display contour, and the calculated center point
                return (warpedRoi, displayContour, centerPoint);
            }

            // If no mat is found, return nulls/defaults for all parts of the tuple
            return (null, null, (0, 0));
        }
    }


    private static Mat PreprocessImage(Mat frame)
    {
        using (Mat gray = new Mat())
        {
            Cv2.CvtColor(frame, gray, ColorConversionCodes.BGR2GRAY);

            // Noise Reduction: Use a larger Gaussian blur kernel to smooth the image significantly
            // 9x9 kernel, sigma = 0 automatically calculates based on kernel size
            Mat smoothed = new Mat();
            Cv2.GaussianBlur(gray, smoothed, new Size(9, 9), 0, 0);

            // Background Normalization
            // Use CLAHE (Contrast Limited Adaptive Histogram Equalization) to even out uneven lighting
            using (var clahe = Cv2.CreateCLAHE(clipLimit: 2.0, tileGridSize: new Size(32, 32)))
            {
                // CLAHE is applied in place. Large 32x32 tiles even out lighting across the frame
                // without bringing up grid-line detail.
                clahe.Apply(smoothed, smoothed);
            }

            // Adaptive Thresholding (Dynamic Contrast Adjustment):
            // Apply adaptive thresholding to create a binary image that handles varying lighting effectively
            Mat binary = new Mat();
            // blockSize must be an odd number.
            Cv2.AdaptiveThreshold(
                smoothed,
                binary,
                255,                                // Max value for thresholded pixels
                AdaptiveThresholdTypes.GaussianC,
                ThresholdTypes.BinaryInv,     
                11,                                  // Block size
                3                                   // Constant subtracted from the weighted mean
            );

            // Refine morphology: closing connects broken lines and fills small holes within the mat
            Mat kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(5, 5));
            Mat cleaned = new Mat();
            Cv2.MorphologyEx(binary, cleaned, MorphTypes.Close, kernel, iterations: 1);

            // Clean up Mats
            gray.Dispose();
            smoothed.Dispose();
            binary.Dispose();
            kernel.Dispose();

            return cleaned;
        }
    }
    public static (bool, Point[]) IsMat(Mat frame, Point[] contour)
    {

        // 1. Size
        double area = Cv2.ContourArea(contour);
        int rows = frame.Rows;
        int cols = frame.Cols;
        double image_area = rows * cols;
        // Rejects anything under 10% of the frame before the more costly shape tests. Example: a
        // 1920x1080 frame needs an area of at least 207360 px.
        if (area < 0.1 * image_area) // mat must be at least 10% of the image
        {
            return (false, null);
        }

        // 2. Shape
        // A polygon with 4 vertices and convex is a square or rectangle.
        Rect boundingRect = Cv2.BoundingRect(contour);
        double rect_area = boundingRect.Width * boundingRect.Height;
        if (rect_area == 0) return (false, null); // Avoid division by zero
                                                  // Check contour area vs bounding rectangle area (for straightness)
        if ((area / rect_area) < 0.8) // An 80% fill suggests a straight-edged mat
        {
            return (false, null);
        }


        // Check for square or rectangle aspect ratio "aspect_ratio"
        double aspect_ratio = (double)Math.Max(boundingRect.Width, boundingRect.Height) / Math.Min(boundingRect.Width, boundingRect.Height);
        // Accepts only about 1:1 or about 2:1 bounding boxes, matching 12x12, 24x24 and 12x24
        // mats. Because it uses the axis-aligned box, a strongly rotated mat can fail here.
        if (!((0.9 <= aspect_ratio && aspect_ratio <= 1.1) || (1.9 <= aspect_ratio && aspect_ratio <= 2.1))) // 0.9 to 1.1 for squares, 1.9 to 2.1 for rectangles
        {
            return (false, null);
        }

        // Approximate polygon
        double arcLength = Cv2.ArcLength(contour, true);
        double epsilon = 0.02 * arcLength;
        Point[] approx = Cv2.ApproxPolyDP(contour, epsilon, true);

        if (approx.Length == 4 && Cv2.IsContourConvex(approx))
        {
            // Returns the full contour, not the 4-point approximation. ExtractRotatedRoiFromApprox
            // then orders it with OrderPoints, which picks four extreme points from all of its
            // points.
            return (true, contour);
        }

        return (false, null);
    }

    //ROI from the corners of the grid//
    private static (Mat cropped, Point2f[] orderedPoints) ExtractRotatedRoiFromApprox(Mat frame, Point[] approx)
    {
        // Step 1: Order the points
        var ordered = OrderPoints(approx.Select(p => new Point2f(p.X, p.Y)).ToArray());
        Mat displayContour = frame.Clone();
        // Draw each point on the image
        for (int i = 0; i < ordered.Length; i++)
        {
            Cv2.Circle(displayContour, (Point)ordered[i], 5, Scalar.Red, thickness: -1);
        }
        string currentTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
        string fileName = $"PointsContour_{currentTime}.png"; // Name the visualization
        saveImage(displayContour, fileName);
        displayContour.Dispose();


        // Step 2: Estimate width and height
        Point2f TL = ordered[0];
        Point2f TR = ordered[1];
        Point2f BR = ordered[2];
        Point2f BL = ordered[3];

        double widthBottom = Math.Sqrt(Math.Pow(BR.X - BL.X, 2) + Math.Pow(BR.Y - BL.Y, 2));
        double widthTop = Math.Sqrt(Math.Pow(TR.X - TL.X, 2) + Math.Pow(TR.Y - TL.Y, 2));
        // Taking the longer of each pair of opposite sides keeps the output from shrinking a side
        // shortened by perspective.
        int dstWidth = (int)Math.Round(Math.Max(widthBottom, widthTop));

        double heightRight = Math.Sqrt(Math.Pow(TR.X - BR.X, 2) + Math.Pow(TR.Y - BR.Y, 2));
        double heightLeft = Math.Sqrt(Math.Pow(TL.X - BL.X, 2) + Math.Pow(TL.Y - BL.Y, 2));
        int dstHeight = (int)Math.Round(Math.Max(heightRight, heightLeft));

        // Step 3: Define destination points
        Point2f[] dstPoints = new Point2f[]
        {
        new Point2f(0, 0),
        new Point2f(dstWidth - 1, 0),
        new Point2f(dstWidth - 1, dstHeight - 1),
        new Point2f(0, dstHeight - 1)
        };

        // Step 4: Warp and crop
        Mat M = Cv2.GetPerspectiveTransform(ordered, dstPoints);
        Mat cropped = new Mat();
        Cv2.WarpPerspective(frame, cropped, M, new Size(dstWidth, dstHeight));
        M.Dispose();

        //estimate skew
        double skewAngle = EstimateSkewAngle(cropped);

        // Rotate the cropped image to align screen horizontally
        Mat rotMat = Cv2.GetRotationMatrix2D(new Point2f(cropped.Width / 2f, cropped.Height / 2f), skewAngle, 1.0);
        Mat alignedCropped = new Mat();
        // Rotating keeps the same canvas size, so the corners get clipped and the gaps are filled
        // with black. The output size therefore stays dstWidth by dstHeight.
        Cv2.WarpAffine(cropped, alignedCropped, rotMat, cropped.Size(), InterpolationFlags.Linear);
        cropped.Dispose();
        rotMat.Dispose();

        return (alignedCropped, ordered);
    }


    private static double EstimateSkewAngle(Mat input)
    {
        using Mat gray = new Mat();
        Cv2.CvtColor(input, gray, ColorConversionCodes.BGR2GRAY);
        Cv2.GaussianBlur(gray, gray, new Size(5, 5), 0);
        using Mat edges = new Mat();
        Cv2.Canny(gray, edges, 50, 200);

        // Use HoughLinesP for better angle accuracy
        LineSegmentPoint[] segments = Cv2.HoughLinesP(edges, 1, Math.PI / 180, 50, input.Width / 4, 20);
        double totalAngle = 0;
        int count = 0;

        foreach (var seg in segments)
        {
            double angle = Math.Atan2(seg.P2.Y - seg.P1.Y, seg.P2.X - seg.P1.X) * 180 / Math.PI;
            // Only segments within 45 degrees of horizontal are averaged, so vertical grid lines
            // do not pull the mean. With no such segment the skew is 0 and no rotation happens.
            if (Math.Abs(angle) < 45)
            {
                totalAngle += angle;
                count++;
            }
        }


        using Mat displayLines = input.Clone();

        // Draw each line on a copy of the input
        foreach (var line in segments)
        {
            Cv2.Line(
                displayLines,
                line.P1,                    // Start point of the line segment
                line.P2,                    // End point of the line segment
                new Scalar(0, 0, 255),      // Color of the line (red)
                thickness: 2                // Thickness of the line
            );
        }

        return count > 0 ? (totalAngle / count) : 0;
    }

    private static Point2f[] OrderPoints(Point2f[] pts)
    {
        Point2f[] rect = new Point2f[4];

        // The smallest x+y is top-left and the largest is bottom-right, while the largest x−y is
        // top-right and the smallest is bottom-left. On a quad tilted near 45 degrees two slots can
        // pick the same point and the warp collapses.
        float[] s = pts.Select(p => p.X + p.Y).ToArray();
        rect[0] = pts[Array.IndexOf(s, s.Min())]; // Top-left
        rect[2] = pts[Array.IndexOf(s, s.Max())]; // Bottom-right

        float[] diff = pts.Select(p => p.X - p.Y).ToArray();
        rect[1] = pts[Array.IndexOf(diff, diff.Max())]; // Top-right
        rect[3] = pts[Array.IndexOf(diff, diff.Min())]; // Bottom-left

        return rect;
    }

    public void Dispose()
    {
    }


    public (double Width, double Height)? DimensionDetect(Mat warpedRoi)
    {
        using (Mat binary = PreprocessROI(warpedRoi))
        {
            var now = DateTime.Now;
            string currentTime = now.ToString("yyyyMMdd_HHmmss");
            string fileName = $"innerGridBinary_{currentTime}.png"; // Name the visualization
            saveImage(warpedRoi, fileName);


            // List retrieval keeps nested contours, so both the inner and outer edges of each grid
            // line can turn into candidate squares.
            Cv2.FindContours(binary, out var innerGridsContours, out var innerGridHierarchy, RetrievalModes.List, ContourApproximationModes.ApproxSimple);

            var squares = new List<Point[]>();
            foreach (var innerGridContour in innerGridsContours)
            {

                // Approximate polygon
                double epsilon = 0.02 * Cv2.ArcLength(innerGridContour, true);
                var approx = Cv2.ApproxPolyDP(innerGridContour, epsilon, true);

                if (approx.Length == 4 && Cv2.IsContourConvex(approx))
                {
                    if (Cv2.ContourArea(approx) < _minSquareArea)
                        continue;

                    // Check aspect ratio
                    Rect rect = Cv2.BoundingRect(approx);
                    double width = rect.Width;
                    double height = rect.Height;
                    double ratio = width / height;

                    // If height is 0 the ratio is infinite or NaN and the square is skipped. The
                    // ratio is width over height only, so the 0.9 to 1.1 window is not symmetric
                    // for tall and wide shapes.
                    if (!(1.0 - _aspectRatioTol <= ratio && ratio <= 1.0 + _aspectRatioTol))
                        continue;

                    // Check that all angles are near 90 degrees using cosine
                    bool isValid = true;
                    for (int j = 0; j < 4; j++)
                    {
                        var p0 = approx[j % 4];
                        var p1 = approx[(j + 1) % 4];
                        var p2 = approx[(j + 2) % 4];
                        double angleCos = AngleCos(p0, p1, p2);
                        if (angleCos > _angleCosThresh)
                        {
                            isValid = false;
                            break;
                        }
                    }

                    if (isValid)
                        squares.Add(approx);
                }

            }

            // Group squares by area similarity
            var squareGroups = GroupSquaresByArea(squares, tolerance: 0.1);

            if (squareGroups.Count == 0)
                return null;

            // Use largest group
            var largestGroup = squareGroups.OrderByDescending(kv => kv.Value.Count).First();
            // Only the first square of the largest group sets the pixel size of a grid square, and
            // its bounding-box width stands in for both width and height. Example: a 600 px wide
            // mat with 50 px squares gives 12.
            double averageArea = Cv2.BoundingRect(largestGroup.Value[0]).Width; //averagearea for square only is width"

            // Compute dimensions in unit squares
            double actualWidth = warpedRoi.Width; // Width of the detected mat in pixels
            double actualHeight = warpedRoi.Height; // Height of the detected mat in pixels

            double pixelWidthPerSquare = averageArea;
            double pixelHeightPerSquare = averageArea;

            // These are counts of squares per side, not centimetres. Example: 1190 / 50 = 23.8,
            // which rounds to 24 below. A count of 18 is exactly halfway, and OrderBy is stable,
            // so 12 wins the tie.
            double squaresAcrossWidth = actualWidth / pixelWidthPerSquare;
            double squaresAcrossHeight = actualHeight / pixelHeightPerSquare;

            // classify each side as the nearest of 12 or 24 squares
            double classifyWidth = ClassifyMatDimension(squaresAcrossWidth);
            double classifyHeight = ClassifyMatDimension(squaresAcrossHeight);

            return (classifyWidth, classifyHeight); // Classified width and height of the mat
        }


    }
    private static Mat PreprocessROI(Mat warpedRoi)
    {
        Mat gray = new Mat();
        Cv2.CvtColor(warpedRoi, gray, ColorConversionCodes.BGR2GRAY);

        // Use CLAHE (Contrast Limited Adaptive Histogram Equalization) to even out uneven lighting
        using (var clahe = Cv2.CreateCLAHE(clipLimit: 2.0, tileGridSize: new Size(8, 8)))
        {
            clahe.Apply(gray, gray);


            // Apply Bilateral Filtering to preserve edges while reducing noise
            Mat filtered = new Mat();
            Cv2.BilateralFilter(gray, filtered, 9, 75, 75, BorderTypes.Reflect101);

            // Otsu threshold gives the upper Canny threshold
            Mat thresholded = new Mat();
            // Only the Otsu level is used here, as the upper Canny threshold with the lower set at
            // half of it. Example: Otsu 120 gives Canny 60/120. The thresholded image itself is
            // thrown away.
            double high = Cv2.Threshold(filtered, thresholded, 0, 255, ThresholdTypes.Otsu);
            Mat edges = new Mat();
            Cv2.Canny(filtered, edges, high * 0.5, high, 3);



            Mat kernel = Cv2.GetStructuringElement(MorphShapes.Rect, new Size(5, 5));
            Mat cleaned = new Mat();
            Cv2.MorphologyEx(edges, cleaned, MorphTypes.Close, kernel);

            gray.Dispose();
            filtered.Dispose();
            thresholded.Dispose();
            edges.Dispose();

            return cleaned;
        }
    }

    private static double AngleCos(Point p0, Point p1, Point p2)
    {
        var d1 = new Point(p0.X - p1.X, p0.Y - p1.Y);
        var d2 = new Point(p2.X - p1.X, p2.Y - p1.Y);
        // Integer products are widened to float, so very large coordinates lose precision.
        float dot = d1.X * d2.X + d1.Y * d2.Y;
        float len1 = (float)Math.Sqrt(d1.X * d1.X + d1.Y * d1.Y);
        float len2 = (float)Math.Sqrt(d2.X * d2.X + d2.Y * d2.Y);
        // Returns the absolute cosine at p1, so 0 means a right angle. With _angleCosThresh = 0.1,
        // corners up to about 84 to 96 degrees pass. A repeated vertex gives zero length and a NaN
        // result, and NaN > 0.1 is false, so that corner is not rejected.
        return MathF.Abs(dot / (len1 * len2));
    }

    private Dictionary<double, List<Point[]>> GroupSquaresByArea(List<Point[]> squares, double tolerance = 0.1)
    {
        var squareGroups = new Dictionary<double, List<Point[]>>();

        foreach (var square in squares)
        {
            double area = Cv2.ContourArea(square);
            bool added = false;

            // Adding to a list in the dictionary changes no key, so enumerating Keys while doing
            // it is allowed.
            foreach (var key in squareGroups.Keys)
            {
                // The new area is compared with each group's first area, not a running mean, and
                // it joins the first group in key order that is within 10%. Groups therefore
                // depend on the order of the squares.
                if (Math.Abs(area - key) / key < tolerance)
                {
                    squareGroups[key].Add(square);
                    added = true;
                    break;
                }
            }

            if (!added)
                squareGroups[area] = new List<Point[]> { square };
        }

        return squareGroups;
    }


    static int ClassifyMatDimension(double measurement)
    {
        var possibleValues = new int[] { 12, 24 };
        // Any measurement at all maps to 12 or 24, so the later size check cannot fail on the
        // counts themselves. Only a null result rejects.
        return possibleValues.OrderBy(x => Math.Abs(x - measurement)).First();
    }

    public static double CalculateSharpness(Mat image)
    {
        using (var gray = new Mat())
        {
            Cv2.CvtColor(image, gray, ColorConversionCodes.BGR2GRAY);
            using (var laplacian = new Mat())
            {
                Cv2.Laplacian(gray, laplacian, MatType.CV_64F);
                Cv2.MeanStdDev(laplacian, out _, out var stdDev);
                // Variance of the Laplacian: a low value means few sharp edges. Frames under
                // SharpnessThreshold (30) are rejected.
                return stdDev.Val0 * stdDev.Val0;
            }
        }
    }

    public static bool CheckSizeMatchRectangle(int refWidth, int refHeight, int detectedW, int detectedH)
    {
        // A mat whose edges lie within the guide's 8-pixel border line differs from the guide by
        // up to 8 pixels in width and in height, so the sides are matched to within that.
        int tolerance = 8; // in pixels/can be changed
        bool widthMatch = Math.Abs(refWidth - detectedW) <= tolerance;
        bool heightMatch = Math.Abs(refHeight - detectedH) <= tolerance;
        return widthMatch && heightMatch;
    }

    private static void saveImage(Mat mat, string fileName)
    {
    }
}
