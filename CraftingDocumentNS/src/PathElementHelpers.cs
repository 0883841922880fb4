using SkiaSharp;

namespace CraftingDocumentNS
{
    internal static class PathElementHelpers
    {
        /// <summary>
        /// Trims the path data; returns null when it is empty, does not parse, or draws nothing.
        /// </summary>
        internal static string CleanupSvgPathDataOrReject(string svgPathData)
        {
            var d = svgPathData?.Trim();
            if (string.IsNullOrEmpty(d))
                return null;
            using var path = SKPath.ParseSvgPathData(d);
            return path == null || path.IsEmpty ? null : d;
        }
    }
}
