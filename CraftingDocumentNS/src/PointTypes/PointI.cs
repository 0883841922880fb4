/*
 * Integer point value type with value equality: two points are equal when both coordinates match.
 * The hash is taken from the same (x, y) pair, so equal points hash alike in dictionaries and
 * sets.
 */
namespace CraftingDocumentNS.PointTypes
{
	public struct PointI
	{
	    private int _x;
	    private int _y;
	    public int x { get => _x; set {_x=value;} }
	    public int y { get => _y; set {_y=value;} }

	    public PointI(int x, int y)
	    {
	        _x = x; _y = y;
	    }

	    public override bool Equals(object obj)
	        => obj is PointI p && Equals(p);

	    public bool Equals(PointI p)
	    {
	        int dy = y - p.y, dx = x - p.x;
	        if (ReferenceEquals(this, p)) return true;
	        if (GetType() != p.GetType()) return false;

	        return dx == 0 && dy == 0;
	    }

	    public override int GetHashCode()
	        => (x, y).GetHashCode();

	    /// <summary>
	    /// These operators route through Equals, so == compares coordinates.
	    /// </summary>
	    public static bool operator ==(PointI lhs, PointI rhs)
	        => lhs.Equals(rhs);

	    public static bool operator !=(PointI lhs, PointI rhs)
	        => !(lhs == rhs);
	}
}
