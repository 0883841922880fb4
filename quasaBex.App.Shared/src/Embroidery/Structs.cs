/*
 * Plain mutable value structs: an integer rectangle and a float point.
 */
namespace quasaBex.App.Shared.Embroidery
{
    public struct RectI
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public struct PointF
    {
        public float x;
        public float y;
    }
}
