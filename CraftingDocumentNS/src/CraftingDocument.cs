/*
 * Implements the document-level editing operations: undo and redo snapshots, selection toggles,
 * alignment and distribution of the top-most selected elements, z-order moves, and an automatic
 * layout that packs path elements across a given material width. Undo entries are closures that
 * hold a root element reference, the document size and the multiply properties. Their
 * DocumentStateApplier later writes these values back into the document.
 * CloneElementsBeforeMutation instead swaps the root for a clone and returns an action that swaps
 * the old reference back. AdvancedArrangePathElements lifts each element to its highest attached
 * group, rotates free elements with RotateUntilOptimize, then places units row by row, writing
 * shifted bounds into outputRects rather than moving the elements. The align methods read bounds
 * through CalculateTotalTransformedBounds and move elements with TranslateElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using System.Collections;
using CommunityToolkit.Mvvm.Messaging;
using Svg.Skia;
using CraftingDocumentNS;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument : ICraftingDocument
    {
        private const float LeftAdvancedArrangeMargin = 1f;
        private const float TopAdvancedArrangeMargin = 1f;
        private const float RightAdvancedArrangeMargin = 3f;
        /// <summary>
        /// Gap left between placed units by AdvancedArrangePathElements, both after a unit
        /// horizontally and below an earlier placement vertically.
        /// </summary>
        private const float AdditionalAdvancedArrangeMargin = 2f;

        /// <summary>
        /// Left, top and right starting margins used by AdvancedArrangePathElements before any
        /// printing or matless adjustment.
        /// </summary>
        private const float LeftArrangeMargin = 3f;
        private const float TopArrangeMargin = 3f;
        private const float RightArrangeMargin = 3f;
        private const float AdditionalArrangeMargin = 6f;
        public ICraftingDocumentElement rootElementWithoutSelection;
        private float _widthInMm;
        private float _heightInMm;
        private int _batchId;
        public const float MarginValue = 3f;
        public const float MarginX_12_24 = 1f;
        public const float MarginY_12_24 = 6f;
        public const float MarginX_Default = 1f;
        public const float MarginY_Default = 3f;
        public const float MarginX_Matless = 10f;
        public const float MarginY_Matless = 18f;
        public const float MarginY_Prev = 26f;
        public const float MarginX_Prev = 15f;

        private const string Software_Version = "Software_Version";
        private bool isSplitFinished;
        private const int IMAGE_PADDING = 10;
        private int count;
        private float _width;
        private float _height;
       
        // Not every manipulation makes sense as an undo/redo operation,
        // but here's an attempt.
        //
        public ( System.Action, int ) CloneElementsBeforeMutation()
        {
            // The current root is held so the returned action can put it back; after the swap,
            // edits made through _rootElement reach the clone rather than this reference.
            RootElement re = _rootElement;

            _rootElement = (RootElement)_rootElement.Clone();

            // Invoking the action reinstates the saved root; the second tuple value is always 0.
            return (
                () => { _rootElement = re; },
                0
                );
        }

        public UndoRedoManager UndoRedoManager
        {
            get
            {
                return _undoRedoManager;
            }
        }
        /// <summary>
        /// Size, multiply properties and root are captured when this method is called, but they
        /// reach the undo manager only when the returned action runs, so a caller can take the
        /// snapshot before a change and record it afterwards.
        /// </summary>
        public System.Action MakeAddPreUndoFunction()
        {
            float width = WidthInMm;
            float height = HeightInMm;
            var multiplyProperties = this.MultiplyProperties;
            RootElement re = _rootElement;
            var furthestState = CreateUndoState(re, width, height, multiplyProperties);

            return () =>
            {
                _undoRedoManager.AddPreUndo(furthestState);
            };
        }

        /// <summary>
        /// The present state is captured into an UndoState and passed to the manager together with
        /// the undo request; the bool returned is the manager's result.
        /// </summary>
        public bool ApplyUndo()
        {
            var width = WidthInMm;
            var height = HeightInMm;
            var multiplyProperties = this.MultiplyProperties;
            RootElement re = _rootElement;
            var furthestState = CreateUndoState( re, width, height, multiplyProperties );
            return _undoRedoManager.ApplyUndo(furthestState);
        }

        /// <summary>
        /// The applier closes over the given values and restores them in this order: multiply
        /// properties, document size, root element, then MultiplyAction if one is set, so that
        /// action runs against the already restored state.
        /// </summary>
        private UndoRedoManager.UndoState CreateUndoState(RootElement re, float w, float h, MultiplyProperties multiplyProperties)
        {
            return new UndoRedoManager.UndoState
            {
                Name = null,
                DocumentStateApplier = () =>
                {
                    this.MultiplyProperties = multiplyProperties;
                    ChangeDocumentSize(w, h);
                    _rootElement = re;
                    if (MultiplyAction!=null)
                    {
                        MultiplyAction();
                    }
                }
            };
        }

        /// <summary>
        /// Mirrors ApplyUndo: the present state is captured and passed along with the redo request.
        /// </summary>
        public bool ApplyRedo()
        {
            var width = WidthInMm;
            var height = HeightInMm;
            var multiplyProperties = this.MultiplyProperties;
            RootElement re = _rootElement;

            var furthestState = CreateUndoState(re, width, height, multiplyProperties );

            return _undoRedoManager.ApplyRedo(furthestState);
        }


        /// <summary>
        /// Clears IsSelected on every element from Enumerate; the result comes from Equals on the
        /// two index queries built before and after the loop.
        /// </summary>
        public bool SetSelectedNone()
        {
            var changed = Enumerate
                .Select((x, ix) => (x, ix))
                .Where(stuff => stuff.x.IsSelected == true)
                .Select(stuff => stuff.ix);

            foreach (var item in Enumerate)
            {
                item.IsSelected = false;
            }

            var changed2 = Enumerate
               .Select((x, ix) => (x, ix))
               .Where(stuff => stuff.x.IsSelected == true)
               .Select(stuff => stuff.ix);

            return !changed.Equals( changed2);
        }

        /// <summary>
        /// Marks every element from Enumerate as selected; the return value is computed the same
        /// way as in SetSelectedNone.
        /// </summary>
        public bool SetSelectedAll()
        {
            var changed = Enumerate
                .Select((x, ix) => (x, ix))
                .Where(stuff => stuff.x.IsSelected == true)
                .Select(stuff => stuff.ix);

            foreach (var item in Enumerate)
            {
                    item.IsSelected = true;
            }

            var changed2 = Enumerate
               .Select((x, ix) => (x, ix))
               .Where(stuff => stuff.x.IsSelected == true)
               .Select(stuff => stuff.ix);

            return !changed.Equals(changed2);
        }

        /// <summary>
        /// Static, so the helper passed to SetCraftingLetteringHelper is shared by every
        /// CraftingDocument instance, and setting it through any document replaces it for all of
        /// them.
        /// </summary>
        internal static ICraftingLetteringHelper LetteringHelper { get; private set; }

        void ICraftingDocument.SetCraftingLetteringHelper(ICraftingLetteringHelper letteringHelper)
        {
            LetteringHelper = letteringHelper;
        }

        /// <summary>
        /// Only sets this element's flag; other elements keep their selection, and the result is
        /// always true.
        /// </summary>
        public bool SetSelected(ICraftingDocumentElement selectedSvgElement)
        {
            selectedSvgElement.IsSelected = true;
            return true;
        }

        /// <summary>
        /// Returns the largest Bottom among recently placed rectangles that overlap [xMin, xMax]
        /// horizontally, or null when none overlap. Example: placements A (x 0–10, bottom 5), B (x
        /// 12–20, bottom 8) and C (x 0–10, bottom 15), queried for 5–15. The scan meets C first,
        /// giving 15. B overlaps and keeps 15. A overlaps and keeps 15, and the scan then stops.
        /// </summary>
        private float? LocatePreviousMaxYInGivenXRange(List<SKRect> outputRects, float xMin, float xMax)
        {
            float? yLocation = null;
            bool wasFirst = true;
            // Walks from the newest placement to the oldest; the overlap test is strict, so a
            // rectangle that only touches xMin or xMax is not counted.
            foreach (var rct in outputRects.Reverse<SKRect>())
            {
                if (rct.Left < xMax && rct.Right > xMin)
                {
                    if (!yLocation.HasValue)
                    {
                        yLocation = rct.Bottom;
                    }
                    else
                    {
                        yLocation = Math.Max(yLocation.Value, rct.Bottom);
                    }
                }
                // A rectangle whose Left is exactly 0 marks a row start; the scan ends at the
                // second such rectangle, after its bottom has already been considered.
                if (rct.Left == 0f)
                {
                    if (!wasFirst)
                    {
                        break;
                    }
                    wasFirst = false;
                }
            }
            return yLocation;
        }

        /// <summary>
        /// Computes packed positions for pathElements. Rotations chosen by RotateUntilOptimize are
        /// applied to the elements themselves, while the placement is only reported through
        /// outputRects, keyed by element, as bounds shifted to the packed location.
        /// </summary>
        private void AdvancedArrangePathElements(IEnumerable<ICraftingDocumentElement> pathElements, float materialSizeWidthInMm, float materialSizeHeightInMm, bool isPortraitNotLandscape, ref Dictionary<object, SKRect> outputRects, bool isMatlessMaterial = false)
        {
            List<SKRect> arrangedRectangles = new List<SKRect>();

            //Find Objects to move

            List<ICraftingDocumentElement> elementsToMove = new List<ICraftingDocumentElement>();

            // Climbs group parents until the first non-group ancestor; the last attached group met
            // on the way up is the highest one, so an attached group moves as one unit and
            // anything else moves alone.
            foreach (var item in pathElements)
            {
                ICraftingDocumentElement parentportalObject = null;
                ICraftingDocumentElement currentItem = item;
                ICraftingDocumentElement highestAttachmentParent = currentItem.Parent;
                while (highestAttachmentParent.IsGroupType())
                {
                    if (highestAttachmentParent.IsAttachedGroupType())
                    {
                        parentportalObject = highestAttachmentParent;
                    }
                    highestAttachmentParent = highestAttachmentParent.Parent;
                }
                parentportalObject = parentportalObject == null ? currentItem : parentportalObject;

                elementsToMove.Add(parentportalObject);
            }

            // Only free elements are rotated; attached groups keep their orientation.
            foreach (var item in elementsToMove)
            {
                 if (item.IsGroupType() == false)
                    RotateUntilOptimize(item);
            }

            // Smallest-area single elements are placed first; attached groups follow, deduplicated
            // because several members can map to the same group above.
            var singleElements = elementsToMove.Where(s => s.IsGroupType() == false).OrderBy(s => s.getElementHeight() * s.getElementWidth());
            
            var groupSortedElements = elementsToMove.Where(s => s.IsGroupType() == true).Distinct();
            var allElements = singleElements.Concat(groupSortedElements).ToList();

            //Do Advanced Arrange with these objects

            float xMargin = LeftArrangeMargin;
            // Default margins are left 3, top 3, and right 3 plus 9 (plus 20 on matless material);
            // if any leaf is used for printing they become 20, 20, and right 20 in portrait or 30
            // in landscape.
            float yMargin = TopArrangeMargin;
            float rightMargin = RightArrangeMargin + (isMatlessMaterial ? 20 : 9);
            if (pathElements.Where(x => x is ICraftingElementLeaf  && 
                (((ICraftingElementLeaf)x).Usage == CraftingUsage.printing)).Count()!=0)
            {
                yMargin = 20;
                xMargin = 20;
                rightMargin = (isPortraitNotLandscape) ? 20 : 30;
            }

            var xPosition = xMargin;

            var yPosition = yMargin;

            // A negative width is treated as 0, which sends every unit back to the left margin.
            var documentWidth = (materialSizeWidthInMm < 0) ? 0 : materialSizeWidthInMm;

            foreach (var element in allElements)
            {                
                List<ICraftingDocumentElement> elementsInThisBounds = new List<ICraftingDocumentElement>();
                SKRect rc;
                float dx, dy;

                foreach (var item in pathElements)
                {
                   
                    // For an attached group, a path element belongs to the unit if any of its
                    // group ancestors is that group; otherwise the unit holds just the matching
                    // element.
                    if (element.IsAttachedGroupType())
                    {
                        for (var parent = item.Parent; parent.IsGroupType() == true; parent = parent.Parent)
                        {
                            if (parent.Equals(element))
                                elementsInThisBounds.Add(item);
                        }
                    }
                    else if (item.Equals(element))
                        {
                            elementsInThisBounds.Add(item);
                        }
                }
                rc = SKRect.Empty;
                dx = dy = 0;

                foreach (var item in elementsInThisBounds)
                {
                    if (item is ICraftingElementLeaf)
                    {
                        ICraftingElementLeaf filed = item as ICraftingElementLeaf;

                        // A leaf outside any group is rotated again here, starting from the
                        // orientation the earlier call chose.
                        if (item.Parent.IsGroupType() != true)
                        {
                            RotateUntilOptimize(item);
                        }

                        // Bounds include strokes and are taken under the element's total matrix;
                        // empty bounds are left out of the union.
                        var srcBounds = filed?.BoundingRectWithStrokesEtc(item.GetTotalMatrix()) ?? SKRect.Empty;

                        if (!srcBounds.IsEmpty)
                        {
                            // rc starts empty, so the first non-empty bounds seed it before the
                            // Union.
                            if (rc.IsEmpty)
                            {
                                rc = srcBounds;
                            }
                            rc.Union(srcBounds);
                        }
                    }
                }                                

                // A unit with no usable bounds is not placed and does not advance the cursor.
                if (!rc.IsEmpty)
                {
                    // Wraps when the unit plus the right margin would pass the width. With width
                    // 300, cursor at 280, a 20-wide unit and right margin 12, the total of 312
                    // exceeds 300, so x returns to the left margin.
                    if ((xPosition + rc.Width + rightMargin) > documentWidth)
                    {
                        xPosition = xMargin;
                    }
                    // y becomes the deepest bottom among earlier placements under this x span plus
                    // a gap of 2; when none overlap, y stays where the previous placement left it.
                    var maxYInXRange = LocatePreviousMaxYInGivenXRange(arrangedRectangles, xPosition, xPosition + rc.Width);
                    if (maxYInXRange != null)
                    {
                        yPosition = maxYInXRange.Value + AdditionalAdvancedArrangeMargin;
                    }
                    // The shift moves the union's top-left corner onto the cursor; every member
                    // gets the same dx and dy, so their relative layout is kept.
                    dx = -rc.Left + xPosition;
                    dy = -rc.Top + yPosition;

                    rc.Offset(dx, dy);
                    arrangedRectangles.Add(rc);

                    // Each member's own bounds, shifted, go into outputRects, replacing any
                    // earlier entry for that element.
                    foreach (var item in elementsInThisBounds)
                    {
                        var src = (item is ICraftingElementLeaf) ? (item as ICraftingElementLeaf)?.BoundingRectWithStrokesEtc(item.GetTotalMatrix()) : null;
                        if (src != null)
                        {
                            SKRect bds = (SKRect) src;
                            bds.Offset(dx, dy);
                            outputRects[item!] = bds;
                        }
                    }
                    // The next unit starts after this one's width plus the gap of 2.
                    xPosition = xPosition + rc.Width + AdditionalAdvancedArrangeMargin;
                }
            }
            System.Console.WriteLine("Advanced Arrange End ::: >>>>");
        }
        /// <summary>
        /// Searches for the rotation about the element's centre that makes it widest and least
        /// tall, in three passes: coarse, medium and fine. The pivot is fixed from the starting
        /// bounds, so every trial turns about the same point. getElementBounds must return a value,
        /// or reading Value throws InvalidOperationException.
        /// </summary>
        public void RotateUntilOptimize(ICraftingDocumentElement element)
        {
            var bounds = element.getElementBounds();
            float centerX = bounds.Value.MidX;
            float centerY = bounds.Value.MidY;

            // Initialize optimal macth to current dimensions
            SKPoint centerPoint = new SKPoint(centerX,centerY);
            // Starts from the current width and height, so the unrotated orientation is the
            // baseline that a rotation must beat.
            float minObservedWidth = element.getElementWidth();
            float maxObservedHeight = element.getElementHeight();
            float optimalRotationAngle = 0;
            // Rotating there and back in floats leaves rounding noise in the sizes; within this
            // much they count as equal.
            const float tieTolerance = 0.01f;

            // helper for CheckRotationImp
            void CheckRotation(float radians)
            {
                // Each candidate is applied to the element itself, measured, and then undone by
                // the opposite rotation about the same pivot.
                SKMatrix rotationsMatrix = SKMatrix.CreateRotation(radians, centerPoint.X,centerPoint.Y);
                element.TransformElement(rotationsMatrix);
                float elementWidth = element.getElementWidth();
                float elementHeight = element.getElementHeight();

                // A candidate wins when it is at least as wide and no taller than the best so far,
                // and wider or shorter; on a tie the earlier angle (0 first) is kept.
                if (elementWidth >= minObservedWidth - tieTolerance && elementHeight <= maxObservedHeight + tieTolerance
                    && (elementWidth > minObservedWidth + tieTolerance || elementHeight < maxObservedHeight - tieTolerance))
                {
                    // Example: a strip 10 wide and 40 tall, turned by π/2, measures 40 by 10; it
                    // is wider and shorter, so π/2 becomes the best angle.
                    minObservedWidth = elementWidth;
                    maxObservedHeight = elementHeight;
                    optimalRotationAngle = radians;
                }
                // Reverse the rotations changes to evaluate the next
                SKMatrix orginalMatrixRestorer = SKMatrix.CreateRotation( -radians, centerPoint.X, centerPoint.Y);
                element.TransformElement(orginalMatrixRestorer);
            }

            // perform rotations, Perform rotations by 45-degree increments
            for (int i = 0; i < 8; i++)
            {
                // Coarse pass covers 0° to 315° in 45° steps.
                CheckRotation((float)(i * Math.PI / 4));
            }

            // Further optimizatation on 15 degrees increments
            for (int i = -3; i <= 3; i++)
            {
                // optimalRotationAngle is read on each call, so once a step wins, later steps are
                // offset from the new best rather than from where this pass began.
                CheckRotation(optimalRotationAngle + (float)(i * Math.PI / 12));
            }

            // Final Ajustment on 1 degree increments
            for (int i = -15; i <= 15; i++)
            {
                // Fine pass covers ±15° in 1° steps around the best angle so far.
                CheckRotation(optimalRotationAngle + (float)(i * Math.PI / 180));
            }

            // Apply the optimal rotation
            SKMatrix finalRotationMatrix = SKMatrix.CreateRotation(optimalRotationAngle, centerPoint.X, centerPoint.Y);
            // Only this rotation stays on the element; every trial rotation was reversed.
            element.TransformElement(finalRotationMatrix);
        }
            /// <summary>
            /// Alignment needs at least two top-most selected elements.
            /// </summary>
            public bool CanAlign()
        {
            var selectedChildren = TopMostSelectedElements();

            if (selectedChildren.Count() < 2)
            {
                return false;
            }

            return true;
        }


        public void AlignLeft()
        {
            var selectedChildren = TopMostSelectedElements();
            foreach (var c in selectedChildren)
            {
                // Shifts each element by the most-left edge minus its own left edge. With edges at
                // 10 and 25, the second element moves by −15.
                c.TranslateElement( -c.CalculateTotalTransformedBounds(
                    c.GetLeafNodes()).Value.Left + CraftingExtensions.GetMostLeftEdge(selectedChildren), yDelta: 0);
            }
        }

        public void AlignCenter()
        {
            var selectedChildren = TopMostSelectedElements();

            // The target centre is the most-left edge plus half the value from GetWidestElement.
            var center = CraftingExtensions.GetMostLeftEdge(selectedChildren) + 
                CraftingExtensions.GetWidestElement(selectedChildren) / 2;

            foreach (var c in selectedChildren)
            {
                var bds = c.CalculateTotalTransformedBounds(
                    c.GetLeafNodes());
                // Both moves use bounds read before moving, so the net shift puts the left edge at
                // the centre minus half the width. For example, with most-left edge 10 and widest
                // 40, the centre is 30, and a 20-wide element ends with its left edge at 20.
                c.TranslateElement( -bds.Value.Left, 0);

                c.TranslateElement( center - bds.Value.Width / 2, 0);
            }
        }

        public void AlignRight()
        {
            var selectedChildren = TopMostSelectedElements();

            foreach (var c in selectedChildren)
            {
                var bds = c.CalculateTotalTransformedBounds(
                    c.GetLeafNodes());
                // Each element's right edge is moved onto the value from GetMostRightEdge.
                c.TranslateElement( 
                    CraftingExtensions.GetMostRightEdge(selectedChildren) - bds.Value.Right, 0);
            }
        }

        public void DistributeHorizontally()
        {
            try
            {
                List<ICraftingDocumentElement> distributedElements = TopMostSelectedElements().ToList();

                // Distribute yields pairs of list index and x offset, computed from left and right
                // bounds; ToList finishes it before any element is translated, so no bounds are
                // read after earlier moves.
                foreach (var (index, calculatedX) in DistributeAlgorithm.Distribute<ICraftingDocumentElement>
                    (distributedElements, s => s.getElementBounds().Value.Left, s => s.getElementBounds().Value.Right).ToList())
                {
                    distributedElements[index].TranslateElement((float)calculatedX, yDelta: 0);
                }
            }

            catch
            {
            }          

        }

        public void AlignTop()
        {
            var selectedChildren = TopMostSelectedElements();
            foreach (var c in selectedChildren)
            {
                var bds = c.CalculateTotalTransformedBounds(
                    c.GetLeafNodes());
                // Each element's top edge is moved onto the most-top edge.
                c.TranslateElement(0, CraftingExtensions.GetMostTopEdge(selectedChildren) - bds.Value.Top );
            }
        }

        public void AlignMiddle()
        {
            var selectedChildren = TopMostSelectedElements();
            // The middle line is the most-top edge plus half the value from GetTallestElement; as
            // in AlignCenter, the two moves use bounds read beforehand, so each element ends
            // centred on that line.
            var middle = CraftingExtensions.GetMostTopEdge(selectedChildren) + 
                CraftingExtensions.GetTallestElement(selectedChildren) / 2;

            foreach (var c in selectedChildren)
            {
                var bds = c.CalculateTotalTransformedBounds(
                    c.GetLeafNodes());
                c.TranslateElement(  0, -bds.Value.Top );

                c.TranslateElement( 0, middle - bds.Value.Height / 2);
            }
        }

        public void AlignBottom()
        {
            var selectedChildren = TopMostSelectedElements();
            foreach (var c in selectedChildren)
            {
                var bds = c.CalculateTotalTransformedBounds(
                    c.GetLeafNodes());
                // Each element's bottom edge is moved onto the most-bottom edge.
                c.TranslateElement( 0, CraftingExtensions.GetMostBottomEdge(selectedChildren) - bds.Value.Bottom );
            }
        }

        public void DistributeVertically()
        {
            try
            {
                List<ICraftingDocumentElement> distributedElements = TopMostSelectedElements().ToList();

                // Same scheme as DistributeHorizontally, using top and bottom bounds and applying
                // the offsets to y.
                foreach (var (index, calculatedY) in DistributeAlgorithm.Distribute<ICraftingDocumentElement>
                    (distributedElements, s => s.getElementBounds().Value.Top, s => s.getElementBounds().Value.Bottom).ToList())
                {
                    distributedElements[index].TranslateElement(  xDelta: 0,(float)calculatedY);
                }
            }

            catch
            {
            }
        }

        /// <summary>
        /// Moves the selected elements in the Elements order relative to a drop target. For start
        /// and end, the target is the root. For after, it is the element following the last unit.
        /// For before, it is the element preceding the first unit.
        /// </summary>
        public void MoveElements( InsertPosition insertPosition)
        {
            List<ICraftingDocumentElement> elementsToMove = new List<ICraftingDocumentElement>();

            // A selected element inside a non-root group contributes the group once; otherwise it
            // contributes itself, unless its parent is already listed.
            foreach (var item in Elements.Where(x => x.IsSelected == true))
            {
                if (item.Parent.Children.Count() > 0 && item.Parent != this.RootElement)
                {
                    if (!elementsToMove.Contains(item.Parent))
                    {
                        elementsToMove.Add(item.Parent);
                    }
                }
                else
                {
                    if (!elementsToMove.Contains(item.Parent))
                    {
                        elementsToMove.Add(item);
                    }
                }
            }

            var allElements = Elements.Select((element, index) => (element, index));

            // Positions in Elements of the chosen units, in Elements order; the query is lazy and
            // is evaluated when ReorderElements enumerates it.
            var sortedIndices = allElements.Where(ei => elementsToMove.Contains(ei.element)).Select(ei => ei.index);

            ICraftingDocumentElement elementOfDropTarget = this.RootElement;

            // FirstOrDefault on a value tuple yields (null, 0) when nothing matches, so the null
            // check is what separates a missing target from index 0.
            var dropTargetWithIndex = allElements.FirstOrDefault(ei => elementOfDropTarget.Equals(ei.element));
            int indexOfDropTarget = dropTargetWithIndex.index;

            if (dropTargetWithIndex.element == null)
                indexOfDropTarget = -1;

            if (insertPosition == InsertPosition.end || insertPosition == InsertPosition.start)
            {
                ReorderElements(indexOfDropTarget, sortedIndices, insertPosition);
            }

            if (insertPosition == InsertPosition.after)
            {
                // Already at the end: nothing comes after it to move past.
                if (!CanMoveElements(insertPosition)) return;
                var lastSelectedItem = elementsToMove.LastOrDefault();
                var lastSelectedElement = allElements.FirstOrDefault(x => x.element == lastSelectedItem);

                ICraftingDocumentElement elementAfterLastSelectedElement = null;

                // For a group, the drop target is skipped past its direct children. This assumes
                // the children sit right after the group in Elements and have no nested
                // descendants.
                if (lastSelectedElement.element.Children.Count() > 0)
                {
                    // Example: a group at index 4 with 2 children makes index 7 the drop target.
                    elementAfterLastSelectedElement = allElements
                        .ElementAt(lastSelectedElement.index + 1 + lastSelectedElement.element.Children.Count()).element;
                }
                else
                {
                    elementAfterLastSelectedElement = allElements
                        .ElementAt(lastSelectedElement.index + 1).element;
                }

                elementOfDropTarget = elementAfterLastSelectedElement;

                var targetElement = allElements.FirstOrDefault(ei => elementOfDropTarget.Equals(ei.element));
                indexOfDropTarget = targetElement.index;

                if (targetElement.element == null)
                    indexOfDropTarget = -1;

                ReorderElements(indexOfDropTarget, sortedIndices, insertPosition);
            }

            if (insertPosition == InsertPosition.before)
            {
                // Already at the start (index 0): nothing comes before it to move past.
                if (!CanMoveElements(insertPosition)) return;
                var firstSelectedItem = elementsToMove.FirstOrDefault();
                var firstSelectedElement = allElements.FirstOrDefault(x => x.element == firstSelectedItem);

                var elementBeforefirstSelectedElement = allElements
                        .ElementAt(firstSelectedElement.index - 1).element;

                ICraftingDocumentElement elementOfDropTarget2 = null;

                // If the preceding element belongs to a non-root group, the target jumps back over
                // that group. For example, with the first unit at 6 and a 2-child group whose last
                // child sits at 5, the target index is 3.
                if (elementBeforefirstSelectedElement.Parent.Children.Count() > 0
                    && elementBeforefirstSelectedElement.Parent != this.RootElement)
                {
                    elementOfDropTarget2 = allElements.ElementAt(
                        firstSelectedElement.index - elementBeforefirstSelectedElement.Parent.Children.Count() - 1).element;
                }
                else
                {
                    elementOfDropTarget2 = allElements
                        .ElementAt(firstSelectedElement.index - 1).element;
                }

                elementOfDropTarget = elementOfDropTarget2;

                var targetElement = allElements.FirstOrDefault(ei => elementOfDropTarget.Equals(ei.element));
                indexOfDropTarget = targetElement.index;

                if (targetElement.element == null)
                    indexOfDropTarget = -1;

                // The block is reordered to sit before the chosen target.
                ReorderElements(indexOfDropTarget, sortedIndices, insertPosition);
            }
        }
    }
    // end class
}
