/*
 * Keeps weak references to objects grouped by a context string, so a caller can later print which
 * of them are still reachable without keeping them alive. TrackObjectLifetime registers an object
 * and gives it a running index. It returns an (instance, context) tuple, which the DumpStillAlive
 * extension accepts for chained calls. The static Dump method prints managed heap size separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

public class MemoryStats
{
    private Mutex _mutex = new Mutex();
    private List<(string, WeakReference, string)> _zombies = new List<(string, WeakReference, string)>(); // controlled memory leak for tracing purposes
    private Dictionary<WeakReference, int> _objIndexLookup = new Dictionary<WeakReference, int>(); // for tracking tracing output
    private static int _dumpCount = 0;
    private int _objIndex;

    private IEnumerable<(WeakReference, string)> MyContexts(string context) => _zombies.Where(x => x.Item1?.Equals(context) ?? false).Select(x => (x.Item2, x.Item3));

    public static MemoryStats Instance { get; private set; }
    static MemoryStats() => Instance = new MemoryStats();

    public (MemoryStats, string) TrackObjectLifetime(string context, object obj, string name = "")
    {
        lock (_mutex)
        {
            // An object is added only once per context; collected entries have a null Target, so
            // they never match a live object.
            if (!_zombies.Where(zb => (zb.Item1?.Equals(context) ?? false) && (zb.Item2.Target == obj)).Any())
            {
                var wr = new WeakReference(obj);
                _zombies.Add((context, wr, name));
                // Indices start at 1 and keep rising across all contexts, so each tracked object
                // gets a distinct number.
                var curMax = Interlocked.Increment(ref _objIndex);
                _objIndexLookup[wr] = curMax;
            }
        }
        return (this, context);
    }

    public void DumpStillAlive(string context)
    {
        void Dump(string s) => Console.WriteLine(s);

        int alive = MyContexts(context).Where(x => x.Item1.IsAlive).Count();
        int dead = MyContexts(context).Where(x => !x.Item1.IsAlive).Count();
        Dump($"--- DumpStillAlive ({context})");
        Dump($"Tracked objects still alive - {alive} of {alive + dead}");

        var sb = new StringBuilder();
        foreach (var g in MyContexts(context).Where(x => x.Item1.IsAlive))
        {
            var tag = !string.IsNullOrEmpty(g.Item2) ? $"{g.Item1.Target.GetType().Name} {g.Item2}" : $"{g.Item1.Target.GetType().Name ?? ""}";
            // Each entry prints as "Type name|index; ", which lets a live object be matched to its
            // registration.
            sb.Append($"{tag}|{_objIndexLookup[g.Item1]}; ");
        }
        Dump($"IsAlive - " + sb.ToString());
        Dump($"--- ~DumpStillAlive ---");
    }

    public static void Dump()
    {
        // Truncates to one decimal place, e.g. 5,000,000 bytes gives 4.768, then 47, then 4.7.
        var nMB = (int)(GC.GetTotalMemory(false) / 1048576.0 * 10) / 10.0;
        var number = Interlocked.Increment(ref _dumpCount);
        Console.WriteLine($"Mem {number} = {nMB}MB");
    }
}

public static class MemoryStatsExt
{
    /// <summary>
    /// Hands back the same tuple so further calls can be chained.
    /// </summary>
    public static (MemoryStats, string) DumpStillAlive(this (MemoryStats, string) obj)
    {
        obj.Item1.DumpStillAlive(obj.Item2);
        return obj;
    }
}
