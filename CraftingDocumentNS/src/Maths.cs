using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CraftingDocumentNS.PointTypes;
using CraftingDocumentNS.ImageAlgorithms;
using CraftingDocumentNS.StlExtensions;
namespace CraftingDocumentNS;
// This class provides some functions used for mathematics
public static class Maths
{
    /// <summary>
    /// Returns a flat list of cubic Bezier points: the first start point, then three points
    /// (control, control, end) per segment, so the count is always 1 + 3k when non-empty. Fewer
    /// than two points gives an empty list.
    /// </summary>
    public static List<PointF> TalronorCurveToPolyCubicBezier(Func<int, PointF> pointGetter, Func<int, bool> cornerGetter, int count, float tension = 0.6f)
    {
        // Corners are stored as 1/0 for SplitUpCurve. The flags of the first and last points are
        // never read, because both are always section ends.
        var cornersList = Enumerable.Range(0, count).Select(i => cornerGetter(i) ? 1 : 0).ToList();

        // With this false, sections of three points are split into straight segments instead of
        // being smoothed.
        bool generatePolysForThreePointCurves = false;
        List<int> indices = new List<int>();

        SplitUpCurve(cornersList, ref indices, generatePolysForThreePointCurves);

        List<PointF> outIt = new();

        List<PointF> pointsTemp = new();
        int indicesSize = indices.Count;

        List<PointF> pts_out = new();

        // The indices list holds pairs of (start index, point count).
        for (int index = 0; index + 1 < indicesSize; index += 2)
        {
            int i = indices[index];
            int len = indices[index + 1];

            // A two-point section becomes a straight cubic whose controls sit near the thirds of
            // the chord.
            if (len == 2)
            {
                // Sections share their end points, so the start point is added only for the first
                // section.
                if (outIt.empty())
                    outIt.Add(pointGetter(i));
                outIt.Add(Lerp(pointGetter(i), pointGetter(i + 1), 0.33));
                outIt.Add(Lerp(pointGetter(i), pointGetter(i + 1), 0.66));
                outIt.Add(pointGetter(i + 1));
                continue;
            }

            pointsTemp.resize(0);
            for (int j = 0; j < len; j++)
                pointsTemp.push_back(pointGetter(i + j));

            pts_out.Clear();
            CardinalSplineToCubicBezier(pointsTemp, len, useFontThreePointShaping: false, tension, pts_out);

            for (int j = 0, c = pts_out.size(); j < c; j++)
            {
                // Skips each spline's start point after the first section, because it repeats the
                // previous section's end point.
                if (j > 0 || outIt.empty())
                    outIt.push_back(pts_out[j]);
            }
        }

        return outIt;
    }

    // Splits the curve at its corners into sections, written as pairs of (start index, point count).
    // Sections too short to form a curve are split into straight two-point segments.
    private static void SplitUpCurve(IEnumerable<int> corners, ref List<int> outIter, bool allow3PointCurves)
    {
        // Example: corners [1,0,1,0,0,0,1] gives pairs (0,2),(1,2),(2,5). The three-point run 0..2
        // falls below the minimum length of 4 and becomes two straight segments. The run 2..6
        // stays one curve. Fewer than two points gives no pairs.
        int position = 0;
        int last = corners.Count();
        // After this, last is the index of the final point. A section always stops there, whatever
        // its flag.
        if (position == last || position == (last = last - 1))
            return;

        int start = 0;
        while (position != last)
        {
            position++;
            // Length counts both end points, so a section starts at 2 and grows by one for each
            // non-corner point in between.
            int length = 2;
            while (position != last && corners.ElementAt(position) == 0)
            {
                position++;
                length++;
            }

            if (length >= (allow3PointCurves ? 3 : 4))
            {
                outIter.Add(start);
                outIter.Add(length);
            }
            else
            {
                for (int k = 0; k + 1 < length; k++)
                {
                    outIter.Add(start + k);
                    outIter.Add(2);
                }
            }

            // The next section starts on this section's end point, so neighbouring sections share
            // it.
            start += length - 1;
        }
    }

