using System;
using System.Text;
using SkiaSharp;

namespace Cyvarix.Crafting.Services;

/// <summary>
/// Reads a typeface's OpenType 'name' table: the full font name (name id 4, else the family, id 1),
/// the unique font identifier as stored (id 3, used to tell fonts apart) and the sample text (id 19).
/// Windows English records are preferred.
/// </summary>
public static class FontNameTable
{
    public static bool ParseInfoInFontNameTable(this SKTypeface typeface, out (string Name, byte[] SampleName, string SampleText) info)
    {
        info = default;
        byte[] table;
        try
        {
            // Tag packs the four characters big-endian, so "name" becomes 0x6E616D65.
            if (!typeface.TryGetTableData(Tag('n', 'a', 'm', 'e'), out table) || table == null || table.Length < 6)
                return false;
        }
        catch
        {
            return false;
        }
        // Reads a big-endian 16-bit value. Offsets past the end read as 0 instead of throwing.
        int U16(int at) => at + 1 < table.Length ? (table[at] << 8) | table[at + 1] : 0;
        // The header holds the record count at byte 2 and the string storage offset at byte 4.
        // Records of 12 bytes each start at byte 6.
        int count = U16(2), stringOffset = U16(4);
        (int score, string text, byte[] raw) best1 = default, best3 = default, best4 = default, best19 = default;
        for (int i = 0; i < count; i++)
        {
            int r = 6 + i * 12;
            if (r + 12 > table.Length) break;
            int platform = U16(r), encoding = U16(r + 2), language = U16(r + 4), nameId = U16(r + 6), length = U16(r + 8), offset = U16(r + 10);
            int start = stringOffset + offset;
            // Records whose string runs past the table are skipped, as are all name ids other than
            // 1, 3, 4 and 19.
            if (start + length > table.Length || (nameId != 1 && nameId != 3 && nameId != 4 && nameId != 19)) continue;
            var raw = table.AsSpan(start, length).ToArray();
            // Platform 1 strings are decoded as Latin-1, all others as UTF-16 big-endian.
            string text = platform == 1 ? Encoding.Latin1.GetString(raw) : Encoding.BigEndianUnicode.GetString(raw);
            // Windows with language 0x409 scores 3, other Windows or Unicode records score 2,
            // anything else 1. The strict comparison keeps the first record with the highest
            // score.
            int score = platform == 3 && language == 0x409 ? 3 : platform == 3 || platform == 0 ? 2 : 1;
            ref var best = ref nameId == 1 ? ref best1 : ref nameId == 3 ? ref best3 : ref nameId == 4 ? ref best4 : ref best19;
            if (score > best.score) best = (score, text, raw);
        }
        var name = best4.text ?? best1.text;
        if (name == null) return false;
        // Without an id 3 record, the UTF-8 bytes of the name stand in for it.
        info = (name, best3.raw ?? Encoding.UTF8.GetBytes(name), best19.text);
        return true;
    }

    static uint Tag(char a, char b, char c, char d) => ((uint)a << 24) | ((uint)b << 16) | ((uint)c << 8) | d;
}
