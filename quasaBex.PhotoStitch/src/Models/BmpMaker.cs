namespace quasaBex.PhotoStitch.Models;

/// <summary>
/// Builds a 32-bit BMP in memory, pixel by pixel, and gives it as an image source. BMP rows run
/// bottom-up, so row 0 is the bottom line of the picture.
/// </summary>
public class BmpMaker
{
    private const int HeaderSize = 54;
    private readonly byte[] _buffer;

    public BmpMaker(int width, int height)
    {
        Width = width;
        Height = height;
        _buffer = new byte[HeaderSize + 4 * width * height];
        using var writer = new BinaryWriter(new MemoryStream(_buffer));
        writer.Write("BM"u8.ToArray());
        writer.Write(_buffer.Length);
        writer.Write(0);
        writer.Write(HeaderSize);
        writer.Write(40);
        writer.Write(width);
        writer.Write(height);
        writer.Write((short)1);
        writer.Write((short)32);
        writer.Write(0);
        writer.Write(4 * width * height);
    }

    public int Width { get; }
    public int Height { get; }

    public void SetPixel(int row, int col, Color color)
    {
        int index = HeaderSize + 4 * (row * Width + col);
        _buffer[index] = (byte)(255 * color.Blue);
        _buffer[index + 1] = (byte)(255 * color.Green);
        _buffer[index + 2] = (byte)(255 * color.Red);
        _buffer[index + 3] = (byte)(255 * color.Alpha);
    }

    public ImageSource Generate()
    {
        var bytes = (byte[])_buffer.Clone();
        return ImageSource.FromStream(() => new MemoryStream(bytes));
    }
}