    /// <summary>
    /// Converts a run of points into cubic bezier segments and appends them to <paramref name="outIt"/>.
    /// </summary>
    /// <param name="nPts">The number of points we expect to receive from <paramref name="ptsIn"/>.</param>
    /// <param name="useFontThreePointShaping">
    /// When set for exactly three points, the control points are placed along the axes instead of following the spline.
    /// </param>
    /// <param name="tension">
    /// The tension gets divided by 3, then used to calculate the cubic bezier curves provided.
    /// </param>
    private static void CardinalSplineToCubicBezier(List<PointF> ptsIn, int nPts, bool useFontThreePointShaping, float tension, List<PointF> outIt)
    {
        // The non-short-circuit & still reads nPts when the flag is false. This has no side
        // effect.
        if ((nPts == 3) & useFontThreePointShaping)
        {
            outIt.push_back(ptsIn[0]);

            var ctrlPoint1Delta = ptsIn[1].Y - ptsIn[0].Y;
            var ctrlPoint2Delta = ptsIn[0].X - ptsIn[1].X;

            outIt.push_back(ptsIn[0] + new PointF(0.0f, 0.5f * ctrlPoint1Delta));
            outIt.push_back(ptsIn[1] + new PointF(0.5f * ctrlPoint2Delta, 0.0f));
            outIt.push_back(ptsIn[1]);

            ctrlPoint1Delta = ptsIn[1].Y - ptsIn[2].Y;
            ctrlPoint2Delta = ptsIn[2].X - ptsIn[1].X;

            outIt.push_back(ptsIn[1] + new PointF(0.5f * ctrlPoint2Delta, 0.0f));
            outIt.push_back(ptsIn[2] + new PointF(0.0f, 0.5f * ctrlPoint1Delta));
            outIt.push_back(ptsIn[2]);
        }
        else
        {
            // No outside neighbours are passed, so both end tangents come from extrapolated
            // phantom points.
            foreach (var point in GetCardinalSplinePointsExImplT(null, null, tension, nPts, (n) => ptsIn[n]))
                outIt.push_back(point);
        }
    }
    // This monstrous function finds the cubic bezier curves that follow the points provided and returns the resulting array as out points.
    public static IEnumerable<PointF> GetCardinalSplinePointsExImplT(PointF? prePoint, PointF? postPoint, float m_Tension, int m_nPts, Func<int, PointF> PointGetter)
    {
        int j = 0;
        int nRet = 0;
        PointF upsilonControlPoint = new();

        // Each control point is offset by tension/3 times the vector between neighbours. With the
        // default 0.6 this is 0.2.
        double ctrlPtDist = m_Tension / 3.0;

        if (m_nPts <= 1)
            yield break;

        // Layout is: out-control of point 0, then an (in, out) pair for each interior point, then
        // the in-control of the last point. That is 2(n-1) slots are filled.
        var ptsTemp = new PointF[m_nPts * 2];

        if (prePoint != null && (m_nPts > 3))
        {
            upsilonControlPoint.X = (float)(ctrlPtDist * (PointGetter(1).X - prePoint.Value.X));
            upsilonControlPoint.Y = (float)(ctrlPtDist * (PointGetter(1).Y - prePoint.Value.Y));

            ptsTemp[j].X = PointGetter(0).X + upsilonControlPoint.X;
            ptsTemp[j].Y = PointGetter(0).Y + upsilonControlPoint.Y;
            j++;
        }
        else
        {
            var extrapolatedPrevious = PointGetter(0);
            if (m_nPts >= 3)
            {
                // Extrapolates a point before point 0 from points 2, 1, 0 and uses it as point 0's
                // missing previous neighbour. With two points the point itself is used.
                extrapolatedPrevious = ExtrapolatePoint(PointGetter(2), PointGetter(1), PointGetter(0));
            }

            ptsTemp[j].X = (float)(PointGetter(0).X + ctrlPtDist * (PointGetter(1).X - extrapolatedPrevious.X));
            ptsTemp[j].Y = (float)(PointGetter(0).Y + ctrlPtDist * (PointGetter(1).Y - extrapolatedPrevious.Y));

            j++;
        }

        // Interior points use a tangent parallel to the chord from the previous to the next point.
        // This makes the in- and out-controls symmetric, so joins are smooth.
        for (int i = 1; i < m_nPts - 1; i++)
        {
            upsilonControlPoint.X = (float)(ctrlPtDist * (PointGetter(i + 1).X - PointGetter(i - 1).X));
            upsilonControlPoint.Y = (float)(ctrlPtDist * (PointGetter(i + 1).Y - PointGetter(i - 1).Y));

            ptsTemp[j].X = PointGetter(i).X - upsilonControlPoint.X;
            ptsTemp[j].Y = PointGetter(i).Y - upsilonControlPoint.Y;
            j++;

            ptsTemp[j].X = PointGetter(i).X + upsilonControlPoint.X;
            ptsTemp[j].Y = PointGetter(i).Y + upsilonControlPoint.Y;
            j++;
        }

        if (postPoint != null && (m_nPts > 3))
        {
            int length = m_nPts - 1;
            upsilonControlPoint.X = (float)(ctrlPtDist * (postPoint.Value.X - PointGetter(length - 1).X));
            upsilonControlPoint.Y = (float)(ctrlPtDist * (postPoint.Value.Y - PointGetter(length - 1).Y));

            ptsTemp[j].X = PointGetter(length).X - upsilonControlPoint.X;
            ptsTemp[j].Y = PointGetter(length).Y - upsilonControlPoint.Y;
            j++;
        }
        else
        {
            var extrapolatedNext = PointGetter(m_nPts - 1);
            if (m_nPts >= 3)
            {
                // The same extrapolation beyond the last point, from the last three points.
                extrapolatedNext = ExtrapolatePoint(PointGetter(m_nPts - 3), PointGetter(m_nPts - 2), PointGetter(m_nPts - 1));
            }

            ptsTemp[j].X = (float)(PointGetter(m_nPts - 1).X + ctrlPtDist * (PointGetter(m_nPts - 2).X - extrapolatedNext.X));
            ptsTemp[j].Y = (float)(PointGetter(m_nPts - 1).Y + ctrlPtDist * (PointGetter(m_nPts - 2).Y - extrapolatedNext.Y));

            j++;
        }

        nRet = 0;
        for (int i = 0; i < m_nPts - 1; i++)
        {
            yield return new PointF { X = (float)PointGetter(i).X, Y = (float)PointGetter(i).Y };
            nRet++;
            // ptsTemp[2i] and ptsTemp[2i+1] are the two controls of segment i, thanks to the slot
            // layout above.
            yield return new PointF { X = ptsTemp[i * 2].X, Y = ptsTemp[i * 2].Y };
            nRet++;
            yield return new PointF { X = ptsTemp[i * 2 + 1].X, Y = ptsTemp[i * 2 + 1].Y };

            nRet++;
        }

        yield return new PointF { X = (float)PointGetter(m_nPts - 1).X, Y = (float)PointGetter(m_nPts - 1).Y };

        nRet++;
    }

