/*
 * Groups, ungroups, detaches and renames groups in the element tree. To group, an empty
 * GroupElement is inserted at one element's position, and elements are moved into it. Each moved
 * element's world matrix is re-expressed in the new parent's space so its placement holds.
 * UngroupElement does the reverse: it moves an element to just after its group in the grandparent.
 * Actions that change the tree then call RootElement.VerifyParents and then CleanupEmptyGroups.
 */
namespace CraftingDocumentNS;

public partial class CraftingDocument : ICraftingDocument
{
    /// <summary>
    /// True only when at least two top-most elements are selected; no selection or a single
    /// element, group or not, gives false.
    /// </summary>
    public bool CanGroup()
    {
        var topMostElements = TopMostSelectedElements();

        if (topMostElements.Count() < 1)
        {
            return false;
        }

        var firstTopMostElement = topMostElements.First();

        if (firstTopMostElement == null)
        {
            return false;
        }

        if (topMostElements.Count() == 1 &&
            firstTopMostElement.ElementType() == CraftingElementType.group)
        {
            return false;
        }

        return topMostElements.Count() > 1;
    }

    /// <summary>
    /// Wraps one element in a new GroupElement that takes the element's slot in its parent, then
    /// moves the element inside at index 0. Returns null with the tree unchanged when the parent is
    /// not a container. ApplyMultiply uses it for a temporary group around each element.
    /// </summary>
    private ICraftingDocumentElement GroupElement(ICraftingDocumentElement element)
    {
        ICraftingDocumentElement groupElement = null;
        ICraftingDocumentElement parent = element.Parent;

        if (parent is ICraftingDocumentElementWithChildren elementToGroup)
        {
            groupElement = new GroupElement();
            var index = elementToGroup.GetChildList().IndexOf(element);
            elementToGroup.GetChildList().Insert(index, groupElement);
            groupElement.Parent = parent;
        }

        if (groupElement == null)
        {
            return null;
        }

        if (groupElement is not ICraftingDocumentElementWithChildren groupWithChildren)
        {
            return null;
        }

        // The world matrix is read before the move; post-concatenating the inverse of the group's
        // world matrix expresses it relative to the group, keeping the element's placement on the
        // canvas.
        var totalMatrixSk = element.GetTotalMatrix();

        (parent as ICraftingDocumentElementWithChildren).GetChildList().Remove(element);
        groupWithChildren.GetChildList().Insert(0, element);
        element.Parent = groupElement;

        var newMatrix = totalMatrixSk.PostConcat(groupElement.GetTotalMatrix().Invert());
        element.Transform = CraftingMatrix.FromSKMatrix(newMatrix);

        this.RootElement.VerifyParents();

        return groupElement;
    }

    /// <summary>
    /// Moves every element of selection into newGroup, re-expressing transforms as GroupElement
    /// does. Returns false if newGroup is not a container or selection is empty.
    /// </summary>
    private bool GroupElements(ICraftingDocumentElement newGroup, IEnumerable<ICraftingDocumentElement> selection)
    {
        var group = newGroup as ICraftingDocumentElementWithChildren;
        if (group == null)
        {
            return false;
        }

        var changed = false;
        // Reverse order with insertion at index 0 keeps selection order: for [A, B, C], C goes in,
        // then B before it, then A, giving [A, B, C].
        foreach (var element in selection.Reverse())
        {
            var parent = element.Parent;
            var totalMatrixSk = element.GetTotalMatrix();
            (parent as ICraftingDocumentElementWithChildren).GetChildList().Remove(element);
            group.GetChildList().Insert(0, element);
            element.Parent = newGroup;
            var newMatrix = totalMatrixSk.PostConcat(newGroup.GetTotalMatrix().Invert());
            element.Transform = CraftingMatrix.FromSKMatrix(newMatrix);
            changed = true;
        }

        // Any locked element locks all moved elements and everything enumerated under moved
        // groups; otherwise only the moved elements themselves are unlocked, not their
        // descendants.
        if (selection.Any(x => x.IsDisableResize))
        {
            selection.ToList().ForEach(i =>
            {
                if (i.IsGroupType())
                {
                    i.Enumerate().ToList().ForEach(a => a.IsDisableResize = true);
                }
                i.IsDisableResize = true;
            });
        }
        else
        {
            selection.ToList().ForEach(i =>
            {
                i.IsDisableResize = false;
            });
        }

        return changed;
    }

    /// <summary>
    /// Inserts the new group, with IsAttached set from attach, where the first element with a
    /// container parent sits; elements from other parents are pulled into it too. Unlike CanGroup,
    /// one selected element is enough.
    /// </summary>
    public bool Group(bool attach)
    {
        var elementsToGroup = TopMostSelectedElements();
        var count = elementsToGroup.Count();
        if (count == 0)
        {
            return false;
        }

        ICraftingDocumentElement newGroup = null;

        foreach (var element in elementsToGroup)
        {
            ICraftingDocumentElement parent = element.Parent;
            if (parent is ICraftingDocumentElementWithChildren elementToGroup)
            {
                newGroup = new GroupElement { IsAttached = attach };
                var index = elementToGroup.GetChildList().IndexOf(element);
                elementToGroup.GetChildList().Insert(index, newGroup);
                newGroup.Parent = parent;
                break;
            }
        }

        if (newGroup == null)
        {
            return false;
        }

        if (!GroupElements(newGroup, elementsToGroup))
        {
            return false;
        }

        this.RootElement.VerifyParents();

        CleanupEmptyGroups();

        return true;
    }

