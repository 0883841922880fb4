/*
 * Mutable float point value type whose + operator adds the components, so (1,2) + (3,4) gives
 * (4,6).
 */
namespace CraftingDocumentNS.PointTypes
{
	public struct PointF
	{
	    private float _x;
	    private float _y;
	    public float X { get => _x; set {_x=value;} }
	    public float Y { get => _y; set {_y=value;} }

	    public PointF(float x, float y)
	    {
	        _x = x; _y = y;
	    }

	    public static PointF operator +(PointF left, PointF right)
	    {
	        return new PointF(left.X + right.X, left.Y + right.Y);
	    }

	}

}
