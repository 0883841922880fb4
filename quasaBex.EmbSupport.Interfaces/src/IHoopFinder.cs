/*
 * Declares an async call that maps an image file path to an array of points.
 */
using System.Threading.Tasks;

using Point = Microsoft.Maui.Graphics.Point;

namespace quasaBex.EmbSupport.Interfaces
{
    public interface IHoopFinder
    {
        public Task<Point[]> FindHoopAsync(string imagePath);
    }
}
