using System.Text;

namespace Cyvarix.Crafting.ViewModels;

/// <summary>Result codes of the tar reader (as microtar names them).</summary>
public enum MTAR
{
    MTAR_ESUCCESS = 0, MTAR_EFAILURE = -1, MTAR_EOPENFAIL = -2, MTAR_EREADFAIL = -3, MTAR_EWRITEFAIL = -4,
    MTAR_ESEEKFAIL = -5, MTAR_EBADCHKSUM = -6, MTAR_ENULLRECORD = -7, MTAR_ENOTFOUND = -8
}

public struct mtar_header_t
{
    public string name;
    public uint size;
}

/// <summary>
/// Reads a ustar archive from a stream, record by record, in the manner of microtar: read_header reads the
/// header at the current record, find rewinds and looks a file up by name, read_data reads the record's data.
/// </summary>
public class mtar_t
{
    private readonly Stream _stream;
    private readonly long _start;
    private long _pos;

    internal mtar_t(Stream stream) { _stream = stream; _start = stream.Position; }

    public MTAR mtar_rewind() { _pos = 0; return MTAR.MTAR_ESUCCESS; }

    public MTAR mtar_read_header(out mtar_header_t header)
    {
        header = default;
        var raw = new byte[512];
        _stream.Seek(_start + _pos, SeekOrigin.Begin);
        if (_stream.ReadAtLeast(raw, 512, false) < 512) return MTAR.MTAR_EREADFAIL;
        if (raw.All(b => b == 0)) return MTAR.MTAR_ENULLRECORD;
        // The checksum is the byte sum of the header with its own 8 bytes counted as spaces.
        uint sum = 256;
        for (int i = 0; i < 512; i++) if (i < 148 || i >= 156) sum += raw[i];
        if (Octal(raw, 148, 8) != sum) return MTAR.MTAR_EBADCHKSUM;
        header.name = Encoding.ASCII.GetString(raw, 0, 100).TrimEnd('\0');
        header.size = Octal(raw, 124, 12);
        return MTAR.MTAR_ESUCCESS;
    }

    public MTAR mtar_find(string name, out mtar_header_t header)
    {
        mtar_rewind();
        MTAR err;
        while ((err = mtar_read_header(out header)) == MTAR.MTAR_ESUCCESS)
        {
            if (header.name == name) return MTAR.MTAR_ESUCCESS;
            _pos += 512 + (header.size + 511) / 512 * 512;
        }
        return err == MTAR.MTAR_ENULLRECORD ? MTAR.MTAR_ENOTFOUND : err;
    }

    public MTAR mtar_read_data(out byte[] data, uint size)
    {
        data = new byte[size];
        _stream.Seek(_start + _pos + 512, SeekOrigin.Begin);
        return _stream.ReadAtLeast(data, (int)size, false) < size ? MTAR.MTAR_EREADFAIL : MTAR.MTAR_ESUCCESS;
    }

    private static uint Octal(byte[] raw, int offset, int length)
    {
        var text = Encoding.ASCII.GetString(raw, offset, length).Trim('\0', ' ');
        try { return text.Length == 0 ? 0 : Convert.ToUInt32(text, 8); } catch (FormatException) { return uint.MaxValue; }
    }
}

public static class TarHelpers
{
    /// <summary>A reader over the archive that starts at the stream's position; an error for a stream that cannot seek.</summary>
    public static (mtar_t tar, MTAR? error) MakeTarReaderOnStream(Stream stream, bool ownsStream) =>
        stream is { CanRead: true, CanSeek: true } ? (new mtar_t(stream), null) : (null, MTAR.MTAR_EOPENFAIL);
}
