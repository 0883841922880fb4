/*
 * Flattens a cubic Bézier into points by adaptive midpoint subdivision, keeping pending pieces on
 * an explicit stack of Subdivide entries instead of recursing; SubdivideCubicBezierCurve is the
 * public, lazy entry point.
 */
using CraftingDocumentNS.StlExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
namespace CraftingDocumentNS
{
    public static class MathsHelpers
    {
        /// <summary>
        /// One pending curve piece: its depth and its four control points as x,y pairs in xy.
        /// </summary>
        public struct Subdivide
        {
            public Subdivide(int level_, float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
            {
                this.level = level_;
                this.xy = new[] { x1, y1, x2, y2, x3, y3, x4, y4 };
            }
            public int level;
            public float[] xy;
        }

        /// <summary>
        /// Yields the start point, then one point per flat piece in curve order, then the end
        /// point. A flat piece contributes its midpoint, not its end. A piece is flat when the
        /// squared sum of its controls' distances from its chord is at most distanceTolerance, or
        /// when its depth exceeds 10, which caps the count at 2048 pieces.
        /// </summary>
        private static IEnumerable<(float x, float y)> SubdivideCubicBezierT(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, float distanceTolerance)
        {
            var ToProcess = new List<Subdivide>(32);
            ToProcess.Add(new Subdivide(0, x1, y1, x2, y2, x3, y3, x4, y4));
            yield return (x1, y1);

            while (ToProcess.Count > 0)
            {
                var level = 0;
                while (true)
                {
                    var xy = ToProcess.Last();
                    x1 = xy.xy[0];
                    y1 = xy.xy[1];
                    x2 = xy.xy[2];
                    y2 = xy.xy[3];
                    x3 = xy.xy[4];
                    y3 = xy.xy[5];
                    x4 = xy.xy[6];
                    y4 = xy.xy[7];
                    level = xy.level;
                    ToProcess.RemoveAt(ToProcess.Count - 1);
                    var x12 = (x1 + x2) / 2.0f; var x23 = (x2 + x3) / 2.0f; var x34 = (x3 + x4) / 2.0f;
                    var y12 = (y1 + y2) / 2.0f; var y23 = (y2 + y3) / 2.0f; var y34 = (y3 + y4) / 2.0f;
                    var x123 = (x12 + x23) / 2.0f; var x234 = (x23 + x34) / 2.0f;
                    var y123 = (y12 + y23) / 2.0f; var y234 = (y23 + y34) / 2.0f;
                    var midx = (x123 + x234) / 2.0f; var midy = (y123 + y234) / 2.0f;
                    var ddxx = x4 - x1; var ddyy = y4 - y1;
                    // d2 and d3 are each control's distance from the chord times the chord length,
                    // which is why the test multiplies the tolerance by the squared length.
                    var d2 = Math.Abs((x2 - x4) * ddyy - (y2 - y4) * ddxx);
                    var d3 = Math.Abs((x3 - x4) * ddyy - (y3 - y4) * ddxx);
                    // With coinciding end points both sides are zero, so the whole curve is flat
                    // at once and yields only the start, the midpoint and the end.
                    if (level > 10 || (d2 + d3) * (d2 + d3) <= distanceTolerance * (ddxx * ddxx + ddyy * ddyy))
                    {
                        yield return (midx, midy);
                        break;
                    }

                    // The right half is pushed first so the left half is popped next, keeping
                    // output in curve order.
                    ToProcess.Add(new Subdivide(level + 1, midx, midy, x234, y234, x34, y34, x4, y4));
                    ToProcess.Add(new Subdivide(level + 1, x1, y1, x12, y12, x123, y123, midx, midy));
                }
            }
            // x4 and y4 now hold the end of the last piece processed, the rightmost one, which is
            // the curve's own end.
            yield return (x4, y4);
        }
        /// <summary>
        /// skipFirstPoint drops the start point, for example when the caller already holds it as
        /// the previous curve's end.
        /// </summary>
        public static IEnumerable<(float x, float y)> SubdivideCubicBezierCurve(
            float precisionValue,
            bool skipFirstPoint,
            float x0, float y0, float x1, float y1, float x2, float y2, float x3, float y3)
        {
            return SubdivideCubicBezierT(x0, y0, x1, y1, x2, y2, x3, y3, precisionValue).Skip(skipFirstPoint ? 1 : 0);
        }
    }
}