    private class SmallestDistanceToLine2Result
    {
        public double distance;
        public double alongLine;

        public bool IsAlongLine()
        {
            const double epsilon = 9.5367431640625E-07;

            // Accepts projections that fall within the segment, plus a small tolerance at each
            // end.
            return (0 - epsilon <= alongLine) && (alongLine <= 1 + epsilon);
        }
    }

    // Gets the smallest distance between a test point and a test line in vector form.
    private static SmallestDistanceToLine2Result GetSmallestDistanceToLine2(double pt1x, double pt1y, double pt2x, double pt2y, double testX, double testY)
    {
        // This value indicates how far along the line that the shortest-distance would sit at.
        double alongLine, distance;

        double Hypot(double dx, double dy) => Math.Sqrt(dx * dx + dy * dy);

        var mx = pt2x - pt1x;
        var my = pt2y - pt1y;
        // m2 is the segment length. It is used both to normalise the direction and to scale
        // alongLine.
        var m2 = Hypot(mx, my);
        // We cannot use the result of this if dist == 0.
        if (m2 < 1e-08) return null;

        mx /= m2;
        my /= m2;

        var dx_test = testX - pt1x;
        var dy_test = testY - pt1y;

        // The projection onto the unit direction divided by the length, so it is 0 at pt1 and 1 at
        // pt2.
        alongLine = (dx_test * mx + dy_test * my) / m2;

        // The cross product with the unit direction gives the perpendicular distance to the
        // infinite line.
        distance = Math.Abs(dx_test * my - dy_test * mx);

        return new SmallestDistanceToLine2Result {
            distance = distance,
            alongLine = alongLine
        };
    }

