/*
 * Moves elements, picked by their positions in Elements, to a drop point in the tree. A temporary
 * GroupElement is inserted there and the elements are moved into it with their placement kept.
 * They are recoloured when the drop point lies in an attached group. They are then ungrouped back
 * out as siblings at that spot.
 */
namespace CraftingDocumentNS;

public partial class CraftingDocument : ICraftingDocument
{
    /// <summary>
    /// Start and end insert inside the drop target; before and after insert beside it in its
    /// parent. An index with no element falls back to RootElement, as FirstOrDefault gives a tuple
    /// with a null element.
    /// </summary>
    public bool ReorderElements(int indexOfDropTarget, IEnumerable<int> indicesToMove, InsertPosition insertPosition)
    {
        var indexedElements = this.Elements.Select((element, index) => (element, index));
        var movingElements = indexedElements.Where(ei => indicesToMove.Contains(ei.index)).Select(ei => ei.element).ToList();

        var dropTarget = indexedElements.FirstOrDefault(ei => indexOfDropTarget.Equals(ei.index)).element;

        if (dropTarget == null)
        {
            dropTarget = this.RootElement;
        }

        var dropTargetParent = dropTarget;

        if (insertPosition == InsertPosition.before ||
            insertPosition == InsertPosition.after)
        {
            dropTargetParent = dropTarget.Parent;
        }

        // Nothing can be dropped into an element being moved, so the parent climbs to the first
        // ancestor that stays put and the insert switches to before.
        if (movingElements.Contains(dropTargetParent))
        {
            dropTargetParent = dropTargetParent.Parent;

            while (movingElements.Contains(dropTargetParent))
            {
                dropTargetParent = dropTargetParent.Parent;
            }

            insertPosition = InsertPosition.before;
        }

        ICraftingDocumentElement groupElement = null;
        if (dropTargetParent is ICraftingDocumentElementWithChildren elementToGroup)
        {
            var elementsToGroup = elementToGroup.GetChildList();
            int? indexOfInsertTarget = null;
            switch (insertPosition)
            {
                case InsertPosition.start:
                    indexOfInsertTarget = 0;
                    break;
                case InsertPosition.end:
                    indexOfInsertTarget = elementsToGroup.Count;
                    break;
                case InsertPosition.before:
                    indexOfInsertTarget = elementsToGroup.IndexOf(dropTarget);
                    break;
                case InsertPosition.after:
                    indexOfInsertTarget = elementsToGroup.IndexOf(dropTarget) + 1;
                    break;
            }

            // A null index, or -1 when dropTarget is not a child of the chosen parent, creates no
            // group and the method returns false.
            if (indexOfInsertTarget >= 0)
            {
                groupElement = new GroupElement();
                elementsToGroup.Insert((int)indexOfInsertTarget, groupElement);
                groupElement.Parent = dropTargetParent;
            }
        }

        if (groupElement == null)
        {
            return false;
        }

        // Colour paths moved into an attached group to match the paths already in that group
        CraftingDocumentRGB? colour = null;
        // A top-most attached group other than the new group means the drop point is inside an
        // attached group. The colour comes from its first path leaf, else from the moving
        // elements' print material colour, their material colour when that is mixed, or white.
        var attachedGroup = groupElement.TopMostAttachedGroupElement();
        if (attachedGroup != groupElement)
        {
            foreach(var element in attachedGroup.GetLeafNodes())
            {
                if(element is ICraftingDocumentPathElement pathElement)
                {
                    colour = pathElement.MaterialColor;
                    break;
                }
            }

            if (!colour.HasValue)
            {
                var (ps,mc)= GetPathPrintMaterialColor(movingElements);
                if(ps== PathPropertyState.mixed)
                {
                    (_, mc) = GetPathMaterialColor(movingElements);
                }
                colour = mc ?? new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
            }
        }

        if (groupElement is not ICraftingDocumentElementWithChildren groupWithChildren)
        {
            return false;
        }

        var added = false;
        // List.Reverse works in place: inserting at index 0 rebuilds the original order inside the
        // group, and the last loop ungroups in reversed order so each lands right after the group:
        // [C, B, A] gives [G, A, B, C].
        movingElements.Reverse();
        foreach (var element in movingElements)
        {
            var parent = element.Parent;
            var totalMatrixSk = element.GetTotalMatrix();
            (parent as ICraftingDocumentElementWithChildren).GetChildList().Remove(element);
            groupWithChildren.GetChildList().Insert(0, element);
            element.Parent = groupElement;
            var newMatrix = totalMatrixSk.PostConcat(groupElement.GetTotalMatrix().Invert());
            element.Transform = CraftingMatrix.FromSKMatrix(newMatrix);
            added = true;
        }

        if (!added)
        {
            // Nothing was moved, so remove the group element which was added to the position in the tree.
            this.DeleteElement(groupElement);
            return false;
        }

        if (colour.HasValue)
        {
            var leafElements = GetLeafElements(movingElements);
            this.SetPathsMaterialColor(leafElements, colour.Value, true);
        }

        foreach (var element in movingElements)
        {
            UngroupElement(element);
        }

        this.RootElement.VerifyParents();

        CleanupEmptyGroups();

        return true;
    }
}
