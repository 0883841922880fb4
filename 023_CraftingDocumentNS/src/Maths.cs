/*
 * Turns point sequences into cubic Bézier geometry and offers small point and segment tests.
 * VsmCurveToPolyCubicBezier cuts a flagged point sequence at its corners with SplitUpCurve and
 * turns each piece into either a straight cubic or a cardinal spline, built through
 * CardinalSplineToCubicBezier and GetCardinalSplinePointsExImplT. The result is one flat list: a
 * start point, then two controls and an end point per cubic, with adjacent cubics sharing an end
 * point. GetVsmCurveControlPointsFromPixelLine separately reduces a pixel line to flagged control
 * points. ThreePointSplToQuadraticBezier supplies extrapolated neighbours for spline ends.
 */
using CraftingDocumentNS.ImageAlgorithms;
using CraftingDocumentNS.PointTypes;
using CraftingDocumentNS.StlExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CraftingDocumentNS
{
    public static class Maths
    {
        /// <summary>
        /// The first and last index always end a piece, and so does any index whose cornerGetter
        /// returns true. Each two-point piece becomes a straight cubic and each longer piece
        /// becomes a cardinal spline. Fewer than two points give an empty list. Example: six points
        /// with corners at 0, 3 and 5 give the pieces (0,4), (3,2) and (4,2). That is 10 spline
        /// points, then 3 and 3 more, 16 points in all.
        /// </summary>
        public static List<PointF> VsmCurveToPolyCubicBezier(Func<int, PointF> pointGetter, Func<int, bool> cornerGetter, int count, float tension = 0.6f)
        {
            // SplitUpCurve reads 1 as a corner and 0 as a point the curve passes through smoothly.
            var canSplit = Enumerable.Range(0, count).Select(i => cornerGetter(i) ? 1 : 0).ToList();
            var whereToSplit = new List<int>();
            Maths.SplitUpCurve(canSplit as System.Collections.Generic.IEnumerable<int>, ref whereToSplit);
            List<PointF> outIt = new List<PointF>();
            List<PointF> pts = new List<PointF>();
            int nSegments = whereToSplit.Count;
            List<PointF> tempOut = new List<PointF>();
            // whereToSplit holds flat (start, length) pairs, so stepping over even indices reads
            // each pair once, and the bound check skips an unpaired trailing value.
            foreach (var seg in Enumerable.Range(0, nSegments).Where(i => i % 2 == 0).Where(i => i + 1 < nSegments))
            {
                var t = whereToSplit[seg]; var nPts = whereToSplit[seg + 1];
                if (nPts == 2)
                {
                    // The start point is written only for the very first piece; each later piece
                    // begins at the previous piece's end, which is already in the list.
                    if (outIt.empty())
                    {
                        outIt.Add(pointGetter(t));
                    }
                    // These calls take the double overload of Lerp; both controls lie on the
                    // chord, so the cubic draws a straight line.
                    outIt.Add(Lerp(pointGetter(t), pointGetter(t + 1), 0.33));
                    outIt.Add(Lerp(pointGetter(t), pointGetter(t + 1), 0.66));
                    outIt.Add(pointGetter(t + 1));
                }
                else
                {
                    // pts is reused across pieces and refilled with this piece's nPts consecutive
                    // points.
                    pts.resize(0);
                    for (int i = 0; i < nPts; i++)
                    {
                        pts.push_back(pointGetter(t + i));
                    }
                    tempOut.Clear();
                    // nPts is at least 4 here because shorter runs were split into pairs, and
                    // shaping is off, so the cardinal spline path is used.
                    Maths.CardinalSplineToCubicBezier(pts, nPts, useFontThreePointShaping: false, tension: tension, outIt: tempOut);
                    var len = tempOut.size();
                    for (int j = 0; j < len; j++)
                    {
                        // Skipping index 0 drops the piece's start point, which equals the
                        // previous piece's end.
                        if (j > 0 || outIt.empty())
                        {
                            outIt.push_back(tempOut[j]);
                        }
                    }

                }
            }
            return outIt;
        }
        /// <summary>
        /// Walks the flags from index 0 and closes a run at the next later index flagged non-zero,
        /// or at the last index; a run's length counts both end points. Runs of at least 4 points
        /// (3 with allow3PointCurves) become one (start, length) pair, and shorter runs become
        /// consecutive (start, 2) pairs. Example: flags [1,0,0,1,0,1] give (0,4), (3,2), (4,2).
        /// </summary>
        private static void SplitUpCurve(IEnumerable<int> corners, ref List<int> outIter, bool allow3PointCurves = false)
        {
            int it = 0; int end = corners.Count();
            // end becomes the last index, so the walk stops there; a count of 0 or 1 leaves
            // nothing to emit.
            if (it == end || it == --end)
            {
                return;
            }
            int entryIt = 0;
            int entryLen;
            while (it != end)
            {
                entryLen = 0;
                entryLen++;
                it++;
                // A run always holds its start point and the one after it, so the length is 2 once
                // the step is taken.
                entryLen = 2;
                while (true)
                {
                    // Only indices between the first and the last are read, so the flags at both
                    // ends never matter.
                    if ((it != end && (int)(corners.ElementAt(it)) == 0))
                    {
                        it++;
                        entryLen++;
                        continue;
                    }
                    break;
                }
                if (entryLen >= (allow3PointCurves ? 3 : 4))
                {
                    outIter.Add(entryIt);
                    outIter.Add(entryLen);
                }
                else
                {
                    for (int pos = 0; pos + 1 < entryLen; pos++)
                    {
                        outIter.Add(entryIt + pos);
                        outIter.Add(2);
                    }
                }
                // Adding length minus one lands on the run's last point, which becomes the next
                // run's start.
                entryIt += entryLen - 1;
            }
        }
        /// <summary>
        /// Appends a poly-cubic to outIt. With three points and useFontThreePointShaping set, it
        /// emits two cubics whose controls are offset along one axis only, each by half a
        /// coordinate difference of neighbouring points. Otherwise it appends the cardinal spline
        /// through ptsIn with no pre or post point, so both ends use extrapolated neighbours.
        /// </summary>
        private static void CardinalSplineToCubicBezier(List<PointF> ptsIn, int nPts, bool useFontThreePointShaping, float tension, List<PointF> outIt)
        {
            if ((nPts == 3 && useFontThreePointShaping))
            {
                outIt.push_back(ptsIn[0]);
                var right = ptsIn[1].Y - ptsIn[0].Y;
                var up = ptsIn[0].X - ptsIn[1].X;
                outIt.push_back(ptsIn[0] + new PointF(0, right * 0.5f));
                outIt.push_back(ptsIn[1] + new PointF(up * 0.5f, 0f));
                outIt.push_back(ptsIn[1]);
                var right2 = -(ptsIn[2].Y - ptsIn[1].Y);
                var up2 = ptsIn[2].X - ptsIn[1].X;
                outIt.push_back(ptsIn[1] + new PointF(up2 * 0.5f, 0f));
                outIt.push_back(ptsIn[2] + new PointF(0, right2 * 0.5f));
                outIt.push_back(ptsIn[2]);
            }
            else
            {
                foreach (var pt in Maths.GetCardinalSplinePointsExImplT(null, null, tension, nPts, n => ptsIn[n]))
                {
                    outIt.push_back(pt);
                }
            }
        }

        /// <summary>
        /// Lazily yields a poly-cubic through m_nPts points: for each segment, the point, its
        /// outgoing control and the next point's incoming control, then the last point once, so
        /// 3·(m_nPts−1)+1 points in all. Fewer than two points yield nothing. Controls are offset
        /// by tension/3 times the vector between a point's neighbours. Example: with tension 0.6, t
        /// = 0.2, and point (5,0) between (0,0) and (10,0) gets the controls (3,0) and (7,0).
        /// PointGetter is called during enumeration.
        /// </summary>
        public static IEnumerable<PointF> GetCardinalSplinePointsExImplT(PointF? prePoint, PointF? postPoint, float m_Tension, int m_nPts, Func<int, PointF> PointGetter)
        {
            PointF v1 = new PointF(0, 0);
            double t = m_Tension / 3.0;
            var nCurvePts = 0;
            if (m_nPts > 1)
            {
                // Index 2i holds point i's outgoing control and 2i+1 holds point i+1's incoming
                // control; 2·(m_nPts−1) slots are filled.
                PointF[] Control2Pts = new PointF[2 * m_nPts];
                // A given prePoint acts as the neighbour before point 0 only when there are more
                // than three points; otherwise it is ignored.
                if (prePoint != null && m_nPts > 3)
                {
                    v1.X = (float)(t * (PointGetter(1).X - prePoint.Value.X));
                    v1.Y = (float)(t * (PointGetter(1).Y - prePoint.Value.Y));
                    Control2Pts[0].X = PointGetter(0).X + v1.X;
                    Control2Pts[0].Y = PointGetter(0).Y + v1.Y;
                    nCurvePts++;
                }
                else
                {
                    // Without a usable prePoint, a neighbour before point 0 is extrapolated from
                    // the first three points, taken in reverse. With two points, point 0 itself is
                    // used, giving the control P0 + t·(P1 − P0).
                    PointF cornerCss = PointGetter(0);
                    if (m_nPts >= 3)
                    {
                        cornerCss = Maths.ThreePointSplToQuadraticBezier(new[] { PointGetter(2), PointGetter(1), PointGetter(0) });
                    }
                    Control2Pts[0].X = (float)(PointGetter(0).X + t * (PointGetter(1).X - cornerCss.X));
                    Control2Pts[0].Y = (float)(PointGetter(0).Y + t * (PointGetter(1).Y - cornerCss.Y));
                    nCurvePts++;
                }
                // Interior points get controls mirrored about the point, so the curve's direction
                // is continuous through them.
                for (int i = 1; i < m_nPts - 1; i++)
                {
                    v1.X = (float)(t * (PointGetter(i + 1).X - PointGetter(i - 1).X));
                    v1.Y = (float)(t * (PointGetter(i + 1).Y - PointGetter(i - 1).Y));

                    Control2Pts[nCurvePts].X = PointGetter(i).X - v1.X;
                    Control2Pts[nCurvePts].Y = PointGetter(i).Y - v1.Y;
                    nCurvePts++;
                    Control2Pts[nCurvePts].X = PointGetter(i).X + v1.X;
                    Control2Pts[nCurvePts].Y = PointGetter(i).Y + v1.Y;
                    nCurvePts++;
                }
                // postPoint mirrors prePoint at the end, under the same more-than-three-points
                // rule.
                if (postPoint != null && m_nPts > 3)
                {
                    var n = m_nPts - 1;
                    v1.X = (float)(t * (postPoint.Value.X - PointGetter(n - 1).X));
                    v1.Y = (float)(t * (postPoint.Value.Y - PointGetter(n - 1).Y));
                    Control2Pts[nCurvePts].X = PointGetter(n).X - v1.X;
                    Control2Pts[nCurvePts].Y = PointGetter(n).Y - v1.Y;
                    nCurvePts++;
                }
                else
                {
                    // The end neighbour is extrapolated beyond the last point; the vector from it
                    // to the second-to-last point turns the control back into the curve.
                    var cornerCss = PointGetter(m_nPts - 1);
                    if (m_nPts >= 3)
                    {
                        cornerCss = Maths.ThreePointSplToQuadraticBezier(new[] { PointGetter(m_nPts - 3), PointGetter(m_nPts - 2), PointGetter(m_nPts - 1) });
                    }
                    Control2Pts[nCurvePts].X = (float)(PointGetter(m_nPts - 1).X + t * (PointGetter(m_nPts - 2).X - cornerCss.X));
                    Control2Pts[nCurvePts].Y = (float)(PointGetter(m_nPts - 1).Y + t * (PointGetter(m_nPts - 2).Y - cornerCss.Y));
                    nCurvePts++;
                }
                for (int i = 0; i < m_nPts - 1; i++)
                {
                    yield return new PointF { X = PointGetter(i).X, Y = PointGetter(i).Y };
                    yield return new PointF { X = Control2Pts[i * 2 + 0].X, Y = Control2Pts[i * 2 + 0].Y };
                    yield return new PointF { X = Control2Pts[i * 2 + 1].X, Y = Control2Pts[i * 2 + 1].Y };
                }
                yield return new PointF { X = PointGetter(m_nPts - 1).X, Y = PointGetter(m_nPts - 1).Y };
            }
            yield break;
        }

        /// <summary>
        /// Projection of a point onto the line through two points. distance is measured
        /// perpendicular to the infinite line. alongLine is the projection as a fraction of the
        /// segment: 0 at the first point and 1 at the second.
        /// </summary>
        private class SmallestDistanceToLine2Result
        {
            public double distance;
            public double alongLine;
            public bool IsAlongLine()
            {
                // Fractions up to 2^-20 outside [0,1] still count, so projections that fall on an
                // end point apart from rounding are accepted.
                const double epsilon = 1.0 / (1024 * 1024);
                return -epsilon <= alongLine && alongLine <= 1 + epsilon;
            }
        }

        /// <summary>
        /// Returns null when the points are under 1e-8 apart, since they give no direction.
        /// Example: the segment (0,0)–(10,0) and the test point (5,3) give alongLine 0.5 and
        /// distance 3.
        /// </summary>
        private static SmallestDistanceToLine2Result GetSmallestDistanceToLine2(double pt1x, double pt1y, double pt2x, double pt2y, double testX, double testY)
        {
            double GetHypot(double dx, double dy)
            {
                return Math.Sqrt(dx * dx + dy * dy);
            }
            var dirx = pt2x - pt1x;
            var diry = pt2y - pt1y;

            var dirMag = GetHypot(dirx, diry);
            if (dirMag < 0.00000001)
            {
                return null;
            }
            var result = new SmallestDistanceToLine2Result();
            dirx /= dirMag;
            diry /= dirMag;
            var dx = testX - pt1x;
            var dy = testY - pt1y;
            var along = dx * dirx + dy * diry;
            // along is already in length units after normalising, so dividing by the length again
            // gives a fraction of the segment.
            result.alongLine = (along / dirMag);
            // The cross product with the unit direction gives the perpendicular distance.
            result.distance = Math.Abs(dx * diry - dy * dirx);
            return result;
        }

        /// <summary>
        /// Compares coordinates per axis with a 1e-10 tolerance.
        /// </summary>
        private static bool PointFEqual(PointF p0, PointF p1)
        {
            if (Math.Abs(p0.X - p1.X) < 1e-10 && Math.Abs(p0.Y - p1.Y) < 1e-10)
            {
                return true;
            }
            return false;
        }

        /// <param name="pt0">Start point for Bezier</param>
        /// <param name="pt1">First control</param>
        /// <param name="pt2">Second control</param>
        /// <param name="pt3">End point for Bezier</param>
        /// <returns>True if the points are Within 1 pixel of being linear</returns>
        public static bool IsStraightLineSection(PointF pt0, PointF pt1, PointF pt2, PointF pt3)
        {
            // Controls sitting on their end points make the cubic a straight segment.
            if (PointFEqual(pt0, pt1) && PointFEqual(pt2, pt3))
            {
                return true;
            }
            // Coinciding ends leave no chord to measure against, so the section is not treated as
            // straight.
            if (PointFEqual(pt0, pt3))
            {
                return false;
            }
            // Each control must project within the chord's span and lie within one unit of its
            // line; a null result means the chord is too short to give a direction.
            foreach (var pt in new[] { pt1, pt2 })
            {
                var result = Maths.GetSmallestDistanceToLine2(pt0.X, pt0.Y, pt3.X, pt3.Y, pt.X, pt.Y);
                if (result == null || result.IsAlongLine() == false || result.distance > 1.0)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsTestPointOnLine(PointF pt1, PointF pt2, PointF ptTest)
        {
            // The box test has no tolerance, so beside a horizontal or vertical segment the test
            // point must match the fixed coordinate exactly. Inside the box, the one-unit
            // tolerance below is measured along an axis, not perpendicular to the line.
            bool isInRange = ptTest.X >= Math.Min(pt1.X, pt2.X) && ptTest.X <= Math.Max(pt1.X, pt2.X) && ptTest.Y >= Math.Min(pt1.Y, pt2.Y) && ptTest.Y <= Math.Max(pt1.Y, pt2.Y);
            if (!isInRange)
            {
                return false;
            }
            // A degenerate segment contains only its own point.
            if (PointFEqual(pt1, pt2))
            {
                if (!PointFEqual(ptTest, pt1))
                {
                    return false;
                }
                return true;
            }
            // For a near-vertical segment, x is computed from the test y instead, avoiding
            // division by the near-zero x difference. The y difference is non-zero here because
            // equal points returned above.
            if (Math.Abs(pt1.X - pt2.X) < 1.0E-10)
            {
                return Math.Abs(pt1.X + (double)(ptTest.Y - pt1.Y) * (double)(pt2.X - pt1.X) / (pt2.Y - pt1.Y) - ptTest.X) <= 1;
            }
            // Otherwise the line's y at the test x is compared with the test y.
            return Math.Abs(pt1.Y + (double)(ptTest.X - pt1.X) * (double)(pt2.Y - pt1.Y) / (pt2.X - pt1.X) - ptTest.Y) <= 1.0;
        }

        /// <summary>
        /// Points flagged 1 by FindCornersOnPixelLine split the line into stretches. The first
        /// pixel is kept with flag 1, and where two flagged pixels are adjacent the second is kept
        /// with flag 1. Each longer stretch, both ends included, goes to
        /// ProcessOneCurvedSection_Hybrid, which appends to the output lists. The last pixel always
        /// closes a stretch. Example: the flags [1,0,0,1,0] send pixels 0–3 as one section and keep
        /// pixel 4.
        /// </summary>
        public static (List<PointI> pixelLine, List<int> scPointTypes) GetVsmCurveControlPointsFromPixelLine(List<PointI> pixelLine, double averageError, double maxError)
        {
            var scPointTypes = new int[pixelLine.Count].ToList();
            // Both lists are passed by ref, so pixelLine may be replaced there; n is read only
            // afterwards.
            BorderTracerAlgorithm.FindCornersOnPixelLine(ref pixelLine, ref scPointTypes, 8, 90, 135);
            var n = pixelLine.Count;
            var startSection = 0;
            var currentRun = 1;
            List<PointI> pixelLineTemp = new List<PointI>();
            var scpointTypesTemp = new List<int>();
            if (n <= 0)
            {
                return (new List<PointI>(), scpointTypesTemp);
            }
            pixelLineTemp.push_back(pixelLine[0]);
            scpointTypesTemp.push_back(1);
            while (startSection < n - 1)
            {
                // Scans to the next index flagged 1, or stops at the last index.
                for (; currentRun < n - 1; currentRun++)
                {
                    if (scPointTypes[currentRun] == 1)
                    {
                        break;
                    }
                }
                if (currentRun - startSection == 1)
                {
                    pixelLineTemp.push_back(pixelLine[currentRun]);
                    scpointTypesTemp.push_back(1);
                    startSection = currentRun;
                    currentRun++;
                }
                else
                {
                    // The range includes both end points, so neighbouring sections share a pixel.
                    int sectionCount = currentRun - startSection + 1;
                    COptimizeControlPoint.ProcessOneCurvedSection_Hybrid(pixelLine.GetRange(startSection, sectionCount), ref pixelLineTemp, ref scpointTypesTemp, averageError, maxError);
                    startSection = currentRun;
                    currentRun++;
                }
            }
            return (pixelLineTemp, scpointTypesTemp);
        }



        public static PointF Lerp(PointF a, PointF b, float n)
        {
            return new PointF { X = a.X * (1 - n) + b.X * n, Y = a.Y * (1 - n) + b.Y * n };
        }
        /// <summary>
        /// A double literal such as 0.33 picks this overload; the result is narrowed to float.
        /// </summary>
        public static PointF Lerp(PointF a, PointF b, double n)
        {
            return new PointF { X = (float)(a.X * (1 - n) + b.X * n), Y = (float)(a.Y * (1 - n) + b.Y * n) };
        }

        /// <summary>
        /// Lagrange basis weight of node nEquation among t[0..2], evaluated at t[3]. With nodes 0,
        /// 0.4 and 0.8 and t[3] = 1, the weights are 0.375, −1.25 and 1.875, which sum to 1.
        /// </summary>
        private static float ComputeFactor(int nEquation, float[] t)
        {
            float num = 1f;
            for (int i = 0; i < 3; i++)
            {
                if (nEquation != i)
                {
                    num *= (t[3] - t[i]) / (t[nEquation] - t[i]);
                }
            }
            return num;
        }
        /// <summary>
        /// Evaluates the quadratic through the three points, placed at parameters 0, 0.4 and 0.8,
        /// at parameter 1. This extrapolates a point beyond the third. Example: (2,0), (1,0) and
        /// (0,0) give (−0.5,0).
        /// </summary>
        private static PointF ThreePointSplToQuadraticBezier(PointF[] ptsThree)
        {
            var time = new[] { 0f, 0.4f, 0.8f, 1f };
            float[] array2 = {
                ComputeFactor(0, time),
                ComputeFactor(1, time),
                ComputeFactor(2, time)
            };
            float num3 = 0f;
            float num4 = 0f;
            for (int j = 0; j < 3; j++)
            {
                num3 += ptsThree[j].X * array2[j];
                num4 += ptsThree[j].Y * array2[j];
            }
            return new PointF(num3, num4);
        }
    }
}
