/*
 * Makes repeated copies of elements marked ForMultiply as a row, a column, tiles or a fill
 * pattern, optionally mirroring alternate rows or columns. The copies are placed next to their
 * originals. ApplyMultiply reads the MultiplyProperties record set by UpdateMultiplyState and may
 * first gather the elements into one group. It then wraps each element in a temporary group, lets
 * CreateDuplicateElementGroup add clones, and ungroups everything back out. The spacing adds the
 * width and height last stored by UpdateSize.
 */
using SkiaSharp;

namespace CraftingDocumentNS;

public partial class CraftingDocument : ICraftingDocument
{
    /// <summary>
    /// Each with expression copies the record with one field changed, so the three settings end up
    /// in a new MultiplyProperties value.
    /// </summary>
    public void UpdateMultiplyState(bool isMultiplyEnabled, MultiplyActionEnum undoAction, MultiplyActionEnum redoAction)
    {
        this.MultiplyProperties = this.MultiplyProperties with { MultiplyEnabled = isMultiplyEnabled };
        this.MultiplyProperties = this.MultiplyProperties with { MultiplyUndoAction = undoAction };
        this.MultiplyProperties = this.MultiplyProperties with { MultiplyRedoAction = redoAction };
    }

    /// <summary>
    /// CreateDuplicateElementGroup adds _width per column and _height per row to the gap between
    /// copies.
    /// </summary>
    public void UpdateSize(double width, double height)
    {
        this._width = (float)width;
        this._height = (float)height;
    }

