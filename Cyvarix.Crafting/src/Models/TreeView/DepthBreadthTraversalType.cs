/*
 * Selects whether a tree walk goes depth-first or breadth-first.
 */
namespace Cyvarix.Crafting.Models.TreeView;

public enum DepthBreadthTraversalType
{
    DepthFirst,
    BreadthFirst
}
