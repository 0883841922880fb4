/*
 * Finds the elements that stand for the selection at the highest level of the tree. Each walk
 * skips anything with an ancestor already taken. A group is taken as a whole only when its leaves
 * pass the test; otherwise its descendants are tested on their own. Grouping, ungrouping and
 * detaching build on these results.
 */
namespace CraftingDocumentNS;

public partial class CraftingDocument : ICraftingDocument
{
    /// <summary>
    /// A group is taken only if every leaf is selected: with leaves A and B of G selected, G alone
    /// is returned; with only A selected, A is returned. A child is skipped only when an ancestor
    /// was added earlier in the walk.
    /// </summary>
    private IEnumerable<ICraftingDocumentElement> TopMostSelectedElements()
    {
        var topMostElements = new List<ICraftingDocumentElement>();

        foreach (var element in EnumerateFilmstripItems)
        {
            var ancestorAdded = false;
            for (var p = element.Parent; p != null; p = p.Parent)
            {
                if (topMostElements.Contains(p))
                {
                    ancestorAdded = true;
                }
            }

            if (!ancestorAdded)
            {
                if (element.ElementType() == CraftingElementType.group)
                {
                    if (element.GetLeafNodes().All(x => x.IsSelected))
                    {
                        topMostElements.Add(element);
                    }
                }
                else
                {
                    if (element.IsSelected)
                    {
                        topMostElements.Add(element);
                    }
                }
            }
        }

        return topMostElements.Distinct();
    }

    /// <summary>
    /// Same walk, but a group is taken only when none of its leaves is selected.
    /// </summary>
    private IEnumerable<ICraftingDocumentElement> TopMostUnselectedElements()
    {
        var topMostElements = new List<ICraftingDocumentElement>();

        foreach (var element in EnumerateFilmstripItems)
        {
            var ancestorAdded = false;
            for (var p = element.Parent; p != null; p = p.Parent)
            {
                if (topMostElements.Contains(p))
                {
                    ancestorAdded = true;
                }
            }

            if (!ancestorAdded)
            {
                if(element.ElementType() == CraftingElementType.group)
                {
                    if (element.GetLeafNodes().All(x => !x.IsSelected))
                    {
                        topMostElements.Add(element);
                    }
                }
                else
                {
                    if (!element.IsSelected)
                    {
                        topMostElements.Add(element);
                    }
                }
            }
        }

        return topMostElements.Distinct();
    }

    /// <summary>
    /// Lazy, so each enumeration recomputes from the current tree. An element inside a group is
    /// yielded itself; a selected group whose parent is not a group yields its direct children
    /// instead, letting ungrouping dissolve a top-level group.
    /// </summary>
    public IEnumerable<ICraftingDocumentElement> TopMostSelectedElementsInGroups()
    {
        var selected = TopMostSelectedElements();
        foreach (var element in selected)
        {
            if (element.Parent.IsGroupType())
            {
                yield return element;
            }
            else if (element.IsGroupType())
            {
                var group = element as ICraftingDocumentElementWithChildren;
                foreach (var child in group.GetChildList())
                {
                    yield return child;
                }
            }
        }
    }

    /// <summary>
    /// Walks Enumerate; an attached group is taken once any leaf is selected, so one selected piece
    /// brings in the whole attached group, while other groups still need every leaf selected.
    /// </summary>
    public IEnumerable<ICraftingDocumentElement> TopMostAttachedElements()
    {
        var topMostElements = new List<ICraftingDocumentElement>();

        foreach (var element in Enumerate)
        {
            var ancestorAdded = false;
            for (var p = element.Parent; p != null; p = p.Parent)
            {
                if (topMostElements.Contains(p))
                {
                    ancestorAdded = true;
                }
            }

            if (!ancestorAdded)
            {
                if (element.IsGroupType())
                {
                    var leafElements = element.GetLeafNodes();
                    if (element.IsAttachedGroupType())
                    {
                        if (leafElements.Any(x => x.IsSelected))
                        {
                            topMostElements.Add(element);
                        }
                    }
                    else
                    {
                        if (leafElements.All(x => x.IsSelected))
                        {
                            topMostElements.Add(element);
                        }
                    }
                }
                else
                {
                    if (element.IsSelected)
                    {
                        topMostElements.Add(element);
                    }
                }
            }
        }

        return topMostElements.Distinct();
    }
    /// <summary>
    /// Replaces each top-most selected container by its direct children, keeps other elements, and
    /// drops duplicates.
    /// </summary>
    public IEnumerable<ICraftingDocumentElement> FullySelectedGroupElements()
    {
        var topElements = TopMostSelectedElements();
        var selected = new List<ICraftingDocumentElement>();

        foreach (var element in topElements)
        {
            if (element is ICraftingDocumentElementWithChildren group)
            {
                foreach (var child in group.GetChildList())
                {
                    selected.Add(child);
                }
            }
            else
            {
                selected.Add(element);
            }
        }

        return selected.Distinct();
    }
}