    /// <summary>
    /// A group is taken whole only when all its leaves are ForMultiply; otherwise its descendants
    /// are tested on their own. An element is skipped only if an ancestor was added earlier in the
    /// walk. A group whose GetLeafNodes yields nothing passes All and is taken.
    /// </summary>
    public IEnumerable<ICraftingDocumentElement> TopMostElementsToMultiply()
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
                if (element.ElementType() == CraftingElementType.group)
                {
                    var leafElements = element.GetLeafNodes();
                    if (leafElements.All(x => x.ForMultiply))
                    {
                        topMostElements.Add(element);
                    }
                }
                else
                {
                    if (element.ForMultiply)
                    {
                        topMostElements.Add(element);
                    }
                }
            }
        }

        return topMostElements.Distinct();
    }

    /// <summary>
    /// Negates the x row's linear terms but keeps TransX, mirroring about the element's own x
    /// origin: with TransX 5, local point (1, 0) maps to 6 before and 4 after.
    /// </summary>
    public SKMatrix FlipHorizontal(SKMatrix matrix)
    {
        return new(
            scaleX: -matrix.ScaleX, skewX: -matrix.SkewX, transX: matrix.TransX,
            skewY: matrix.SkewY, scaleY: matrix.ScaleY, transY: matrix.TransY,
            persp0: matrix.Persp0, persp1: matrix.Persp1, persp2: matrix.Persp2
            );
    }

    /// <summary>
    /// The same mirroring for the y row, about TransY.
    /// </summary>
    public SKMatrix FlipVertical(SKMatrix matrix)
    {
        return new(
            scaleX: matrix.ScaleX, skewX: matrix.SkewX, transX: matrix.TransX,
            skewY: -matrix.SkewY, scaleY: -matrix.ScaleY, transY: matrix.TransY,
            persp0: matrix.Persp0, persp1: matrix.Persp1, persp2: matrix.Persp2
            );
    }
    /// <summary>
    /// Appends clones of element to its parent, which ApplyMultiply has made a temporary group.
    /// Returns false only when the parent is missing or not a container, true even if no clone is
    /// made.
    /// </summary>
    private bool CreateDuplicateElementGroup(ICraftingDocumentElement element, MultiplyProperties multiplyProperties)
    {
        ICraftingDocumentElement CloneFn(ICraftingDocumentElement src) => (ICraftingDocumentElement)src.Clone();

        ICraftingDocumentElement parent = element.Parent;
        if (parent == null)
        {
            return false;
        }

        if (parent is not ICraftingDocumentElementWithChildren parentGroup)
        {
            return false;
        }

        var parentWorldMatrix = parent.GetTotalMatrix();
        var elementMatrix = element.GetTotalMatrix();

        int horizontalRepeats = 1;
        int verticalRepeats = 1;
        int balanceElements = 0;
        var verticalSizeInInches = multiplyProperties.VerticalSize;
        var horizontalSizeInInches = multiplyProperties.HorizontalSize;

        var multiplySelectionState = multiplyProperties.MultiplySelectionState;
        // Horizontal and Vertical zero the other direction, giving one row or one column. FillMat
        // uses FillMatOffset for both gaps and adds a partial row of BalanceElements copies.
        // ApplyMultiply returns before reaching here with None.
        switch (multiplySelectionState)
        {
            case MultiplySelectionEnum.Horizontal:
                horizontalRepeats = multiplyProperties.HorizontalRepeats;
                verticalRepeats = 0;
                break;
            case MultiplySelectionEnum.Vertical:
                verticalRepeats = multiplyProperties.VerticalRepeats;
                horizontalRepeats = 0;
                break;
            case MultiplySelectionEnum.Tiles:
                horizontalRepeats = multiplyProperties.HorizontalRepeats;
                verticalRepeats = multiplyProperties.VerticalRepeats;
                break;
            case MultiplySelectionEnum.FillMat:
                horizontalRepeats = multiplyProperties.FillMatHorizontalRepeats;
                verticalRepeats = multiplyProperties.FillMatVerticalRepeats;
                balanceElements = multiplyProperties.BalanceElements;
                verticalSizeInInches = multiplyProperties.FillMatOffset;
                horizontalSizeInInches = multiplyProperties.FillMatOffset;
                break;
            case MultiplySelectionEnum.None:
                break;
        }

        // Rows run from 0 to verticalRepeats + 1; the extra last row holds balanceElements copies
        // and is skipped when that is 0, as outside FillMat. Tiles with 2 horizontal and 1
        // vertical repeats gives two rows of three cells, five clones after the original's cell.
        for (var verticalRepeat = 0; verticalRepeat < (verticalRepeats + 2); verticalRepeat++)
        {
            if (verticalRepeat == (verticalRepeats + 1))
            {
                horizontalRepeats = balanceElements - 1;
                if (horizontalRepeats == -1)
                {
                    continue;
                }
            }

            // Unmirrored rows step by gap plus document height: gap 0.5, height 2, row 2 moves by
            // 5. Mirrored odd rows use gap × (row + 1) minus twice the element's world TransY,
            // followed by the flip below.
            float dY = multiplyProperties.VerticalMirrorOn && verticalRepeat % 2 != 0 ? (verticalSizeInInches * (verticalRepeat + 1) - 2 * elementMatrix.TransY) : (verticalRepeat * verticalSizeInInches + verticalRepeat * this._height);
            for (var horizontalRepeat = 0; horizontalRepeat < horizontalRepeats + 1; horizontalRepeat++)
            {
                if (verticalRepeat == 0 && horizontalRepeat == 0)
                {
                    // the original element occupies this position.
                    continue;
                }

                // Columns follow the same rule with the horizontal gap, the document width and
                // TransX.
                float dX = multiplyProperties.HorizontalMirrorOn && horizontalRepeat % 2 != 0 ? (horizontalSizeInInches * (horizontalRepeat + 1) - 2 * elementMatrix.TransX) : (horizontalRepeat * horizontalSizeInInches + horizontalRepeat * this._width);
                var clonedElement = CloneFn(element);
                clonedElement.Parent = parent;
                clonedElement.TranslateElement(dX, dY);


                // The shifted, possibly mirrored world matrix is made relative to the parent's
                // world matrix, captured before any clone was added.
                var localMatrix = clonedElement.GetTotalMatrix();

                // Apply Mirroring to the localMatrix
                if (multiplyProperties.HorizontalMirrorOn && horizontalRepeat % 2 != 0)
                {
                    localMatrix = this.FlipHorizontal(localMatrix);
                }

                if (multiplyProperties.VerticalMirrorOn && verticalRepeat % 2 != 0)
                {
                    localMatrix = this.FlipVertical(localMatrix);
                }

                var newMatrix = localMatrix.PostConcat(parentWorldMatrix.Invert());
                clonedElement.Transform = CraftingMatrix.FromSKMatrix(newMatrix);
                // Clone leaves are deselected so the selection stays on the originals.
                foreach (var child in clonedElement.GetLeafNodes())
                {
                    child.IsSelected = false;
                }
                parentGroup.GetChildList().Add(clonedElement);
            }
        }
        return true;
    }

    public bool ApplyMultiply()
    {
        MultiplyProperties multiplyProperties = this.MultiplyProperties;
        // Returns false when multiply is disabled, the mode is None or nothing is marked
        // ForMultiply.
        if (!multiplyProperties.MultiplyEnabled || multiplyProperties.MultiplySelectionState == MultiplySelectionEnum.None)
        {
            return false;
        }
        var elementsToRange = TopMostElementsToMultiply();
        var count = elementsToRange.Count();
        if (count == 0)
        {
            return false;
        }

        // With GroupOn the elements are first gathered into one group; each is then multiplied on
        // its own inside it, as the canvas previews it, so the whole result ends up in that group.
        if (multiplyProperties.GroupOn)
        {
            ICraftingDocumentElement newGroup = null;

            foreach (var element in elementsToRange)
            {
                ICraftingDocumentElement parent = element.Parent;
                if (parent is ICraftingDocumentElementWithChildren elementToGroup)
                {
                    newGroup = new GroupElement();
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

            if (!GroupElements(newGroup, elementsToRange))
            {
                return false;
            }
        }

        // Clones are appended after the element inside its temporary group, then all children are
        // ungrouped in reverse to land after the group in order: T holding [E, C1, C2] gives [T,
        // E, C1, C2], leaving T empty for CleanupEmptyGroups.
        foreach (var element in elementsToRange)
        {
            var groupElement = this.GroupElement(element);
            if (groupElement != null)
            {
                this.CreateDuplicateElementGroup(element, multiplyProperties);

                // Reverse and ToList buffer the child list before UngroupElement removes children
                // from it.
                foreach (var child in GetGroupElements(groupElement).Reverse().ToList())
                {
                    UngroupElement(child);
                }
            }
        }

        this.RootElement.VerifyParents();

        CleanupEmptyGroups();

        return true;
    }

    /// <summary>
    /// Lazily yields a container's direct children, nothing for other elements.
    /// </summary>
    private IEnumerable<ICraftingDocumentElement> GetGroupElements(ICraftingDocumentElement group)
    {
        if (group is ICraftingDocumentElementWithChildren entry)
        {
            foreach (var item in entry.GetChildList())
            {
                yield return item;
            }
        }
    }
}
