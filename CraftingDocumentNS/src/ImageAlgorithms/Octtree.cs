/*
 * Reduces a sequence of packed 0x00RRGGBB pixels to a small palette of averaged colors. Each pixel
 * goes into a leaf node keyed by its color with the low bits of each channel masked off, and the
 * least populated nodes are then folded into coarser parent nodes one bit level up. Process runs
 * the steps in order: Add fills the leaves and _lookup, FoldSmallestNode repeats until the count
 * of not-done nodes reaches the target or no fold is possible, and PrepareLookup turns the
 * remaining nodes into a palette plus a nearest-color mapping. Nodes are only ever appended to
 * _nodes, so indices stay valid and folded nodes remain in the list, marked done.
 */
using System.Diagnostics;

namespace CraftingDocumentNS.ImageAlgorithms;

/// <summary>
/// Converts 3 component RGB images into 1 component images of the same size 
/// and an associated color pallete to be used to convert the pixel values
/// back into eacctly 3 component RGB images. The palette has up to 256 entries. 
/// </summary>
/// <remarks>
/// This is usefull for processing like L*a*b conversions and make other image 
/// processing constructs faster as there is only one value to transform instead 
/// of three. There might be a precision loss and as an indication see 
/// "Advances in Extreme Color Image Compression".
/// </remarks>
public class Octtree
{
    /// <summary>
    /// Maps a masked leaf key to its index in _nodes. Only leaves created by Add are entered here;
    /// parents made during folding are found by scanning _nodes.
    /// </summary>
    private Dictionary<uint, int> _lookup = new Dictionary<uint, int>();

    /// <summary>
    /// Leaf level and its channel mask are fixed at construction; the mask decides which pixels
    /// share a leaf.
    /// </summary>
    private readonly byte _level;
    private readonly uint _mask;
    private List<Node> _nodes = new List<Node>();

    /// <summary>
    /// Accumulates channel sums and a pixel count for one bucket, whose color is sum/count. value
    /// packs the bucket key in bits 0-23, the level in bits 24-27 and the done flag in bit 28.
    /// </summary>
    private class Node
    {
        // 0x   0RRGGBB
        private uint value;

        public uint r;
        public uint g;
        public uint b;
        public uint count;

        public Node? up { get; set; }

        /// <summary>
        /// Channels are extracted by masking, so any bits above 0x00FFFFFF, such as alpha, are
        /// ignored.
        /// </summary>
        public void Add(uint _00rrggbb)
        {
            r += (_00rrggbb & 0x00ff_0000) >> 16;
            g += (_00rrggbb & 0x0000_ff00) >> 8;
            b += (_00rrggbb & 0x0000_00ff);

            count += 1;
        }

        public void Add(Node node)
        {
            r += node.r;
            g += node.g;
            b += node.b;

            count += node.count;
        }

        /// <summary>
        /// Gives the key and level one step coarser. A level-1 node maps to the level-0 root with
        /// key 0, because MaskForLevel rejects level 0. On a level-0 node, Level - 1 wraps to 255,
        /// so callers only use this for levels above 0.
        /// </summary>
        public (uint, byte) Parent
        {
            get
            {
                byte parentLevel = (byte)(Level - 1);

                if (parentLevel == 0)
                    return (0, parentLevel);

                uint mask = MaskForLevel(parentLevel);

                return (this.value & mask, parentLevel);
            }
        }

        /// <summary>
        /// Rewrites key and level but keeps the done flag, which the assignment below would
        /// otherwise clear. For example, level 4 with 0x00ABCDEF stores key 0x00A0C0E0.
        /// </summary>
        public void SetValue(uint _00rrggbb, byte level)
        {
            bool isDone = this.Done;

            uint mask = level == 0 ? 0 : MaskForLevel(level);

            this.value = (_00rrggbb & mask) + ((uint)level << 24);

            MarkDone(isDone);
        }


        public byte Level => (byte)((this.value >> (6 * 4)) & 0x00_0000_0f);

        public uint _00RRGGBB => this.value & 0x00FF_FFFF;

        public bool Done => (this.value >> (7 * 4)) == 1;

        public void MarkDone(bool done)
        {
            if (done)
                this.value |= FLAG_DONE;
            else
                this.value &= FLAG_NOT_DONE;
        }

        /// <summary>
        /// Bit 28 sits just above the four level bits; FLAG_NOT_DONE is its complement within 32
        /// bits.
        /// </summary>
        const uint FLAG_DONE = 0x0000_0000_1000_0000;
        const uint FLAG_NOT_DONE = 0x0000_0000_EFFF_FFFF;
    }

