namespace CraftingDocumentNS
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class contains a lot of math help methods.
    /// </summary>
    public static class MathsHelpers
    {
        /// <summary>
        /// processes one single bezier curve1
        /// </summary>
        /// <param name="x1">x1 Val</param>
        /// <param name="y1">y1 Val</param>
        /// <param name="x2">x2 Val</param>
        /// <param name="y2">y2 Val</param>
        /// <param name="x3">x3 Val</param>
        /// <param name="y3">y3 Val</param>
        /// <param name="x4">x4 Val</param>
        /// <param name="y4">y4 Val</param>
        /// <param name="distanceTolerance">distance tolerance</param>
        /// <returns> the list of points</returns>
        private static IEnumerable<(float, float)> SubdivideCubicBezierT(
            float x1,
            float y1,
            float x2,
            float y2,
            float x3,
            float y3,
            float x4,
            float y4,
            float distanceTolerance)
        {
            // An explicit stack stands in for recursion, so deep subdivision cannot overflow the
            // call stack.
            List<Subdivide> todo = new(32);
            todo.Add(new Subdivide(0, x1, y1, x2, y2, x3, y3, x4, y4));

            // The start point is always emitted first, and the end point last after the loop, so
            // the output never has fewer than two points.
            yield return new ValueTuple<float, float>(x1, y1);

            while (todo.Count > 0)
            {
                uint recursionLevel = 0;
                float x12, y12, x23, y23, x34, y34, x123, y123, x234, y234, x1234, y1234, dx, dy, d2, d3;
                // The last entry is popped, so pieces come off in left-to-right order and the
                // emitted midpoints follow the curve.
                Subdivide last = todo.Last();
                x1 = last.xy[0];
                y1 = last.xy[1];
                x2 = last.xy[2];
                y2 = last.xy[3];
                x3 = last.xy[4];
                y3 = last.xy[5];
                x4 = last.xy[6];
                y4 = last.xy[7];
                recursionLevel = (uint)last.level;
                todo.RemoveAt(todo.Count - 1);

                // These six midpoint steps split the cubic at t = 0.5: (x1, y1)..(x1234, y1234) is
                // the left half and (x1234, y1234)..(x4, y4) is the right half.
                x12 = ((float)x1 + (float)x2) / 2;
                y12 = ((float)y1 + (float)y2) / 2;
                x23 = ((float)x2 + (float)x3) / 2;
                y23 = ((float)y2 + (float)y3) / 2;
                x34 = ((float)x3 + x4) / 2;
                y34 = ((float)y3 + (float)y4) / 2;
                x123 = ((float)x12 + x23) / 2;
                y123 = ((float)y12 + y23) / 2;
                x234 = ((float)x23 + (float)x34) / 2;
                y234 = ((float)y23 + (float)y34) / 2;
                x1234 = ((float)x123 + (float)x234) / 2;
                y1234 = ((float)y123 + (float)y234) / 2;
                dx = x4 - (float)x1;
                dy = y4 - (float)y1;
                // d2 and d3 are the distances of the inner control points from the chord, each
                // scaled by the chord length.
                d2 = Math.Abs(((float)x2 - (float)x4) * dy - ((float)y2 - (float)y4) * dx);
                d3 = Math.Abs(((float)x3 - (float)x4) * dy - ((float)y3 - (float)y4) * dx);

                // Comparing the squared sum against tolerance times the squared chord length
                // avoids a square root. Past level 10 the piece is accepted whatever its flatness,
                // which caps the depth. A zero-length chord passes only when d2 + d3 is zero.
                if (recursionLevel > 10 || ((d2 + d3) * (d2 + d3)) <= (distanceTolerance * (dx * dx + dy * dy)))
                {
                    yield return new ValueTuple<float, float>(x1234, y1234);
                }
                else
                {
                    // The right half is pushed first so that the left half is popped next.
                    todo.Add(new Subdivide((int)recursionLevel + 1, x1234, y1234, x234, y234, x34, y34, x4, y4));
                    todo.Add(new Subdivide((int)recursionLevel + 1, x1, y1, x12, y12, x123, y123, x1234, y1234));
                }
            }

            // x4 and y4 still hold the original end point here, because each piece reloads x1..y4
            // only into locals that the last popped piece set.
            yield return new ValueTuple<float, float>(x4, y4);
        }

        /// <summary>
        /// Adapted from blend2d.
        /// Does not include two points which are interpolated from bezier curves, only one point.
        /// </summary>
        /// <param name="precisionValue">Precision Value.</param>
        /// <param name="skipFirstPoint">Weather to skip first point or not.</param>
        /// <param name="x0">Start point.</param>
        /// <param name="y0">Start point.</param>
        /// <param name="x1">Control point 1. </param>
        /// <param name="y1">Control point 1.</param>
        /// <param name="x2">Control point 2.</param>
        /// <param name="y2">Control point 2.</param>
        /// <param name="x3">End point.</param>
        /// <param name="y3">End point.</param>
        /// <returns> a collection of points.</returns>
        public static IEnumerable<(float, float)> SubdivideCubicBezierCurve(
            float precisionValue,
            bool skipFirstPoint,
            float x0,
            float y0,
            float x1,
            float y1,
            float x2,
            float y2,
            float x3,
            float y3)
        => SubdivideCubicBezierT(x0, y0, x1, y1, x2, y2, x3, y3, precisionValue).Skip(skipFirstPoint ? 1 : 0);

        /// <summary>
        /// does the sudivision
        /// </summary>
        public struct Subdivide
        {
            /// <summary>
            /// The recursion level
            /// </summary>
            public int level;

            /// <summary>
            /// The arr of points
            /// </summary>
            public float[] xy;

            /// <summary>
            /// Initializes a new instance of the <see cref="Subdivide"/> struct.
            /// Constructor
            /// </summary>
            /// <param name="level_">level_ </param>
            /// <param name="x1">x1 </param>
            /// <param name="y1">y1 </param>
            /// <param name="x2">x2 </param>
            /// <param name="y2">y2 </param>
            /// <param name="x3">x3 </param>
            /// <param name="y3">y3 </param>
            /// <param name="x4">x4 </param>
            /// <param name="y4">y4 </param>
            public Subdivide(int level_, float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
            {
                this.level = level_;
                this.xy = [x1, y1, x2, y2, x3, y3, x4, y4];
            }
        }
    }
}