    /// <summary>
    /// True when at least one distinct group parent of the top-most selected elements in groups is
    /// not attached; false when all are attached.
    /// </summary>
    public bool CanUngroup()
    {
        var parents = TopMostSelectedElementsInGroups()
            .Select(x => x.Parent)
            .Where(x => x.ElementType() == CraftingElementType.group)
            .Distinct();

        if (parents.Count() == 0)
        {
            return false;
        }

        if (parents.Select(x => x as GroupElement).Where(x => x.IsAttached).Count() == parents.Count())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves element to the slot right after its group in the grandparent, with its transform
    /// relative to the grandparent. Returns false if the parent is not a group or the grandparent
    /// is not a container. Callers verify parents and clean up afterwards.
    /// </summary>
    private bool UngroupElement(ICraftingDocumentElement element)
    {
        ICraftingDocumentElement groupElement = element.Parent;
        if (!groupElement.IsGroupType())
        {
            return false;
        }

        var parent = groupElement.Parent;
        if (parent is not ICraftingDocumentElementWithChildren parentWithChildren)
        {
            return false;
        }

        var totalMatrixSk = element.GetTotalMatrix();

        (groupElement as ICraftingDocumentElementWithChildren).GetChildList().Remove(element);

        var index = parentWithChildren.GetChildList().IndexOf(groupElement);
        parentWithChildren.GetChildList().Insert(index + 1, element);

        element.Parent = parent;
        var newMatrix = totalMatrixSk.PostConcat(parent.GetTotalMatrix().Invert());
        element.Transform = CraftingMatrix.FromSKMatrix(newMatrix);

        return true;
    }

    public bool Ungroup()
    {
        var changed = false;
        var selection = TopMostSelectedElementsInGroups();
        if (selection.Count() == 0)
        {
            return changed;
        }

        // Each element goes just after its old group, so reverse order keeps the original order:
        // for G holding [A, B], B gives [G, B], then A gives [G, A, B]. No IsAttached check is
        // made here.
        foreach (var element in selection.Reverse())
        {
            if (UngroupElement(element))
            {
                changed = true;
            }
        }

        if (changed)
        {
            this.RootElement.VerifyParents();

            CleanupEmptyGroups();
        }

        return changed;
    }

    public bool CanDetach()
    {
        var parents = TopMostSelectedElementsInGroups()
            .Select(x => x.Parent)
            .Where(x => x.ElementType() == CraftingElementType.group)
            .Distinct();

        if (parents.Count() == 0)
        {
            return false;
        }

        if (parents.Select(x => x as GroupElement).Where(x => x.IsAttached).Count() == 0)
        {
            return false;
        }

        return true;
    }

    public bool Detach()
    {
        var selection = TopMostSelectedElementsInGroups();
        if (selection.Count() == 0)
        {
            return false;
        }

        var result = false;

        // Only elements whose direct parent container is attached are moved out; false means none
        // moved.
        foreach (var element in selection.Reverse())
        {
            if (element.Parent is ICraftingDocumentElementWithChildren parent)
            {
                if(parent.IsAttached)
                {
                    if (UngroupElement(element))
                    {
                        result = true;
                    }
                }
            }
        }

        if (!result)
        {
            return false;
        }


        this.RootElement.VerifyParents();

        CleanupEmptyGroups();

        return true;
    }

    /// <summary>
    /// Renames a group when the selection is exactly that group: either the parent of the first
    /// selected non-container counts as selected and the selection holds it plus its children (4
    /// entries for 3 children), or a single group with an unselected parent is selected and nothing
    /// else remains once everything it enumerates is removed. An unchanged name returns false.
    /// </summary>
    public bool RenameSingleTopMostGroup(string newName)
    {
        var element = Elements.Where(e => e.IsSelected && e as ICraftingDocumentElementWithChildren == null).FirstOrDefault();

        if (element == null)
        {
            return false;
        }

        SelectedOrGroupSelectedHelper? selHelper = new SelectedOrGroupSelectedHelper();
        if (selHelper.IsSelectedOrGroupSelected(element.Parent))
        {
            var parentGroup = element.Parent as GroupElement;
            if (SelectedObjectsAndGroups.Count() == 1 + parentGroup.GetChildList().Count())
            {
                if (newName == parentGroup.Name)
                {
                    return false;
                }
                parentGroup.Name = newName;
                return true;
            }
        }

        var topGroups = SelectedObjectsAndGroups
            .Where(e => e.IsGroupType() && selHelper?.IsSelectedOrGroupSelected(e.Parent) == false);
        if (topGroups.Count() == 1)
        {
            var group = topGroups.First();
            var remaining = SelectedObjectsAndGroups.ToList();
            foreach (var g in new[] { group })
            {
                foreach (var e in g.Enumerate())
                {
                    remaining.Remove(e);
                }
            }
            if (remaining.Count() == 0)
            {
                if (group is GroupElement groupElement)
                {
                    if (newName == groupElement.Name)
                    {
                        return false;
                    }
                    groupElement.Name = newName;
                    return true;
                }
            }
        }

        return false;
    }
}