    /// <param name="take">number of nodes to remove from folding down</param>
    /// <returns>true if folding could proceed</returns>
    public bool FoldSmallestNode(int take)
    {
        // Candidates are the not-done, non-root nodes with the lowest counts. A take of zero or
        // less yields none, so the method returns false; this is how Process stops when the node
        // count is already at or below the target.
        var smallests = _nodes
            .Select((x, ix) => (x, ix))
            .Where(x => !x.x.Done)
            .Where(x => x.x.Level > 0)
            .OrderBy(x => x.x.count)
            .Take(take)
            .ToArray();

        if (!smallests.Any())
        {
            return false;
        }

        // Only nodes tied with the smallest count are folded in this call, so take caps the batch
        // but rarely fills it. For example, counts 3, 3 and 7 with take 3 fold just the two nodes
        // of count 3.
        smallests = smallests.Where(x => x.x.count == smallests[0].x.count).ToArray();

        bool folded = false;
        foreach (var smallest in smallests)
        {
            // Node is a class, so smallest.x and _nodes[ix] are the same object. Marking it done
            // removes it from all later counts and candidate searches.
            _nodes[smallest.ix].MarkDone(true);

            // Looks for a live node already holding the parent key at the parent level. A sibling
            // folded later in this same loop finds the parent created for an earlier one.
            var matchParent = _nodes
                .Select((x, ix) => (x, ix))
                .Where(x => !x.x.Done)
                .Where(x => x.x._00RRGGBB == smallest.x.Parent.Item1 && x.x.Level == smallest.x.Parent.Item2);

            if (matchParent.Any())
            {
                var first = matchParent.First();
                var node = _nodes[first.ix];

                node.Add(smallest.x);
                smallest.x.up = node;

                folded = true;
            }
            else
            {
                // When no parent exists yet, a new node takes over the child's sums. The not-done
                // count is then unchanged by this fold; only merges into an existing parent shrink
                // it.
                Node node = new Node { r = 0, g = 0, b = 0, count = 0 };

                node.SetValue(smallest.x.Parent.Item1, smallest.x.Parent.Item2);

                node.Add(smallest.x);

                _nodes.Add(node);
                smallest.x.up = node;

                folded = true;
            }
        }

        return folded;
    }

    /// <summary>
    /// For each input pixel, returns the packed color of its nearest palette entry (not a palette
    /// index), together with the palette. The input is enumerated twice, by Add and by the final
    /// Select, so it must yield the same sequence both times.
    /// </summary>
    public static (IEnumerable<int> pixelsOut, IEnumerable<int> palette) Process(IEnumerable<int> pixelsIn_00rrggbb, int targetCount, byte level = 4)
    {
        var sw = new Stopwatch();
        sw.Start();

        Octtree tree = new Octtree(level);
        tree.Add(pixelsIn_00rrggbb);

        int[] palette;

        // Caps the fold iterations, since folds that create a new parent do not lower the node
        // count.
        int safetyCount = 5000;
        for (int i = 0; i < safetyCount; i++)
        {
            int count = tree.CountNotDoneNodes;

            if (count == targetCount)
                break;

            if (!tree.FoldSmallestNode(count - targetCount))
                break;
        }

        var lu = tree.PrepareLookup();

        int[] pixelsOut = pixelsIn_00rrggbb.Select(x => lu.lut(x)).ToArray();
        palette = lu.palette.ToArray();

        var res = (pixelsOut.AsEnumerable(), palette.AsEnumerable());

        sw.Stop();

        return res;
    }

    /// <summary>
    /// Writes one line per live node: done flag, level, hex key, averaged channels and count.
    /// </summary>
    public void DumpNotDoneNodesToFile(string path)
    {
        using var sw = File.CreateText(path);
        foreach (var node in _nodes.Where(x => !x.Done))
        {
            sw.WriteLine("rgb = " + Dump(node));
        }
    }

    /// <summary>
    /// Each palette color is a node's rounded average, (sum + count/2) / count; for example, an r
    /// sum of 500 over 3 pixels gives 501 / 3 = 167. Count is never zero, because every node
    /// receives a pixel or a child as it is created. Sorting by packed value fixes the palette
    /// order.
    /// </summary>
    private (Func<int, int> lut, int[] palette) PrepareLookup()
    {
        var ordered = _nodes.Where(x => !x.Done).Select(x => new _0RGB
        { r = (byte)((x.r + (x.count / 2)) / x.count), g = (byte)((x.g + (x.count / 2)) / x.count), b = (byte)((x.b + (x.count / 2)) / x.count) })
            .OrderBy(x => x.To00RRGGBB());

        return (MakeLookupFn(ordered.ToArray()), ordered.Select(x => x.r * 256 * 256 + x.g * 256 + x.b).ToArray());
    }

    private struct _0RGB
    {
        public byte r;
        public byte g;
        public byte b;

        public int To00RRGGBB() => r * 256 * 256 + g * 256 + b;
    }

