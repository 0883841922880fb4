/*
 * Keeps a list of RGB colours, each stamped with a number that rises on every AddColor call,
 * sorted so the highest stamp comes first. GetMostRecentColors reads from the front of that order.
 * Both public methods take the same lock, so a read never sees the list while it is being changed
 * or sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvarix.Crafting.Services
{
    public class CraftingLastUsedColors : ICraftingLastUsedColors
    {
        System.Threading.Mutex _mutex = new System.Threading.Mutex();
        int _counter = 0;
        /// <summary>
        /// Each entry is r, g, b and its stamp. AddColor keeps one entry per colour, so adding red,
        /// blue, then red again leaves [red 3, blue 2].
        /// </summary>
        List<(byte, byte, byte, int)> _colors = new List<(byte, byte, byte, int)>();

        void Sort()
        {
            _colors.Sort(delegate ((byte, byte, byte, int) a, (byte, byte, byte, int) b)
            {
                if (a.Item4 > b.Item4) return -1;
                if (a.Item4 < b.Item4) return 1;
                return 0;
            });
        }

        public void AddColor((byte r, byte g, byte b) color)
        {
            lock (_mutex)
            {
                int counter = System.Threading.Interlocked.Increment(ref _counter);

                var foundMatch =
                    _colors
                        .Select((rgbc, index) => ((rgbc.Item1, rgbc.Item2, rgbc.Item3), index))
                        .Where(x => x.Item1.Equals(color));

                if (foundMatch.Count() == 1)
                {
                    _colors[foundMatch.First().index] = (color.r, color.g, color.b, counter);
                }
                else
                {
                    _colors.Add((color.r, color.g, color.b, counter));
                }
                Sort();
            }
        }

        /// <summary>
        /// Returns up to n colours, newest first, as an array copied while the lock is held. An n
        /// larger than the count returns every colour.
        /// </summary>
        public IEnumerable<(byte r, byte g, byte b)> GetMostRecentColors(int n)
        {
            lock (_mutex)
            {
                return
                    _colors
                        .Take(n)
                        .Select(x => (x.Item1, x.Item2, x.Item3))
                        .ToArray();
            }
        }
    }
}
