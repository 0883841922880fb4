/*
 * Maps a fabric ID to a string key used for ordering fabrics.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IFabricSorter
    {
        string SortKey(string fabricID);
    }
}