    /// <summary>
    /// Squared Euclidean distance in RGB, with no square root since only the ordering matters. For
    /// example, (10,20,30) against (13,24,30) gives 9 + 16 + 0 = 25.
    /// </summary>
    private static int Distance(_0RGB _00rrggbb1, int _00rrggbb2)
    {
        int r1 = _00rrggbb1.r;
        int g1 = _00rrggbb1.g;
        int b1 = _00rrggbb1.b;
        int r2 = (_00rrggbb2 >> 16) & 0xFF;
        int g2 = (_00rrggbb2 >> 8) & 0xFF;
        int b2 = (_00rrggbb2) & 0xFF;
        int distance = (r1 - r2) * (r1 - r2) + (g1 - g2) * (g1 - g2) + (b1 - b2) * (b1 - b2);
        return distance;
    }

    /// <summary>
    /// The returned function keeps its own state. last holds the previous input and its match, for
    /// runs of equal pixels, and c2c remembers every color already resolved. A miss scans the whole
    /// palette; OrderBy is stable, so on equal distances the earlier palette entry wins.
    /// </summary>
    private static Func<int, int> MakeLookupFn(_0RGB[] palette_00rrggbb)
    {
        // Access a cache of the last evaluated color. Works well when pixels are RLE encoded
        object? last = null;
        Dictionary<int, _0RGB> c2c = new();

        return (int color) =>
        {
            if (last != null)
            {
                var tuple = last as Tuple<int, _0RGB>;

                if (tuple.Item1 == color)
                {
                    return tuple.Item2.To00RRGGBB();
                }
            }

            if (c2c.TryGetValue(color, out _0RGB f2))
            {
                last = new Tuple<int, _0RGB>(color, f2);
                return f2.To00RRGGBB();
            }

            var rr = palette_00rrggbb.Select(
                    x => (_00rrggbb: x, distance: Distance(x, color))
                ).OrderBy(x => x.distance).First();

            c2c.Add(color, rr._00rrggbb);
            last = new Tuple<int, _0RGB>(color, rr._00rrggbb);

            return rr._00rrggbb.To00RRGGBB();
        };
    }

    /// <param name="level">Level in [1,8]</param>
    public Octtree(byte level = 5)
    {
        // MaskForLevel throws for levels outside [1,8], so an invalid level fails here.
        _nodes.Capacity = 1024;

        _level = level;
        _mask = MaskForLevel(_level);
    }

    /// <summary>
    /// level is 1,2,3,4,5,6,7,8 which gives - 3, 2, 1, 0 bits
    /// </summary>
    public static uint MaskForLevel(byte level)
    {
        // Walks one bit through all three channels at once, clearing one more low bit per channel
        // for each level below 8. Level 8 keeps 0x00FFFFFF, level 7 gives 0x00FEFEFE, and level 5
        // gives 0x00F8F8F8. Level 0 and levels above 8 never reach the return within eight steps,
        // so they end at the throw.
        uint mask = 0x00FFFFFF;
        uint bit = 0x00010101;

        const int maxLevel = 8;

        int currentLevel = level;

        for (int i = 0; i < maxLevel; i++)
        {
            if (currentLevel == maxLevel)
                return mask;

            mask &= ~bit;
            bit <<= 1;
            currentLevel++;
        }

        throw new IndexOutOfRangeException($"level ({level}) was not in [1,8]");
    }

    private void Add(int index, int _00rrggbb)
    {
        this._nodes[index].Add((uint)_00rrggbb);
    }

    public void SortByPosition()
    {

    }

    /// <summary>
    /// Consecutive equal pixels reuse the previous node index with no masking or dictionary lookup.
    /// Any other pixel is masked to its leaf key and added to the existing leaf, or to a new one
    /// registered in _lookup.
    /// </summary>
    public void Add(IEnumerable<int> _00rrggbbs)
    {
        (int inital, int index)? last = null;

        foreach (var _00rrggbb in _00rrggbbs)
        {
            if (last.HasValue)
            {
                if (last.Value.inital == _00rrggbb)
                {
                    Add(last.Value.index, _00rrggbb);
                    continue;
                }
            }

            uint key = (uint)_00rrggbb & _mask;

            if (_lookup.TryGetValue(key, out int index))
            {
                Add(index, _00rrggbb);
                last = (_00rrggbb, index);
            }
            else
            {
                Node node = new Node { r = 0, g = 0, b = 0, count = 0 };

                node.SetValue(key, this._level);
                _nodes.Add(node);

                var i = _nodes.Count - 1;
                Add(i, _00rrggbb);

                _lookup.Add(key, i);

                last = (_00rrggbb, i);
            }
        }
    }

    public int CountNotDoneNodes => _nodes.Count(x => !x.Done);

    /// <summary>
    /// Averages here are truncated, not rounded as in PrepareLookup, so a dumped channel can differ
    /// by one from its palette entry.
    /// </summary>
    private static string Dump(Node n)
    {
        int R() => (int)(n.r / n.count);
        int G() => (int)(n.g / n.count);
        int B() => (int)(n.b / n.count);
        string C() => $"{n.count,8:D}";

        return $"{(n.Done ? 1 : 0),1:D} {n.Level,1:D} {n._00RRGGBB,6:X} {R(),3:D}, {G(),3:D}, {B(),3:D} " +
            $"|{C()}|";
    }
}