    private static bool PointFEqual(PointF p0, PointF p1)
    {
        if (Math.Abs(p0.X - p1.X) < 1e-10 && Math.Abs(p0.Y - p1.Y) < 1e-10)
            return true;

        return false;
    }

    /// <summary>
    /// Tests whether a curve defined by four points is linear, or can be represented as a line.
    /// </summary>
    /// <returns>Whether the four points define a line in 2D space.</returns>
    public static bool IsStraightLineSection(PointF pt0, PointF pt1, PointF pt2, PointF pt3)
    {
        // Duplicate points indiciate a straight line.
        if (PointFEqual(pt0, pt1) && PointFEqual(pt2, pt3))
            return true;

        // A curve should never end up on the same line if the start point and end point are the same.
        if (PointFEqual(pt0, pt3)) return false;

        // We use the smallest distance between a point and the defined line, and break if the distance
        // is bigger than some threshold.
        var pt1Dist = GetSmallestDistanceToLine2(pt0.X, pt0.Y, pt3.X, pt3.Y, pt1.X, pt1.Y);
        // A control point counts as on the chord only if it projects inside the segment and lies
        // within 1 unit of it.
        if (pt1Dist == null || !pt1Dist.IsAlongLine() || pt1Dist.distance > 1) return false;

        var pt2Dist = GetSmallestDistanceToLine2(pt0.X, pt0.Y, pt3.X, pt3.Y, pt2.X, pt2.Y);
        if (pt2Dist == null || !pt2Dist.IsAlongLine() || pt2Dist.distance > 1) return false;

        return true;
    }

    public static bool IsTestPointOnLine(PointF pt1, PointF pt2, PointF ptTest)
    {
        // If the point is out of bounds of our box (by x or y), then can definitely fail it.
        if (ptTest.X < Math.Min(pt1.X, pt2.X) ||
            ptTest.X > Math.Max(pt1.X, pt2.X) ||
            ptTest.Y < Math.Min(pt1.Y, pt2.Y) ||
            ptTest.Y > Math.Max(pt1.Y, pt2.Y)
            )
            return false;

        // A degenerate line only holds a point equal to its ends. The bounding box check above has
        // already narrowed the point down to that.
        if (PointFEqual(pt1, pt2))
            return PointFEqual(ptTest, pt1) ? true : false;

        // We don't even want the slope here.
        if (Math.Abs(pt1.X - pt2.X) < 1e-10)
        {
            // Dividing by zero here indicates that we got a straight vertical line, so we can just
            // calculate the distance to that point and accept 1 unit of error.
            var vertInterpolationX = pt1.X + ((double)(ptTest.Y - pt1.Y) * (pt2.X - pt1.X) / (pt2.Y - pt1.Y));
            return Math.Abs(vertInterpolationX - ptTest.X) <= 1;
        }

        // Compares the line's Y at the test X with the test Y, allowing 1 unit of error.
        var yInterpolation = pt1.Y + ((double)(ptTest.X - pt1.X) * (pt2.Y - pt1.Y) / (pt2.X - pt1.X));
        return Math.Abs(yInterpolation - ptTest.Y) <= 1;
    }

