/*
 * A grid of Width by Height bits, read and written by x and y.
 */
namespace Cyvarix.Crafting.Services;

public interface IQRBitMatrix
{
    public int Width { get; }
    public int Height { get; }
    bool this[int x, int y] { get; set; }
}
