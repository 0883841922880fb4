namespace CraftingDocumentNS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using CraftingDocumentNS.PointTypes;
    using CraftingDocumentNS.StlExtensions;

    /// <summary>
    /// Functions for conversion vector curve to pixel line using optimize control point method.
    /// Bezier and cardinal interpolation.
    /// </summary>
    internal class COptimizeControlPoint
    {
        /// <summary>
        /// Get the maxError, the average error, and the length to maxError.
        /// </summary>
        /// <param name="averageError">averageError</param>
        /// <param name="result">the max error and the length to it</param>
        /// <returns>(averageError, maxError, lengthToMaxError)</returns>
        private static (double, double, int) ToErrorTuple(double averageError, ref FittingErrors result)
        {
            return (averageError, result.maxError, result.lengthToMaxError);
        }

        /// <summary>
        /// Calculate the hypotenuse of x and y.
        /// </summary>
        /// <param name="dx">X val.</param>
        /// <param name="dy">Yval.</param>
        /// <returns>A double value.</returns>
        private static double GetHypot(double dx, double dy)
        {
            return Math.Sqrt((dx * dx) + (dy * dy));
        }

        /// <summary>
        /// Calculate the smallest distance from the point to the line or the point to the end of the line.It is a basic line tool.
        /// </summary>
        /// <param name="pt1">The point1.</param>
        /// <param name="pt2">The point2.</param>
        /// <param name="ptTest">The test point.</param>
        /// <param name="bIntersectionPointInLineSegments">The intersection point is in the lines.</param>
        /// <returns>The smallest distance from the point to the line or the point to the end of the line.</returns>
        private static double GetSmallestDistanceToLine(PointI pt1, PointI pt2, PointI ptTest, ref bool bIntersectionPointInLineSegments)
        {
            double projection_point_x, projection_point_y;
            double cur = -1;
            if (pt1.x == pt2.x && pt1.y == pt2.y)
            { // when two effecitve points are equal
                projection_point_x = pt1.x;
                projection_point_y = pt1.y;
            }
            else
            {
                // cur is the projection parameter along pt1->pt2: 0 at pt1 and 1 at pt2. For
                // example, pt1 (0,0), pt2 (10,0) and ptTest (5,3) give cur 0.5 and distance 3.
                cur = (double)((ptTest.x - pt1.x) * (pt2.x - pt1.x) + (ptTest.y - pt1.y) * (pt2.y - pt1.y)) / (double)((pt2.x - pt1.x) * (pt2.x - pt1.x) + (pt2.y - pt1.y) * (pt2.y - pt1.y));
                projection_point_x = pt1.x + cur * (pt2.x - pt1.x);
                projection_point_y = pt1.y + cur * (pt2.y - pt1.y);
            }

            double smallestDistane = GetHypot(projection_point_x - ptTest.x, projection_point_y - ptTest.y);

            // When pt1 equals pt2, cur stays at -1, so the projection is reported as outside the
            // segment.
            bIntersectionPointInLineSegments = cur >= 0 && cur <= 1;
            return smallestDistane;
        }

        /// <summary>
        /// Four points are in one line and determines if the line is too wide by two point's error.
        /// To improve the error, you can change a line into a curve
        /// instead of removing four points.
        /// </summary>
        /// <param name="fourPoints">Four points</param>
        /// <param name="averageError">Average error.</param>
        /// <param name="maxError">The maximum error.</param>
        /// <returns>Four points in one line.</returns>
        private static bool FourPointsInOneLine(List<PointI> fourPoints, double averageError, double maxError)
        {
            // The tolerance is the smaller of twice the average error and the max error. For
            // example, average 1 and max 3 give 2.
            double maxErrorAllowed = (averageError * 2.0) < maxError ? averageError * 2.0 : maxError;
            double smallestDistane;
            bool InterstionPointInLineSegments = false;

            // An inner point that coincides with an end point adds no shape, so it skips the test
            // and counts as on the line.
            if (fourPoints[1] != fourPoints[0] && fourPoints[1] != fourPoints[3])
            {  // make sure fourPoints[1] is not fourPoints[0] or fourPoints[3], otherwise, do not calculate this
                smallestDistane = GetSmallestDistanceToLine(fourPoints[0], fourPoints[3], fourPoints[1], ref InterstionPointInLineSegments);

                if (!InterstionPointInLineSegments || smallestDistane >= maxErrorAllowed)
                {
                    return false;
                }
            }

            if (fourPoints[2] != fourPoints[0] && fourPoints[2] != fourPoints[3])
            {  // make sure fourPoints[2] is not fourPoints[0] or fourPoints[3], otherwise, do not calculate this
                // The ends are reversed here, but the distance is the same and the on-segment test
                // still holds.
                smallestDistane = GetSmallestDistanceToLine(fourPoints[3], fourPoints[0], fourPoints[2], ref InterstionPointInLineSegments);
                if (!InterstionPointInLineSegments || smallestDistane >= maxErrorAllowed)
                {
                    return false;
                }
            }

            return true;
        }

        /**
         * @brief Calculate erros of pixel fitting. It calculates the maxError, the average error, and the length to maxError.
         *
         * @param originalPts Original points.
         * @param testPts Test points.
         * @param stopIfErrorGT An error greated than this will be stopped.
         * @return (averageError, maxError, lengthToMaxError)
         */
        private static (double, double, int) CalculatePixellineFittingErrors(List<PointI> originalPts, List<PointI> testPts, double? stopIfErrorGT)
        {
            // This is a cheap octagonal distance estimate, used only to pick the nearest test
            // point. For dx 3 and dy 4 it gives 3+4-1 = 6, where the true distance is 5.
            int ApproxDistance(int dx, int dy)
            {
                if (dx < 0)
                {
                    dx = -dx;
                }

                if (dy < 0)
                {
                    dy = -dy;
                }

                return dx + dy - (Math.Min(dx, dy) >> 1);
            }

            int GetDistance(PointI n, PointI p)
            {
                return ApproxDistance(n.x - p.x, n.y - p.y);
            }

            FittingErrors result;
            result.maxError = 0.0;
            result.lengthToMaxError = 0;

            if (originalPts.Count == 0)
            {
                return ToErrorTuple(0.0, ref result);
            }

            double WhatError;
            double errors = 0.0;
            int readyPtsSize = originalPts.Count;

            // The loop starts at index 1, so the first original point adds nothing to the sum, yet
            // the divisor is the full count.
            for (int pixel_id = 1; pixel_id < readyPtsSize; pixel_id++)
            {
                PointI point = originalPts[pixel_id];
                int mindis;

                // testPts must hold at least one point, or this indexing throws.
                mindis = GetDistance(point, testPts[0]);

                int closest_point = 0;

                for (int ii = 1; ii < testPts.Count; ii++)
                {
                    int dis = GetDistance(point, testPts[ii]);
                    if (dis < mindis)
                    {
                        mindis = dis;
                        closest_point = ii;
                    }
                }

                var curv1_point = testPts[closest_point];

                // The nearest point found by the estimate is then measured with the true Euclidean
                // distance.
                WhatError = GetHypot(curv1_point.x - point.x, curv1_point.y - point.y);
                if (WhatError > result.maxError)
                {
                    result.maxError = WhatError;
                    // This position is stored as a 1-based count of points up to the worst one.
                    // Callers use it as a split position.
                    result.lengthToMaxError = pixel_id + 1;
                    if (stopIfErrorGT.HasValue && WhatError > stopIfErrorGT.Value)
                    {
                        // On early exit the average is reported as 0, so callers must judge the
                        // result by the max error alone.
                        return ToErrorTuple(0.0, ref result);
                    }
                }

                errors += WhatError;
            }

            return ToErrorTuple(errors / readyPtsSize, ref result);
        }

        /// <summary>
        /// Converts a line to points. Skip last point.
        /// Adapted from:  http://www.cplusplus.com/forum/general/125167/
        /// </summary>
        /// <param name="outPoints">Reference to emit points.</param>
        /// <param name="pt1">Start point.</param>
        /// <param name="pt2">End point.</param>
        private static void LineToPointsArraySkipLastPoint(ref List<PointI> outPoints, PointI pt1, PointI pt2)
        {
            // This is a Bresenham line that walks the major axis one pixel per step while p tracks
            // the accumulated minor-axis error.
            int x2 = pt2.x;
            int dx = pt2.x - pt1.x;
            int dx_2 = Math.Abs(dx) * 2;
            int dx_dir = Math.Sign(dx);

            int y2 = pt2.y;
            int dy = pt2.y - pt1.y;
            int dy_2 = Math.Abs(dy) * 2;
            int dy_dir = Math.Sign(dy);

            int p;
            PointI current_pt = pt1;

            // When dx_2 equals dy_2 (a diagonal or a single point), the y-major branch runs.
            if (dx_2 > dy_2)
            {
                p = dy_2 - (dx_2 >> 1);

                for (; ;)
                {
                    outPoints.Add(current_pt);

                    if (current_pt.x == x2)
                    {
                        break;
                    }

                    if (p >= 0)
                    {
                        current_pt.y += dy_dir;
                        p -= dx_2;
                    }

                    current_pt.x += dx_dir;

                    p += dy_2;
                }
            }
            else
            {
                p = dx_2 - (dy_2 >> 1);

                for (; ;)
                {
                    outPoints.Add(current_pt);

                    if (current_pt.y == y2)
                    {
                        break;
                    }

                    if (p >= 0)
                    {
                        current_pt.x += dx_dir;
                        p -= dy_2;
                    }

                    current_pt.y += dy_dir;

                    p += dx_2;
                }
            }

            // erase last pixel
            outPoints.RemoveAt(outPoints.Count - 1);
        }

        /// <summary>
        /// Convert a float point into a int point.
        /// </summary>
        /// <param name="ptF">Float point.</param>
        /// <returns>Int point.</returns>
        private static PointI ToPointI(PointF ptF)
        {
            return new PointI((int)Math.Round(ptF.X), (int)Math.Round(ptF.Y));
        }

        /// <summary>
        /// Convert a int point into a float point.
        /// </summary>
        /// <param name="pt">Int point.</param>
        /// <returns>Float point.</returns>
        private static PointF ToPointF(PointI pt)
        {
            return new PointF(pt.x, pt.y);
        }

        /// <summary>
        /// Split on parts for pixels
        /// </summary>
        /// <param name="pts">The points.</param>
        /// <param name="ptsOut">The points out.</param>
        /// <param name="curveSplitTolerance">The curve split tolerance</param>
        /// <returns> precise curver size</returns>
        private static int SplitBezierCurveSectionIntoPolyline(List<PointI> pts, ref List<PointI> ptsOut, float curveSplitTolerance = 0.25f)
        {
            // Subdividing a single Bezier segment yields float points, which are rounded to pixels
            // before use.
            PointI[] ptxArr = MathsHelpers.SubdivideCubicBezierCurve(curveSplitTolerance, false, pts[0].x, pts[0].y, pts[1].x, pts[1].y, pts[2].x, pts[2].y, pts[3].x, pts[3].y).Select(p => ToPointI(new PointF(p.Item1, p.Item2))).ToArray();
            int preciseCurveSize = 0;

            for (int ii = 0; ii < ptxArr.Length; ii++)
            {
                // Consecutive duplicate pixels are skipped, including one that repeats the point
                // already at the end of ptsOut from an earlier segment.
                if (ptsOut.Count == 0 || ptxArr[ii] != ptsOut.Last())
                {
                    ptsOut.Add(ptxArr[ii]);
                    preciseCurveSize++;
                }
            }

            return preciseCurveSize;
        }

        /// <summary>
        /// Calculate CardinalSpline Points.
        /// key = 0; it is Cardinal spline. key =0.5 is Catmull Rom.
        /// </summary>
        /// <param name="talronorCurveCtrlPts">talronorCurveCtrlPts</param>
        /// <param name="tension">tension</param>
        /// <returns>returns the Cardinal Spline Points.</returns>
        private static List<PointI> GetCardinalSplinePoints(List<PointI> talronorCurveCtrlPts, double tension = 0.6)
        {
            List<PointI> ptsOut = new();

            PointF GetControlPoint(int n)
            {
                return ToPointF(talronorCurveCtrlPts[n]);
            }

            // The cardinal spline is expected to produce 3 points per span plus one, so each span
            // owns four control points starting at index 3*ii.
            foreach (PointF p in Maths.GetCardinalSplinePointsExImplT(null, null, (float)tension, talronorCurveCtrlPts.Count, GetControlPoint))
            {
                ptsOut.push_back(ToPointI(p));
            }

            return ptsOut;
        }

        /// <summary>
        /// Convert Talronor Curve To Polyline
        /// </summary>
        /// <param name="talronorCurvePoints">The TALRONOR Curve points</param>
        /// <param name="curveSplitTolerance">The curve split tolerance</param>
        /// <returns>returns the converted curve</returns>
        private static List<PointI> ConvertTalronorCurveToPolyline(List<PointI> talronorCurvePoints, float curveSplitTolerance = 0.25f)
        {
            if (talronorCurvePoints.Count == 0)
            {
                return new List<PointI>();
            }

            List<PointI> ptsOut = new();

            // 将贝塞尔曲线拆分成若干小的直线（判断位置合理）
            List<PointI> ctrlPoints = GetCardinalSplinePoints(talronorCurvePoints);

            for (int ii = 0; ii < talronorCurvePoints.Count - 1; ii++)
            {
                // Adjacent spans share an end point. The duplicate check in the split step keeps
                // it from being added twice.
                SplitBezierCurveSectionIntoPolyline(ctrlPoints.GetRange(3 * ii, 4), ref ptsOut, curveSplitTolerance);
            }

            return ptsOut;
        }

        /// <summary>
        /// Convert Talronor Curve To Polyline
        /// </summary>
        /// <param name="talronorCurvePoints">The TALRONOR Curve </param>
        /// <returns>returns the converted curve </returns>
        private static List<PointI> CardinalCurveToPixelLineSkipLastPoint(List<PointI> talronorCurvePoints)
        {
            List<PointI> outcurveptx = new();

            // 将贝塞尔曲线拆分成若干小的直线（判断位置合理）
            List<PointI> precisecurveptx = ConvertTalronorCurveToPolyline(talronorCurvePoints);

            // Each polyline edge is rasterised without its end pixel, so the final point of the
            // curve is left out here.
            for (int ii = 0; ii < precisecurveptx.Count - 1; ii++)
            {
                LineToPointsArraySkipLastPoint(ref outcurveptx, precisecurveptx[ii], precisecurveptx[ii + 1]);  // 小的直线转换成和像素连接的点
            }

            return outcurveptx;
        }

        /// <summary>
        /// Converts a curve to polyline pixels.
        /// The curve is given as a list of points and a list that marks each point as a corner (1) or a smooth point (0).
        /// Sections of four or more points between corners are drawn as cardinal curves, shorter ones as straight lines.
        /// </summary>
        /// <param name="pointsIn">Input points.</param>
        /// <param name="cornersIn"> corners.</param>
        /// <returns>a list of precise curve</returns>
        private static List<PointI> TalronorCurveToPixels2(List<PointI> pointsIn, List<int> cornersIn)
        {
            List<PointI> outCurvePts = new();
            int ptsSize = pointsIn.Count;

            if (ptsSize <= 0)
            {
                return outCurvePts;
            }

            int i = 1;  // 从头开始 (从1开始)
            int lastcorner = 0;

            for (; i < ptsSize; i++)
            {
                int cornersize = i - lastcorner + 1;

                // A section ends at each corner and at the last point. cornersize counts its
                // points, with both ends included.
                if (cornersIn[i] == 1 || i == ptsSize - 1)
                {
                    // Sections of four or more points are drawn as a cardinal curve. Shorter ones
                    // are drawn as straight pixel lines.
                    if (cornersize >= 4)
                    {
                        List<PointI> Sect1Pts = CardinalCurveToPixelLineSkipLastPoint(pointsIn.GetRange(lastcorner, cornersize).ToList());
                        outCurvePts.AddRange(Sect1Pts);
                    }
                    else
                    {
                        for (int ii = 0; ii + 1 < cornersize; ii++)
                        {
                            LineToPointsArraySkipLastPoint(ref outCurvePts, pointsIn[lastcorner + ii], pointsIn[lastcorner + ii + 1]);
                        }
                    }

                    lastcorner = i;
                }
            }

            // Every piece drops its last pixel, so the final input point is appended unless it is
            // already last.
            if (ptsSize > 0 && (outCurvePts.size() == 0 || outCurvePts.Last() != pointsIn[ptsSize - 1]))
            {
                outCurvePts.push_back(pointsIn[ptsSize - 1]);
            }

            return outCurvePts;
        }

        /// <summary>
        /// Convert vector points to curve support points.
        /// Note that originalPts has factored out the first and last end points.
        /// </summary>
        /// <param name="originalPts">The original poitns to be converted</param>
        /// <param name="resultPts">The results to editted to output</param>
        /// <param name="resultCorners">The corners</param>
        /// <param name="cAverageError">average error</param>
        /// <param name="cMaxError">max error</param>
        public static void ProcessOneCurvedSection_Hybrid(List<PointI> originalPts, ref List<PointI> resultPts, ref List<int> resultCorners, double cAverageError, double cMaxError)
        {
            // At least two original curvature testing points should be left for each fittingratio as components for testing curve
            int maxControlPoints = 7;  // Must be at least 4 (0, 0.25, 0.75, 1).

            // Ranges shorter than this are accepted on their first fit with no error check. Ranges
            // four times this long always start at 4 points.
            int maxPointsInEveryTest = 30;
            SortedSet<int> controlPoints = new();

            List<PointI> ptsOut = new();

            List<(int, int)> todo1 = new();
            todo1.push_back((0, originalPts.size() - 1));
            int numPoints;

            List<PointI> GetNPointTestCurve(List<PointI> testCurvePts, int count)
            {
                // Only the two ends are marked as corners, so the whole test curve is a single
                // cardinal section when it has four or more points.
                List<int> corners = Enumerable.ToList(new int[count]);
                corners[0] = 1;
                corners[count - 1] = 1;
                return TalronorCurveToPixels2(testCurvePts.ToList(), corners);
            }

            for (int jj = 0; jj < todo1.size(); jj++)
            {
                (int, int) todo = todo1[jj];

                numPoints = 4;

                // Once a range has been split, short sub-ranges start with fewer points (3 after
                // one split, 2 after two). This gives them a chance at a simpler fit.
                if (todo.Item2 - todo.Item1 < 4 * maxPointsInEveryTest)
                {
                    if (todo1.size() > 1)
                    {
                        numPoints = 3;
                    }

                    if (todo1.size() > 4)
                    {
                        numPoints = 2;
                    }
                }

                int[] curveCtrlPtsIndexes = new int[maxControlPoints];
                PointI[] curveCtrlPts = new PointI[maxControlPoints];

                for (int fittingRatio = numPoints; fittingRatio <= maxControlPoints; ++fittingRatio)
                {
                    for (int ii = 0; ii < fittingRatio; ++ii)
                    {
                        // Indexes are spread evenly over the range. For example, range (0,30) with
                        // 4 points gives 0, 10, 20 and 30.
                        curveCtrlPtsIndexes[ii] = InterpolateIndex(ii / (fittingRatio - 1.0), todo);
                        curveCtrlPts[ii] = originalPts[curveCtrlPtsIndexes[ii]];
                    }

                    ptsOut = GetNPointTestCurve(curveCtrlPts.ToList().GetRange(0, fittingRatio), fittingRatio);

                    (double errorAvg, double maxAvgError, int PointIDWithMaxAvgError) = CalculatePixellineFittingErrors(originalPts.GetRange(todo.Item1, todo.Item2 - todo.Item1 + 1), ptsOut, todo.Item2 - todo.Item1 < maxPointsInEveryTest || fittingRatio == maxControlPoints ? null : cMaxError);

                    if (todo.Item2 - todo.Item1 < maxPointsInEveryTest || (errorAvg <= cAverageError && maxAvgError <= cMaxError))
                    {
                        for (int ii = 0; ii < fittingRatio; ++ii)
                        {
                            controlPoints.Add(curveCtrlPtsIndexes[ii]);
                        }

                        // quit for loop
                        break;
                    }
                    else if (fittingRatio == maxControlPoints)
                    {
                        int splitPoint = PointIDWithMaxAvgError, originalPtsSize = todo.Item2 - todo.Item1;
                        double splitRatio = 0.5;

                        // Only very long ranges split at the worst point, clamped to between 0.25
                        // and 0.75. Others split at the middle.
                        if (originalPtsSize >= 16 * maxPointsInEveryTest)
                        {
                            splitRatio = splitPoint / (double)originalPtsSize;

                            if (splitRatio < 0.25)
                            {
                                splitRatio = 0.25;
                            }

                            if (splitRatio > 0.75)
                            {
                                splitRatio = 0.75;
                            }
                        }

                        // The range is cut into three overlapping-end pieces. For a ratio of 0.5,
                        // this gives the fractions 0 to 0.375, 0.375 to 0.625 and 0.625 to 1.
                        double x = splitRatio * 0.75;
                        double z = splitRatio + 0.25 * (1 - splitRatio);

                        todo1.push_back((InterpolateIndex(0.0, todo), InterpolateIndex(x, todo)));

                        todo1.push_back((InterpolateIndex(x, todo), InterpolateIndex(z, todo)));

                        todo1.push_back((InterpolateIndex(z, todo), InterpolateIndex(1.0, todo)));
                    }
                }
            }

            // Neighbouring gaps are kept within a factor of two by adding midpoints, and the scan
            // restarts after each insert. Setting index to 0 followed by the increment resumes at
            // 1. An insert that is already present changes nothing.
            for (int index = 1; index + 1 < controlPoints.Count(); index++)
            {
                int gapLeft = controlPoints.ElementAt(index) - controlPoints.ElementAt(index - 1);
                int gapRight = controlPoints.ElementAt(index + 1) - controlPoints.ElementAt(index);

                if (gapLeft * 2 < gapRight)
                {
                    controlPoints.Add((controlPoints.ElementAt(index) + controlPoints.ElementAt(index + 1)) / 2);
                    index = 0;  // restart processing
                }
                else if (gapRight * 2 < gapLeft)
                {
                    controlPoints.Add((controlPoints.ElementAt(index - 1) + controlPoints.ElementAt(index)) / 2);
                    index = 0;  // restart processing
                }
            }

            bool FourInOneLine = false;

            // Only four points that all sit near the chord are reduced to their two ends.
            if (controlPoints.Count() == 4)
            {
                FourInOneLine = FourPointsInOneLine(controlPoints.Select(index => originalPts[index]).ToList(), cAverageError, cMaxError);
            }

            for (int ii = 0; ii < controlPoints.Count(); ii++)
            {
                if (!FourInOneLine || ii == 0 || ii + 1 == controlPoints.Count())
                {
                    PointI pt = originalPts[controlPoints.ElementAt(ii)];

                    // Ends shared with earlier sections are not repeated. Only the first and last
                    // points are marked as corners.
                    if (resultPts.empty() || resultPts.Last() != pt)
                    {
                        resultPts.push_back(pt);

                        resultCorners.push_back(ii == 0 || ii + 1 == controlPoints.Count() ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// The Result struct for maxError, averageError, and lengthToMaxError
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct FittingErrors
        {
            /// <summary>
            /// the maximum error of the fitting
            /// </summary>
            public double maxError;

            /// <summary>
            /// the length to the point of max error from the test curve and the original points
            /// </summary>
            public int lengthToMaxError;
        }

        /// <summary>
        /// Interpolates an index between the two ends of a range.
        /// </summary>
        /// <param name="d">a float.</param>
        /// <param name="todo">The vars.</param>
        /// <returns>A interpolated int.</returns>
        internal static int InterpolateIndex(double d, (int, int) todo)
        {
            return (int)(((1.0 - d) * todo.Item1) + (d * todo.Item2));
        }
    }
}
