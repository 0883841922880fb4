/*
 * Stores a width-by-height grid of on/off cells, one byte per cell in row-major order, reachable
 * only through the IQRBitMatrix interface.
 */
namespace Cyvarix.Crafting.Services
{
    public class QRBitMatrix : IQRBitMatrix
    {
        private readonly int _width;
        private readonly int _height;
        private readonly byte[] _data;

        public QRBitMatrix(int width, int height)
        {
            _width = width;
            _height = height;
            _data = new byte[width * height];
        }

        bool IQRBitMatrix.this[int x, int y]
        {
            // Cell (x, y) is stored at y * width + x; with width 21, cell (3, 2) is byte 45.
            get => _data[y * _width + x] != 0;
            set => _data[y * _width + x] = (byte)(value ? 1 : 0);
        }

        int IQRBitMatrix.Width => _width;

        int IQRBitMatrix.Height => _height;
    }
}
