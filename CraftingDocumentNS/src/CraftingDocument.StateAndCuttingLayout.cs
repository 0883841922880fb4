/*
 * Holds the document's element tree and the layout step that places cutting and printing shapes
 * onto material before a cut. The grouping helpers work on every element in the tree rather than
 * on the current selection. They insert a new group, hand the top-level elements to GroupElements,
 * then re-link parents and delete any group left without children. The enumeration properties walk
 * the tree under the root, and EnumerateWithTransforms also builds each element's accumulated
 * matrix, which both draw methods use. ApplyLayoutForCutting gathers leaf elements by material
 * colour, shifts and optionally mirrors each one, then can hand the rest to
 * ArrangeContentToTopLeft.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = Microsoft.Maui.Graphics.Color;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument: ICraftingDocument
    {
        private UndoRedoManager _undoRedoManager = new();
        private RootElement _rootElement = new();
        /// <summary>
        /// Default of 5, not read by any code in this part of the class.
        /// </summary>
        public float HalfInchMarginValue = 5;
        /// <summary>
        /// Defaults to 12, but ApplyLayoutForCutting overwrites it on every call with
        /// MarginX_Matless or MarginX_Prev.
        /// </summary>
        public float MatlessMarginXValue = 12;
        /// <summary>
        /// Defaults to 18, and like the X value it is reset at the start of each
        /// ApplyLayoutForCutting call.
        /// </summary>
        public float MatlessMarginYValue = 18;
        /// <summary>
        /// Stores the enum name as text, so it starts out as the name of CraftingUsage.guide.
        /// </summary>
        public string designType = CraftingUsage.guide.ToString();
      
        #region PublicProperties

        /// <summary>
        /// The loop runs at most once per non-root element, and each pass removes only the first
        /// childless group it finds. Removing a group can leave its own parent empty, and a later
        /// pass then catches that parent. The loop stops early once a fresh query finds no empty
        /// groups.
        /// </summary>
        private void CleanupEmptyGroupsWithoutSelection(ICraftingDocument craftingDocument)
        {
            var actualElementCount = craftingDocument.RootElement.Enumerate()
                .Where(x => x is not IRootElement).Count();
            for (int i = 0; i < actualElementCount; i++)
            {
                // The query is rebuilt on every pass because the previous pass changed the tree.
                var groups = craftingDocument.RootElement.Enumerate()
                .Where(x => x.IsGroupType())
                .Select(x => x as ICraftingDocumentElementWithChildren)
                .Where(x => x.GetChildList().Count() < 1);
                if (groups.Count() == 0)
                {
                    break;
                }

                var group = groups.First();
                var groupElement = group as ICraftingDocumentElement;
                var parent = groupElement?.Parent;
                var parentElementWithChildren = groupElement?.Parent as ICraftingDocumentElementWithChildren;
                // Finds the group's position in its parent by reference equality, so RemoveAt
                // deletes exactly that instance and not an equal-looking sibling.
                var childIdx = parent.Children.Select((item, index) => (item, index)).Where(thing => thing.item == groupElement).First().index;
                parentElementWithChildren.GetChildList().RemoveAt(childIdx);
            }

            // Runs after all removals so that every remaining child's Parent matches the list that
            // holds it.
            craftingDocument.RootElement.VerifyParents();
        }

        /// <summary>
        /// Groups every top-level element of the document, not only the selected ones. Returns
        /// false when there is nothing to group, when no candidate has a parent that can hold
        /// children, or when GroupElements fails.
        /// </summary>
        public bool GroupWithoutSelection(bool attach, ICraftingDocument craftingDocument)
        {
            var topMostSelected = TopMostSelectedElementsWithoutSelection(craftingDocument);
            if (topMostSelected.Count() == 0)
            {
                return false;
            }

            // Only one group is created. It is inserted at the index of the first candidate whose
            // parent can hold children, so the new group takes that element's place in drawing
            // order.
            ICraftingDocumentElement groupingElement = null;
            foreach (ICraftingDocumentElement element in topMostSelected)
            {
                ICraftingDocumentElement parent = element.Parent;
                if (parent is ICraftingDocumentElementWithChildren parentWithChildren)
                {
                    // The caller's attach flag is stored on the group's IsAttached.
                    groupingElement = new GroupElement { IsAttached = attach };
                    int index = parentWithChildren.GetChildList().IndexOf(element);
                    parentWithChildren.GetChildList().Insert(index, groupingElement);
                    groupingElement.Parent = parent;
                    break;
                }
            }

            if (groupingElement == null)
            {
                return false;
            }

            if (!GroupElements(groupingElement as GroupElement, topMostSelected))
            {
                return false;
            }

            // Parents are re-linked first, and only then are empty groups removed. GroupElements
            // may have emptied groups when it moved their children into the new one.
            craftingDocument.RootElement.VerifyParents();
            CleanupEmptyGroupsWithoutSelection(craftingDocument);
            return true;
        }

        /// <summary>
        /// Collects elements that have no ancestor already in the list. Skipping a descendant this
        /// way works only when Enumerate yields a parent before its children. The selection state
        /// of each element is never checked.
        /// </summary>
        private IEnumerable<ICraftingDocumentElement> TopMostSelectedElementsWithoutSelection(ICraftingDocument craftingDocument)
        {
            var tops = new List<ICraftingDocumentElement>();
            foreach (ICraftingDocumentElement element in craftingDocument?.Elements)
            {
                bool ancestorSelected = false;
                ICraftingDocumentElement parent = element.Parent;
                // Walks up the whole ancestor chain. One match is enough to skip the element, but
                // the walk still runs to the top.
                while (parent != null)
                {
                    if (tops.Contains(parent))
                    {
                        ancestorSelected = true;
                    }

                    parent = parent.Parent;
                }

                if (!ancestorSelected)
                {
                    if (element.IsLeafNode())
                    {
                        element.GetLeafNodes();
                        tops.Add(element);
                    }
                    else
                    {
                        tops.Add(element);
                    }
                }
            }

            // Distinct drops any element that was added twice, and the result is evaluated lazily.
            return tops.Distinct();
        }

        /// <summary>
        /// Moves an element up one level and places it right after its former parent in the
        /// grandparent's list. Returns false when the element has no parent, or the grandparent
        /// cannot hold children, for example because the parent is the root.
        /// </summary>
        private bool UngroupElementWithoutSelection(ICraftingDocumentElement element)
        {
            var parent = element.Parent;
            if (parent == null)
            {
                return false;
            }

            var grandparent = parent.Parent;
            if (!(grandparent is ICraftingDocumentElementWithChildren grandparentWithChildren))
            {
                return false;
            }

            // The world matrix is captured before the move, while the element still sits under its
            // old parent.
            var totalMatrix = element.GetTotalMatrix();
            (parent as ICraftingDocumentElementWithChildren).GetChildList().Remove(element);
            var parentIndex = grandparentWithChildren.GetChildList().IndexOf(parent);
            grandparentWithChildren.GetChildList().Insert(parentIndex + 1, element);
            element.Parent = grandparent;
            // PostConcat applies the old world matrix and then the inverse of the grandparent's
            // world matrix. The result is a new local transform that leaves the element's
            // on-screen position unchanged under its new parent.
            var transform = totalMatrix.PostConcat(grandparent.GetTotalMatrix().Invert());
            element.Transform = CraftingMatrix.FromSKMatrix(transform);
            return true;
        }

        #endregion 

        #region ICraftingDocument

        /// <summary>
        /// Copies only the size and a clone of the root tree. Margins, MultiplyProperties, the
        /// batch id and the design type keep their defaults in the copy.
        /// </summary>
        ICraftingDocument ICraftingDocument.Clone()
        {
            var res = new CraftingDocument
            {
                _heightInMm = this._heightInMm,
                _widthInMm = this._widthInMm,
                _rootElement = (RootElement)this._rootElement?.Clone(),
            };

            // Renumbers every element that the cloned root's Enumerate yields, counting from 0 in
            // enumeration order, so the copy's identifiers do not depend on the source's
            // numbering.
            if (res._rootElement != null)
            {
                int ident = 0;
                foreach (var el in res._rootElement.Enumerate())
                {
                    el.Identifier = ident++;
                }
            }

            return res;
        }

        public MultiplyProperties MultiplyProperties { get; set; }
        public float WidthInMm => _widthInMm;

        public float HeightInMm => _heightInMm;

        public int BatchId => _batchId;

        public Action MultiplyAction { get; set; }

        #endregion 

        public IRootElement RootElement => _rootElement;

        /// <summary>
        /// Root-level walk with the root itself filtered out. Elements, the selection properties
        /// and the filmstrip and group lists all build on it.
        /// </summary>
        IEnumerable<ICraftingDocumentElement> Enumerate => this._rootElement.Enumerate().Where(x => x is not IRootElement);

        public IEnumerable<(ICraftingDocumentElement element, SKMatrix matrix)> ElementsAndTransforms => EnumerateWithTransforms;

        /// <summary>
        /// Depth-first walk that pairs each non-root element with its accumulated matrix. The ptm
        /// map stores each element's world matrix so that its children can extend it. The root
        /// falls back to identity when it has no transform.
        /// </summary>
        IEnumerable<(ICraftingDocumentElement element, SKMatrix matrix)> EnumerateWithTransforms
        {
            get
            {
                Dictionary<ICraftingDocumentElement, SKMatrix> ptm = new();
                var stack = new Stack<ICraftingDocumentElement>();
                stack.Push(_rootElement);
                ptm[_rootElement] = _rootElement.Transform?.ToSKMatrix() ?? SKMatrix.CreateIdentity();
                while (stack.Count > 0)
                {
                    var element = stack.Pop();
                    if (element is not IRootElement)
                    {
                        yield return (element, ptm[element]);
                    }

                    // Children are pushed in reverse so that they pop in their original order. For
                    // children A, B, C the order is A and all its descendants, then B, then C.
                    foreach (var child in element.Children.Reverse())
                    {
                        // Each child's matrix is filled in before it is pushed, so the ptm lookup
                        // for the parent always succeeds when the child is popped.
                        ptm[child] = ConcatTransform(ptm[element], child.Transform);
                        stack.Push(child);
                    }
                }
            }
        }

        public IEnumerable<ICraftingDocumentElement> Elements => Enumerate;

        public IEnumerable<ICraftingDocumentElement> SelectedObjects
        {
            get
            {
                foreach (var element in Enumerate)
                {
                    if (element.IsSelected)
                    {
                        yield return element;
                    }
                }
            }
        }

        public IEnumerable<ICraftingDocumentElement> SelectedObjectsAndGroups
        {
            get
            {
                // One helper instance serves every element of a single enumeration of this
                // property. A new one is made each time the property is read.
                var helper = new SelectedOrGroupSelectedHelper();
                return Enumerate.Where(x => helper.IsSelectedOrGroupSelected(x));
            }
        }

        public IEnumerable<ICraftingDocumentElement> EnumerateFilmstripItems
        {
            get
            {
                foreach (var child in Enumerate)
                {
                    // Enumerate has already removed the root, so this check repeats that filter.
                    if (child != _rootElement)
                    {
                        yield return child;
                    }
                }
            }
        }

        public IEnumerable<ICraftingDocumentElement> ExpandedGroups
        {
            get
            {
                foreach (var child in Enumerate)
                {
                    // Only groups hanging directly from the root qualify. Nested groups are left
                    // out.
                    if (child != _rootElement && child.IsGroupType() && child.Parent == _rootElement)
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// The constructor is private, so instances come from Create or from Clone.
        /// </summary>
        private CraftingDocument() { }
        public static ICraftingDocument Create()
        {
            return new CraftingDocument();
        }

        /// <summary>
        /// Draw and DrawElements pass the same element and matrix pairs to different drawing
        /// extensions, DrawElements and DrawProjectElements.
        /// </summary>
        void ICraftingDocument.Draw(SKCanvas canvas, CanvasDrawParams drawParams)
        {
            EnumerateWithTransforms.DrawElements(canvas, drawParams);
        }

        void ICraftingDocument.DrawElements(SKCanvas canvas, CanvasDrawParams drawParams)
        {
            EnumerateWithTransforms.DrawProjectElements(canvas, drawParams);
        }
        /// <summary>
        /// Lays out cutting and printing leaves one material colour at a time. With autoArrange,
        /// only the colour matching SelectedMaterialColor is arranged, by
        /// AdvancedArrangePathElements. Without it, each element keeps its current bounds and only
        /// gets a margin shift. Shifted elements can then be mirrored, and a final top-left pass
        /// may follow.
        /// </summary>
        public void ApplyLayoutForCutting(bool autoArrange, bool isFlipForReverse, bool isToTopLeft, float materialSizeWidthInMm, float materialSizeHeightInMm, bool isPortraitNotLandscape, Color SelectedMaterialColor, float? machineMaxCuttingWidthInMm, bool isBoundryRequired = false, bool isMatlessMaterial = false, bool isNewCommandsRequired = false)
        {
            MatlessMarginYValue = isNewCommandsRequired ? CraftingDocument.MarginY_Matless : CraftingDocument.MarginY_Prev;
            MatlessMarginXValue = isNewCommandsRequired ? CraftingDocument.MarginX_Matless : CraftingDocument.MarginX_Prev;
            // The width is clamped to the machine limit plus 3 mm on each side. For example, a 330
            // mm material with a 305 mm limit gives 324 > 305, so the width becomes 311.
            if (machineMaxCuttingWidthInMm != null && materialSizeWidthInMm - 3 - 3 > machineMaxCuttingWidthInMm.Value)
            {
                materialSizeWidthInMm = machineMaxCuttingWidthInMm.Value + 3 + 3;
            }
            // The query is lazy, so it is re-evaluated on each use, including inside the colour
            // loop after earlier colours have moved elements.
            var pathElements = this.Elements.Where(x =>
            {
                if (x is ICraftingElementLeaf leaf)
                {
                    if (leaf.Usage == CraftingUsage.cutting)
                    {
                        return true;
                    }

                    if (leaf.Usage == CraftingUsage.printing)
                    {
                        return true;
                    }
                }

                return false;
            });
            var materialColors = pathElements.Select(x => x.MaterialColor()).Distinct();
            foreach (var materialColor in materialColors)
            {
                // Elements are matched by Hex string, not by the colour object that Distinct used.
                var groupedElementsByMaterialColor = pathElements.Where(x => x.MaterialColor().Hex == materialColor.Hex);
                // Maps each element to the rectangle where its bounds should end up. The
                // translation later is the difference between this rectangle and the element's
                // current bounds.
                var bounds = new Dictionary<object, SKRect>();
                if (autoArrange)
                {
                    // The comparison ignores case on both hex strings.
                    if (!materialColor.Hex.ToLower().Equals(SelectedMaterialColor.ToHex().ToLower()))
                    {
                        continue;
                    }

                    AdvancedArrangePathElements(groupedElementsByMaterialColor, materialSizeWidthInMm, materialSizeHeightInMm, isPortraitNotLandscape, ref bounds, isMatlessMaterial);
                }
                else
                {
                    foreach (var element in groupedElementsByMaterialColor)
                    {
                        if (element is ICraftingElementLeaf leaf)
                        {
                            var bound = leaf.BoundingRectWithStrokesEtc(element.GetTotalMatrix());
                            if (bound.HasValue)
                            {
                                // In manual mode the target is the element's current bounds, so
                                // the later translation reduces to the margin offsets alone.
                                bounds[element] = bound.Value;
                            }
                        }
                    }
                }

                // Mirrors across the material's vertical centre line, sending x to width minus x.
                // With a 300 mm width, x = 50 maps to 250.
                var matrix = SKMatrix.CreateTranslation(-materialSizeWidthInMm * 0.5f, 0);
                matrix = matrix.PostConcat(SKMatrix.CreateScale(-1, 1));
                matrix = matrix.PostConcat(SKMatrix.CreateTranslation(materialSizeWidthInMm * 0.5f, 0));
                // On mat-less material the offsets come from the mat-less margin constants.
                // Otherwise they are 3 and 1.
                var marginGap = isMatlessMaterial ? MarginY_Matless : 3;
                var marginSpace = isMatlessMaterial ? MarginX_Matless : 1;
                // Only elements that received a target rectangle are moved. In manual mode, a leaf
                // with no bounds is skipped.
                foreach (var item in bounds.Keys)
                {
                    var translateX = 0f;
                    var translateY = 0f;
                    var bound = bounds[item];
                    if (item is ICraftingDocumentElement ue)
                    {
                        if (item is ICraftingElementLeaf elementLeaf)
                        {
                            var rectForUnpositionedTransform = elementLeaf.BoundingRectWithStrokesEtc(ue.GetTotalMatrix());
                            if (rectForUnpositionedTransform.HasValue)
                            {
                                var isFlippedx = false;
                                var isFlipped = false;
                                // Printing leaves skip this block, so both offsets stay 0 and the
                                // IsTransformed and IsShiftIgnored flags are left as they were.
                                if (elementLeaf.Usage != CraftingUsage.printing)
                                {
                                    var parent = ue.Parent;
                                    if (parent is ICraftingDocumentElementWithChildren parentc)
                                    {
                                        if (parentc.IsRootElement)
                                        {
                                            // With neither auto-arrange nor top-left requested,
                                            // the element stays in place and is flagged so that
                                            // later shifting ignores it.
                                            if (!autoArrange && !isToTopLeft)
                                            {
                                                translateX = 0f;
                                                translateY = 0;
                                                ue.IsTransformed = false;
                                                ue.IsShiftIgnored = true;                                                
                                            }
                                            else
                                            {
                                                // When a boundary is required the offsets are fixed
                                                // at 6 and 1, whatever the material.
                                                translateX = isBoundryRequired ? 6 : marginGap;
                                                translateY = isBoundryRequired ? 1 : marginSpace;
                                                ue.IsTransformed = true;
                                                ue.IsShiftIgnored = false;
                                            }
                                        }
                                        else
                                        {
                                            // The parent holds no group children, so its direct
                                            // children are enough to decide whether any sibling is
                                            // a printing leaf.
                                            if (!parent.Children.Any(x => x as GroupElement != null))
                                            {
                                                // Need not be calculated in case of Printing Type Only
                                                if (parent.Children.Any(x => x as ICraftingElementLeaf != null && (x as ICraftingElementLeaf).Usage == CraftingUsage.printing))
                                                {
                                                    translateX = 0f;
                                                    translateY = 0;
                                                }
                                                else
                                                {
                                                    if (!autoArrange && !isToTopLeft)
                                                    {
                                                        translateX = 0f;
                                                        translateY = 0;
                                                        ue.IsTransformed = false;
                                                        ue.IsShiftIgnored = true;
                                                    }
                                                    else
                                                    {
                                                        translateX = isBoundryRequired ? 6 : marginGap;
                                                        translateY = isBoundryRequired ? 1 : marginSpace;
                                                        ue.IsTransformed = true;
                                                        ue.IsShiftIgnored = false;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // The parent contains groups, so its descendants are
                                                // gathered through GetAllChildrens before looking
                                                // for printing leaves.
                                                var fgh = parent?.Children;
                                                if(craftingDocumentElements != null)
                                                {
                                                    if (craftingDocumentElements.Count() > 0)
                                                    {
                                                        // The shared collection is emptied first so that
                                                        // entries gathered for an earlier element do not
                                                        // affect this one.
                                                        craftingDocumentElements.Clear();
                                                    }
                                                }
                                                
                                                GetAllChildrens(fgh);                                                                                                
                                                if(craftingDocumentElements != null)
                                                {
                                                    // Need not be calculated in case of Printing Type Only
                                                    if (craftingDocumentElements.Any(x => (x as ICraftingElementLeaf)?.Usage == CraftingUsage.printing))
                                                    {
                                                        translateX = 0f;
                                                        translateY = 0;
                                                        // The goto skips the flag updates below, leaving
                                                        // IsTransformed and IsShiftIgnored unchanged for
                                                        // elements whose family contains printing.
                                                        goto ResumeStepsFromHere;
                                                    }
                                                }                                                

                                                if (!autoArrange && !isToTopLeft)
                                                {
                                                    translateX = 0f;
                                                    translateY = 0;
                                                    ue.IsTransformed = false;
                                                    ue.IsShiftIgnored = true;
                                                }
                                                else
                                                {
                                                    translateX = isBoundryRequired ? 6 : marginGap;
                                                    translateY = isBoundryRequired ? 1 : marginSpace;
                                                    ue.IsTransformed = true;
                                                    ue.IsShiftIgnored = false;
                                                }
                                            }
                                        }
                                    }
                                }

                            ResumeStepsFromHere:

                                if (isFlipForReverse)
                                {
                                    // Auto-arranged elements are mirrored about their own centre
                                    // after moving. Manually placed elements are mirrored across
                                    // the whole material.
                                    if (autoArrange)
                                    {
                                        isFlippedx = true;
                                    }
                                    else
                                    {
                                        isFlipped = true;
                                    }

                                }
                                // translateY is added to the X offset and translateX to the Y
                                // offset. With a boundary, the element moves 1 along X and 6 along
                                // Y. Without one, on regular material, it moves 1 along X and 3
                                // along Y.
                                var translateElementX = bound.Left - rectForUnpositionedTransform.Value.Left + translateY;
                                var translateElementY = bound.Top - rectForUnpositionedTransform.Value.Top + translateX;
                                ue.TranslateElement(translateElementX, translateElementY);
                                // Bounds are measured again after the move so that the flip
                                // centres on the element's new position.
                                var boundAfterTransform = elementLeaf.BoundingRectWithStrokesEtc(ue.GetTotalMatrix());
                                if (isFlippedx && boundAfterTransform.HasValue)
                                {
                                    // Mirrors about the element's vertical centre line at MidX, so
                                    // the element flips in place without changing its bounds.
                                    var flipTransform = SKMatrix.CreateTranslation(-boundAfterTransform.Value.MidX, 0);
                                    flipTransform = flipTransform.PostConcat(SKMatrix.CreateScale(-1, 1));
                                    flipTransform = flipTransform.PostConcat(SKMatrix.CreateTranslation(boundAfterTransform.Value.MidX, 0));
                                    ue.TransformElement(flipTransform);
                                }
                                if (isFlipped)
                                {
                                    ue.TransformElement(matrix);
                                }
                            }
                        }
                    }
                }
            }

            // The top-left pass runs only in manual mode when isToTopLeft is set, after every
            // colour has been processed.
            if (!autoArrange)
            {
                if (isToTopLeft)
                {
                  // Keeps leaf elements except those whose path type is guide or capturematguide.
                  // Leaves that are not path elements pass, because the null-conditional
                  // comparison yields null, which differs from both types.
                  var   secpathElements = this.Elements.Where(x => x as ICraftingElementLeaf != null)
                                                   .Where(x => (x as ICraftingDocumentPathElement)?.PathType != CraftingPathType.guide)
                                                   .Where(x => (x as ICraftingDocumentPathElement)?.PathType != CraftingPathType.capturematguide);
                    // Listing materialColors runs the lazy colour query again at this point.
                    var materialColor = materialColors.ToList();
                    var whiteColor = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };

                    // White is placed first whenever the list does not already contain an equal
                    // CraftingDocumentRGB value.
                    if (!materialColor.Contains(whiteColor))
                    {
                        materialColor.Insert(0, whiteColor);
                    }
                    ArrangeContentToTopLeft(secpathElements, materialColor, isBoundryRequired, isMatlessMaterial, isNewCommandsRequired);
                }
            }
        }
    }
}