    public static (List<PointI> points, List<int> flags) GetTalronorCurveControlPointsFromPixelLine(List<PointI> pixelLine, double averageError, double maxError)
    {
        var corners = Enumerable.ToList(new int[pixelLine.Count]);

        // Marks corner pixels in corners with 1. It may change pixelLine too, so nPts is read
        // after this call.
        BorderTracerAlgorithm.FindCornersOnPixelLine(ref pixelLine, ref corners, prominentNeighboursDelta: 8, cornerThresholdMin: 90, cornerThresholdMax: 135);

        var nPts = pixelLine.Count;

        var startCorner = 0;
        var mainIter = 1;
        var outputPoints = new List<PointI>();
        var flags = new List<int>();

        if (nPts <= 0)
            return (new(), new());

        // The first pixel always starts the output as a corner.
        outputPoints.push_back(pixelLine[0]);
        flags.push_back(1);

        while (startCorner < nPts - 1)
        {
            // The scan stops at the last pixel, so the final section always ends there, corner or
            // not.
            while (mainIter < nPts - 1 && corners[mainIter] != 1)
                mainIter++;

            // Neighbouring corners have no curve between them, so the next pixel is emitted
            // directly as a corner.
            if (mainIter - startCorner == 1)
            {
                outputPoints.push_back(pixelLine[mainIter]);
                flags.push_back(1);

                startCorner = mainIter;
                mainIter++;
                continue;
            }

            // This is calculating how many pixels along this line is a part of our curve.
            var numPointsPartOfCurve = mainIter - startCorner + 1;
            // The range includes both bounding corners, so the section's end points reach the
            // processor.
            COptimizeControlPoint.ProcessOneCurvedSection_Hybrid(pixelLine.GetRange(startCorner, numPointsPartOfCurve), ref outputPoints, ref flags, averageError, maxError);
            startCorner = mainIter;
            mainIter++;
        }

        return (outputPoints, flags);
    }

    public static PointF Lerp(PointF a, PointF b, float n) => new()
    {
        X = a.X * (1 - n) + b.X * n,
        Y = a.Y * (1 - n) + b.Y * n
    };

    public static PointF Lerp(PointF a, PointF b, double n) => new()
    {
        X = (float)(a.X * (1 - n) + b.X * n),
        Y = (float)(a.Y * (1 - n) + b.Y * n)
    };

    #region Polynomial calculators
    internal static float LagrangeWeight(int nEquation, float[] t_5height)
    {
        const int nMaxEquationCount = 3;
        float result = 1.0f;
        for (int i = 0; i < nMaxEquationCount; i++)
        {
            if (nEquation != i)
                result *= (t_5height[3] - t_5height[i]) / (t_5height[nEquation] - t_5height[i]);
        }
        return result;
    }

    internal static PointF ExtrapolatePoint(params PointF[] ptsThree)
    {
        // LagrangeWeight gives Lagrange weights that evaluate, at t=1, the quadratic through the three points
        // placed at t=0, 0.4, 0.8. The weights are 0.375, -1.25 and 1.875, which sum to 1.
        float[] t_5height = { 0.0f, 0.4f, 0.8f, 1.0f };

        float eq0Val = LagrangeWeight(0, t_5height);
        float eq1Val = LagrangeWeight(1, t_5height);
        float eq2Val = LagrangeWeight(2, t_5height);

        float x = 0, y = 0;
        for (int i = 0; i < 3; i++)
        {
            x += ptsThree[i].X * new[] { eq0Val, eq1Val, eq2Val }[i];
            y += ptsThree[i].Y * new[] { eq0Val, eq1Val, eq2Val }[i];
        }

        return new(x, y);
    }
    #endregion
}
