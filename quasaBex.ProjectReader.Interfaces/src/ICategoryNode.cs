/*
 * Represents a category in the tree, with its project count and the projects it holds, filtered by
 * an optional fabric.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface ICategoryNode
    {
        string CategoryID { get; }
        bool ContainsProjects { get; }
        int TotalProjectCount { get; }
        IEnumerable<IProject> GetFilteredProjects(string? fabricOrNull);
    }
}
