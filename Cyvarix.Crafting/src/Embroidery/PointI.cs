/*
 * Holds an integer x,y point with coordinate-wise equality; it is marked Obsolete, so every use
 * raises a warning.
 */
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Embroidery
{
    [Obsolete("PointI is now available in a common location - please use quasaBex.App.Shared.Embroidery.PointI instead.")]
	public struct PointI
	{
        public int x, y;
        public bool Equals(PointI rhs)
        {
            return (x == rhs.x) && (y == rhs.y);
        }
    }
}
