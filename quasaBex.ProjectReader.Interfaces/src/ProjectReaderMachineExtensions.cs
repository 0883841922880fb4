/*
 * Converts between a machine's code and its ID using GetMachineCodeIDPairs. A lookup succeeds only
 * when exactly one pair matches.
 */
using System.Linq;

namespace quasaBex.ProjectReader.Interfaces;

public static class ProjectReaderMachineExtensions
{
    /// <summary>
    /// No match or several matches gives null. For example, pairs ("A","1") and ("B","1") searched
    /// with ID "1" give two matches and so return null.
    /// </summary>
    public static string? MachineCodeFromID(this IProjectReaderMachines machines, string machineID)
    {
        // The null-conditional means a pair whose ID is null never matches.
        IEnumerable<(string, string)> codeIDPairs = machines.GetMachineCodeIDPairs().Where(x => x.Item2?.Equals(machineID) ?? false);
        // Count and First each enumerate the filtered sequence.
        if(codeIDPairs.Count() != 1)
            return null;
        return codeIDPairs.First().Item1;
    }
    /// <summary>
    /// Mirrors MachineCodeFromID: it matches on code and returns the ID when exactly one pair
    /// matches.
    /// </summary>
    public static string? MachineIDFromCode(this IProjectReaderMachines machines, string machineCode)
    {
        IEnumerable<(string, string)> codeIDPairs = machines.GetMachineCodeIDPairs().Where(x => x.Item1?.Equals(machineCode) ?? false);
        if(codeIDPairs.Count() != 1)
            return null;
        return codeIDPairs.First().Item2;
    }
}
