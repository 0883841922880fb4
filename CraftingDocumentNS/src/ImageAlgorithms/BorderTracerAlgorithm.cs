using System;
using System.Collections.Generic;
using System.Linq;
using CraftingDocumentNS.PointTypes;

namespace CraftingDocumentNS.ImageAlgorithms
{
	/// <summary>
	/// Traces the outlines of the pixels equal to 1 along the pixel edges. The bitmap is row-major:
	/// pixel (x,y) is at x + y*width. Outer outlines run clockwise (y down) and holes the other way.
	/// </summary>
	public class BorderTracerAlgorithm : IBorderTracer
	{
		(string pathCommand, (int x, int y, int onOff)[][] polyPoints, BorderTracerFillRule fillRule)[] IBorderTracer.Convert01BitmapToPathEdges(byte[] bitmap, int width, int height, int leastPointsNeedsForHole)
			=> Convert01BitmapToPathEdges(bitmap, width, height, leastPointsNeedsForHole);

		/// <summary>
		/// One closed outline per result, first and last point equal. maxDepth counts nesting: 1 keeps
		/// only the outermost outlines, 2 adds their holes, and so on.
		/// </summary>
		public (string d, (int x, int y, int onOff)[][] points, BorderTracerFillRule fillRule)[] Convert01BitmapToPathEdges(byte[] bitmap, int width, int height, int maxDepth)
		{
			bool Set(int x, int y) => x >= 0 && y >= 0 && x < width && y < height && bitmap[x + y * width] == 1;
			long Key(int x, int y) => ((long)x << 32) | (uint)y;

			// Directed edges keyed by start vertex, each one with the set pixel on its right.
			var outgoing = new Dictionary<long, List<(int x, int y, int dx, int dy)>>();
			void Add(int x, int y, int dx, int dy)
			{
				if (!outgoing.TryGetValue(Key(x, y), out var l))
					outgoing[Key(x, y)] = l = new List<(int, int, int, int)>(1);
				l.Add((x, y, dx, dy));
			}
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					if (!Set(x, y)) continue;
					if (!Set(x, y - 1)) Add(x, y, 1, 0);
					if (!Set(x + 1, y)) Add(x + 1, y, 0, 1);
					if (!Set(x, y + 1)) Add(x + 1, y + 1, -1, 0);
					if (!Set(x - 1, y)) Add(x, y + 1, 0, -1);
				}

			var loops = new List<List<(int x, int y)>>();
			foreach (var startKey in outgoing.Keys.ToList())
				while (outgoing.TryGetValue(startKey, out var startList))
				{
					var first = startList[0];
					var loop = new List<(int x, int y)>();
					var e = first;
					int prevDx = 0, prevDy = 0;
					while (true)
					{
						var key = Key(e.x, e.y);
						var list = outgoing[key];
						list.Remove(e);
						if (list.Count == 0) outgoing.Remove(key);
						// Only corners are kept.
						if (loop.Count == 0 || e.dx != prevDx || e.dy != prevDy)
							loop.Add((e.x, e.y));
						prevDx = e.dx; prevDy = e.dy;
						int nx = e.x + e.dx, ny = e.y + e.dy;
						var next = outgoing.TryGetValue(Key(nx, ny), out var l) ? l.ToList() : new List<(int x, int y, int dx, int dy)>();
						if (nx == first.x && ny == first.y) next.Add(first);
						// Where two outlines touch at a corner, turn right first so each pixel keeps its own outline.
						var cur = e;
						e = next.OrderBy(n => Turn(cur.dx, cur.dy, n.dx, n.dy)).FirstOrDefault();
						if (next.Count == 0 || e == first)
							break;
					}
					if (loop.Count > 1 && first.dx == prevDx && first.dy == prevDy)
						loop.RemoveAt(0);
					loop.Add(loop[0]);
					loops.Add(loop);
				}

			var result = new List<(string, (int, int, int)[][], BorderTracerFillRule)>();
			foreach (var loop in loops)
			{
				// The centre of the set pixel right of the first edge stands for this outline.
				var (ax, ay) = loop[0]; var (bx, by) = loop[1];
				int dx = Math.Sign(bx - ax), dy = Math.Sign(by - ay);
				double px = ax + 0.5 * dx - 0.5 * dy, py = ay + 0.5 * dy + 0.5 * dx;
				int depth = 1 + loops.Count(o => o != loop && Inside(o, px, py));
				if (depth > maxDepth) continue;
				var d = "M" + string.Join(" L", loop.Take(loop.Count - 1).Select(p => $"{p.x},{p.y}")) + " Z";
				result.Add((d, new[] { loop.Select(p => (p.x, p.y, 1)).ToArray() }, BorderTracerFillRule.EvenOdd));
			}
			return result.ToArray();
		}

		// 0 = right turn, 1 = straight on, 2 = left turn (y down).
		static int Turn(int dx, int dy, int ndx, int ndy) => (ndx == -dy && ndy == dx) ? 0 : (ndx == dx && ndy == dy) ? 1 : 2;

		static bool Inside(List<(int x, int y)> poly, double px, double py)
		{
			bool inside = false;
			for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
			{
				var (xi, yi) = poly[i]; var (xj, yj) = poly[j];
				if ((yi > py) != (yj > py) && px < (double)(xj - xi) * (py - yi) / (yj - yi) + xi)
					inside = !inside;
			}
			return inside;
		}

		/// <summary>
		/// Marks corners of a pixel line with 1 in corners (same length as pixelLine, ends always
		/// corners). A point is a corner when the angle between its neighbours prominentNeighboursDelta
		/// away is at most cornerThresholdMin degrees, or below cornerThresholdMax and the sharpest
		/// within that distance.
		/// </summary>
		public static void FindCornersOnPixelLine(ref List<PointI> pixelLine, ref List<int> corners, int prominentNeighboursDelta, int cornerThresholdMin, int cornerThresholdMax)
		{
			var line = pixelLine;
			int n = line.Count, delta = Math.Max(1, prominentNeighboursDelta);
			double Angle(int i)
			{
				PointI a = line[Math.Max(0, i - delta)], b = line[i], c = line[Math.Min(n - 1, i + delta)];
				double ux = a.x - b.x, uy = a.y - b.y, vx = c.x - b.x, vy = c.y - b.y;
				double len = Math.Sqrt(ux * ux + uy * uy) * Math.Sqrt(vx * vx + vy * vy);
				return len == 0 ? 180 : Math.Acos(Math.Clamp((ux * vx + uy * vy) / len, -1, 1)) * 180 / Math.PI;
			}
			var angles = Enumerable.Range(0, n).Select(Angle).ToArray();
			while (corners.Count < n) corners.Add(0);
			for (int i = 0; i < n; i++)
			{
				bool sharpest = Enumerable.Range(Math.Max(0, i - delta), Math.Min(n, i + delta + 1) - Math.Max(0, i - delta)).All(j => angles[j] >= angles[i]);
				corners[i] = (i == 0 || i == n - 1 || angles[i] <= cornerThresholdMin || (angles[i] < cornerThresholdMax && sharpest)) ? 1 : 0;
			}
		}
	}
}
