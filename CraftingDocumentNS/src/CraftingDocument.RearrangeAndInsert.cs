/*
 * Lays out a document's cutting and printing leaf elements on a material of a given size, one
 * material colour at a time, and can also import PNG, JPEG and SVG content or add paths and
 * lettering. ApplyLayoutForCuttingWithRearrange removes the requested elements and places the
 * rest, either by auto-arranging them or by keeping their current positions. It then shifts each
 * placed element by a margin, can mirror it, and deletes any element whose bounds end up outside
 * the allowed area. When it is not auto-arranging, a second pass (ArrangeContentToTopLeft) can
 * move each colour's content towards the top-left corner. The static list craftingDocumentElements
 * is shared state: GetAllChildrens only appends to it, so each caller clears it first and then
 * reads it. The import methods size an empty document (width or height 0) from the content, and
 * otherwise shrink the content to fit before calling Insert.
 */
using SkiaSharp;
using System.Collections;
using System.Text;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument: ICraftingDocument
    {
        /// <summary>
        /// Flow of the method: set the margin fields, cap the material width to the machine, drop
        /// elementsToRemove, and set isSplitFinished. Then, for each distinct material colour,
        /// collect reference bounds (auto-arranged or current), move each element to those bounds
        /// plus a margin, optionally mirror it, and remove it if it falls outside the boundary.
        /// Last, if not auto-arranging and isToTopLeft is set, run the top-left pass. matname only
        /// selects the extra width and height taken off the area passed to the arranger.
        /// </summary>
        public void ApplyLayoutForCuttingWithRearrange(bool autoArrange, bool isFlipForReverse, bool isToTopLeft, float materialSizeWidthInMm, float materialSizeHeightInMm, bool isPortraitNotLandscape, Microsoft.Maui.Graphics.Color SelectedMaterialColor, float? machineMaxCuttingWidthInMm, bool isBoundryRequired = false, bool isMatlessMaterial = false, bool isNewCommandsRequired = false, List<ICraftingDocumentElement>? elementsToRemove = null, string matname="")
        {
            // Use isNewCommandsRequired to decide: if new commands -> 18; else (original) -> 26.
            MatlessMarginYValue = isNewCommandsRequired ? MarginY_Matless : MarginY_Prev;

            MatlessMarginXValue = isNewCommandsRequired ? MarginX_Matless : MarginX_Prev;
            // The usable width is the material width minus 3 mm on each side. If that is wider
            // than the machine can cut, the width is reduced so that the usable part equals the
            // machine maximum. Example: width 330, maximum 300 gives 324 > 300, so the width
            // becomes 306. A null maximum leaves the width unchanged.
            if (machineMaxCuttingWidthInMm != null && materialSizeWidthInMm - 3 - 3 > machineMaxCuttingWidthInMm)
            {
                materialSizeWidthInMm = machineMaxCuttingWidthInMm.Value + 3 + 3;
            }

            // This is a deferred LINQ query, so each later enumeration reads Elements again. It
            // keeps only leaf elements whose Usage is cutting or printing; containers and leaves
            // with other usages are never arranged.
            IEnumerable<ICraftingDocumentElement> leafElementsToArrange = Elements.Where(x => ((x is ICraftingElementLeaf && (x as ICraftingElementLeaf).Usage == CraftingUsage.cutting) || (x is ICraftingElementLeaf && (x as ICraftingElementLeaf).Usage == CraftingUsage.printing)));

            foreach (var elem in leafElementsToArrange)
            {
                // Elements are matched against elementsToRemove by Identifier, not by reference. A
                // match is detached from its parent's child list. A match whose parent is not a
                // container is left in place.
                if (elementsToRemove != null && elementsToRemove.Any(x => x.Identifier == elem.Identifier))
                {
                    if (elem.Parent is ICraftingDocumentElementWithChildren pr)
                    {
                        pr.GetChildList().Remove(elem);
                    }
                }

            }

            var elementsAfter = leafElementsToArrange;
            // elementsAfter is the same deferred query, so this count is taken after the removals
            // above. isSplitFinished becomes true only when no cutting or printing leaves remain.
            if (elementsAfter.Count() == 0)
            {
                isSplitFinished = true;
            }
            else
            {
                isSplitFinished = false;
            }
            Console.WriteLine("elementsAfter" + elementsAfter.Count().ToString());
            Console.WriteLine("elementsToRemove" + elementsToRemove?.Count());
            // Each colour in this sequence drives one pass of the loop below. Duplicates are
            // dropped using CraftingDocumentRGB's equality, while the loop matches elements to a
            // colour by Hex.
            var materialColors = elementsAfter.Select(x => x.MaterialColor()).Distinct();

            // Boundary test used when isBoundryRequired is false. A null rectangle counts as
            // inside, so elements without bounds are never removed by this check. Calling it also
            // rewrites MatlessMarginYValue and MatlessMarginXValue.
            bool IsInsideDefaultBoundry(SKRect? boundary)
            {
                if (boundary.HasValue)
                {
                    float _tolerance = 2;
                    SKRect b = boundary.Value;

                    // Use isNewCommandsRequired to decide: if new commands -> 18; else (original) -> 26.
                    MatlessMarginYValue = isNewCommandsRequired ? MarginY_Matless : MarginY_Prev;

                    // On the new-commands path, the X margin here is the literal 12 rather than
                    // MarginX_Matless, and this value stays in MatlessMarginXValue after the
                    // check.
                    MatlessMarginXValue = isNewCommandsRequired ? 12 : MarginX_Prev;

                    // Matless rule: left and top must reach the current matless margins, the right
                    // edge must stay MarginX_Prev from the material width, and the bottom 3 mm
                    // from the height. Otherwise the allowed area is left ≥ 3, top ≥ 5, right ≤
                    // width − 7 and bottom ≤ height − 5. Example: a 305 × 305 mat allows right
                    // edges up to 298 and bottoms up to 300.
                    if (isMatlessMaterial)
                    {
                        return b.Left >= MatlessMarginXValue && b.Top >= MatlessMarginYValue && b.Right <= materialSizeWidthInMm - MarginX_Prev && b.Bottom <= materialSizeHeightInMm - 3;
                    }
                    else
                        return b.Left >= 3 && b.Top >= 3 + _tolerance && b.Right <= materialSizeWidthInMm -
                       (3 + _tolerance + 2) && b.Bottom <= materialSizeHeightInMm - 5;
                }
                return true; // null boundary means we found nothing to check, so it's inside :-)
            }

            // Boundary test used when isBoundryRequired is true. Like the default test, it accepts
            // a null rectangle and sets the HalfInchMarginValue field as a side effect.
            bool IsInsideBoundry(SKRect? boundary)
            {
                HalfInchMarginValue = isNewCommandsRequired ? 5 : 12;

                if (boundary.HasValue)
                {
                    float _tolerance = 2;
                    SKRect b = boundary.Value;

                    // The top limit is HalfInchMarginValue + 3: 8 mm with new commands and 15 mm
                    // without. The other edges match the non-matless default test: left ≥ 3, right
                    // ≤ width − 7, bottom ≤ height − 5.
                    return b.Left >= 3 && b.Top >= HalfInchMarginValue + 3 && b.Right <= materialSizeWidthInMm -
                       (3 + _tolerance + 2) && b.Bottom <= materialSizeHeightInMm - 5;
                }
                return true; // null boundary means we found nothing to check, so it's inside :-)
            }

            // Each colour is handled on its own. originalBounds maps each element to be placed to
            // its reference rectangle, and only elements that appear in this map are moved,
            // mirrored or checked.
            foreach (var materialColor in materialColors)
            {
                var leafElementsToArrangeByMatchingColor = elementsAfter.Where(x => x.MaterialColor().Hex == materialColor.Hex);
                Dictionary<object, SKRect> originalBounds = new Dictionary<object, SKRect>();

                Dictionary<object, SKRect> originalBoundsWithStrokesEtc = new Dictionary<object, SKRect>();

                if (autoArrange)
                {
                    // With auto-arrange on, only the colour that matches SelectedMaterialColor
                    // (hex compared case-insensitively) is processed. Elements of every other
                    // colour are skipped for the whole pass and stay where they are.
                    if (!materialColor.Hex.ToLower().Equals(SelectedMaterialColor.ToHex().ToLower()))
                    {
                        continue;
                    }
                    // AdvancedArrangePathElements fills originalBounds through the ref parameter.
                    // It is given the material size minus the per-mat amounts from getLastWidth
                    // and getLastHeight. Example: a 305 × 305 area with "12-inch-by-12-inch"
                    // becomes 303 × 297.
                    AdvancedArrangePathElements(leafElementsToArrangeByMatchingColor, materialSizeWidthInMm-getLastWidth(matname), materialSizeHeightInMm-getLastHeight(matname), isPortraitNotLandscape, ref originalBounds);
                }
                else
                {
                    // Without auto-arrange, the reference rectangle is the element's current
                    // stroked bounds. The translation below is then just the margin offset. Leaves
                    // without bounds are not added and stay untouched.
                    foreach (var unArrangedElement in leafElementsToArrangeByMatchingColor)
                    {
                        if (unArrangedElement is ICraftingElementLeaf leafElement)
                        {
                            var boundingRect = leafElement.BoundingRectWithStrokesEtc(unArrangedElement.GetTotalMatrix());
                            if (boundingRect.HasValue)
                            {
                                originalBounds[unArrangedElement] = boundingRect.Value;
                            }
                        }
                    }
                }

                // Mirror about the vertical centre line of the material: shift so that x = W/2
                // becomes 0, negate x, then shift back, which maps x to W − x. Example: with W =
                // 300, x = 100 becomes −50, then 50, then 200.
                SKMatrix matrix = SKMatrix.CreateTranslation(-materialSizeWidthInMm * 0.5f, 0);
                matrix = matrix.PostConcat(SKMatrix.CreateScale(-1, 1));
                matrix = matrix.PostConcat(SKMatrix.CreateTranslation(materialSizeWidthInMm * 0.5f, 0));

                // On matless material the base margins come from MarginY_Matless and
                // MarginX_Matless; otherwise they are 3 (Y) and 1 (X). A required boundary
                // overrides both with 6 and 1 below.
                float _3mm = isMatlessMaterial ? MarginY_Matless : 3;
                float _1mm = isMatlessMaterial ? MarginX_Matless : 1;
                // Each element starts with a zero margin. Printing leaves keep zero. Cutting
                // leaves get the margin only when their parent is the root or when no printing
                // leaf is found next to them, so cuts that share a parent with printing stay
                // aligned to the print.
                foreach (var elem in originalBounds.Keys)
                {
                    float distanceFromBoundryX = 0;
                    float distanceFromBoundryY = 0;
                    SKRect original_bounds = originalBounds[elem];
                    if ((elem as ICraftingDocumentElement) != null)
                    {
                        if ((elem as ICraftingElementLeaf) is ICraftingElementLeaf leaf)
                        {
                            SKRect? newBoundsWithLeftTopStartingPoint = leaf.BoundingRectWithStrokesEtc((elem as ICraftingDocumentElement).GetTotalMatrix());
                            if (newBoundsWithLeftTopStartingPoint != null && newBoundsWithLeftTopStartingPoint.HasValue)
                            {
                                bool isFlipReverse = false;
                                bool isFlipReverseTotalMatrix = false;
                                if (leaf.Usage != CraftingUsage.printing)
                                {
                                    var parentSelem = (elem as ICraftingDocumentElement).Parent;
                                    if (parentSelem is ICraftingDocumentElementWithChildren parentSelemWithChildren)
                                    {
                                        bool isExist = parentSelem.Children.Where(x => x is GroupElement).Any() ? true : false;
                                        // A leaf directly under the root always gets the margin
                                        // and is marked IsTransformed.
                                        if (parentSelemWithChildren.IsRootElement)
                                        {
                                            distanceFromBoundryY = isBoundryRequired ? 6 : _3mm;
                                            distanceFromBoundryX = isBoundryRequired ? 1 : _1mm;
                                            (elem as ICraftingDocumentElement).IsTransformed = true;
                                        }
                                        else
                                        {
                                            // If any direct sibling is a printing leaf, the margin
                                            // stays zero and IsTransformed is not set.
                                            var isExist1 = parentSelem.Children.Where(x => x is ICraftingElementLeaf leafElement && leafElement.Usage == CraftingUsage.printing).Any() ? true : false;
                                            if (isExist1 == true)
                                            {
                                                distanceFromBoundryX = 0;
                                                distanceFromBoundryY = 0;
                                            }
                                            else
                                            {
                                                // With no group siblings there is nothing deeper to
                                                // inspect, so the margin applies.
                                                if (!isExist)
                                                {
                                                    distanceFromBoundryY = isBoundryRequired ? 6 : _3mm;
                                                    distanceFromBoundryX = isBoundryRequired ? 1 : _1mm;
                                                    (elem as ICraftingDocumentElement).IsTransformed = true;
                                                }
                                                else
                                                {
                                                    // The siblings include groups, so their non-group
                                                    // descendants are gathered into the shared static
                                                    // list. It is cleared first because GetAllChildrens
                                                    // only appends. A printing leaf anywhere in those
                                                    // groups keeps the margin at zero.
                                                    var childeleme = parentSelem.Children;
                                                    if (craftingDocumentElements != null)
                                                    {
                                                        if (craftingDocumentElements.Count() > 0)
                                                        {
                                                            craftingDocumentElements.Clear();
                                                        }
                                                    }
                                                    GetAllChildrens(childeleme);
                                                    if (craftingDocumentElements != null)
                                                    {
                                                        bool isUsageTypePrinting = craftingDocumentElements.Any(x => x is ICraftingElementLeaf leafElement && leafElement.Usage == CraftingUsage.printing) ? true : false;
                                                        if (isUsageTypePrinting == true)
                                                        {
                                                            distanceFromBoundryX = 0;
                                                            distanceFromBoundryY = 0;
                                                        }
                                                        else
                                                        {
                                                            distanceFromBoundryY = isBoundryRequired ? 6 : _3mm;
                                                            distanceFromBoundryX = isBoundryRequired ? 1 : _1mm;
                                                            (elem as ICraftingDocumentElement).IsTransformed = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        distanceFromBoundryY = isBoundryRequired ? 6 : _3mm;
                                                        distanceFromBoundryX = isBoundryRequired ? 1 : _1mm;
                                                        (elem as ICraftingDocumentElement).IsTransformed = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Mirroring depends on the mode. Auto-arranged elements are
                                // mirrored about their own centre, so they keep their place.
                                // Unarranged elements are mirrored across the whole material
                                // width.
                                if (isFlipForReverse)
                                {
                                    if (autoArrange)
                                    {
                                        isFlipReverseTotalMatrix = true;
                                    }
                                    else
                                    {
                                        isFlipReverse = true;
                                    }
                                }

                                // note: we seem to have to translate by the bounds taken from BoundingRectWithStrokesEtc()
                                var translateX = original_bounds.Left - (newBoundsWithLeftTopStartingPoint.Value.Left) + distanceFromBoundryX;
                                // The translation moves the element's current stroked top-left
                                // onto the reference top-left and adds the margin. Example:
                                // reference Left 10, current Left 40 and margin X 1 give
                                // translateX = −29, so the left edge lands at 11.
                                var translateY = original_bounds.Top - (newBoundsWithLeftTopStartingPoint.Value.Top) + distanceFromBoundryY;

                                (elem as ICraftingDocumentElement).TranslateElement(translateX, translateY);

                                // Bounds are measured again after the move, so the self-centred
                                // mirror uses the element's new position.
                                var newBounds = leaf.BoundingRectWithStrokesEtc((elem as ICraftingDocumentElement).GetTotalMatrix());

                                // Scaling by −1 about newBounds.MidX flips the element
                                // horizontally in place. Its bounds stay where they were, so the
                                // boundary check below sees the same box.
                                if (isFlipReverseTotalMatrix && newBounds.HasValue)
                                {
                                    SKMatrix matrixNew = SKMatrix.CreateTranslation(-newBounds.Value.MidX, 0);
                                    matrixNew = matrixNew.PostConcat(SKMatrix.CreateScale(-1, 1));
                                    matrixNew = matrixNew.PostConcat(SKMatrix.CreateTranslation(newBounds.Value.MidX, 0));


                                    (elem as ICraftingDocumentElement).TransformElement(matrixNew);
                                }

                                // Uses the material-wide mirror built before the loop. An element
                                // near the left edge ends up near the right edge.
                                if (isFlipReverse)
                                {
                                    (elem as ICraftingDocumentElement).TransformElement(matrix);
                                }
                                

                                // The boundary test is chosen by isBoundryRequired. An element
                                // outside it is removed from the document rather than moved back
                                // inside.
                                if (isBoundryRequired ? IsInsideBoundry((elem as ICraftingDocumentElement).getElementBounds()) : IsInsideDefaultBoundry((elem as ICraftingDocumentElement).getElementBounds()))
                                {
                                    Console.WriteLine("element is inside");
                                }
                                else
                                {
                                    Console.WriteLine("element is not inside");
                                    // If the element belongs to an attached group, the whole
                                    // top-most attached group is emptied, not just this element.
                                    // Cut pieces that are attached together are removed as a unit.
                                    if ((elem as ICraftingDocumentElement).Parent.TopMostAttachedGroupElement().IsAttachedGroupType())
                                    {
                                        Console.WriteLine("element is not inside attach");
                                        var attachedGroupChildren = (elem as ICraftingDocumentElement).Parent.TopMostAttachedGroupElement().Children;
                                        var lastIndex = attachedGroupChildren.Count() - 1;
                                        // Removal runs from the last index to the first, so
                                        // removing a child does not shift the indices still to be
                                        // visited.
                                        for (int i = lastIndex; i >= 0; i--)
                                        {
                                            if (attachedGroupChildren.ElementAt(i).Parent is ICraftingDocumentElementWithChildren element)
                                            {
                                                element.GetChildList().Remove(attachedGroupChildren.ElementAt(i));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // A standalone element outside the boundary is detached
                                        // only from its direct parent. A parent that is not a
                                        // container leaves it in the document.
                                        Console.WriteLine("element is not non inside attach");
                                        var parentElement = ((elem as ICraftingDocumentElement).Parent as ICraftingDocumentElementWithChildren);
                                        parentElement?.GetChildList().Remove(elem as ICraftingDocumentElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (!autoArrange)
            {
                // Second pass moves the content to the top left
                if (isToTopLeft)
                {
                    // The top-left pass considers every leaf of any usage except guide and
                    // capture-mat-guide paths. Leaves that are not path elements give a null
                    // PathType and are kept.
                    var children = Elements.Where(x => x is ICraftingElementLeaf)
                        .Where(x => ((x as ICraftingDocumentPathElement)?.PathType != CraftingPathType.guide))
                        .Where(x => ((x as ICraftingDocumentPathElement)?.PathType != CraftingPathType.capturematguide));
                    // White (255, 255, 255) is put first if it is not already present, so content
                    // of that colour is also moved even when no cutting or printing leaf had it.
                    var allMaterialColors =materialColors.ToList();
                    CraftingDocumentRGB matColour = new CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
                    if (!allMaterialColors.Contains(matColour))
                    {
                        allMaterialColors.Insert(0, matColour);
                    }
                    ArrangeContentToTopLeft(children, allMaterialColors, isBoundryRequired, isMatlessMaterial, isNewCommandsRequired);
                }
            }
        }

        /// <summary>
        /// Extra width taken off the arrange area for each mat key: 2 for the four named mats, and
        /// MarginX_Prev for "no-cutting-mat" and any unknown key, including the empty default of
        /// matname.
        /// </summary>
        public float getLastWidth (string key)
        {
            switch (key)
            {
                case "24-inch-by-12-inch-landscape":
                    return 2;
                case "24-inch-by-12-inch-portrait":
                    return 2;
                case "24-inch-by-24":
                    return 2;
                case "12-inch-by-12-inch":
                    return 2;
                case "no-cutting-mat":
                    return MarginX_Prev;
                default:
                    return MarginX_Prev;
            }
        }

        /// <summary>
        /// Extra height taken off the arrange area: MarginX_Prev for the two 24-by-12 keys,
        /// "no-cutting-mat" and unknown keys, and 8 for "24-inch-by-24" and "12-inch-by-12-inch".
        /// </summary>
        public float getLastHeight(string key)
        {
            switch (key)
            {
                case "24-inch-by-12-inch-landscape":
                    return MarginX_Prev;
                case "24-inch-by-12-inch-portrait":
                    return MarginX_Prev;
                case "24-inch-by-24":
                    return 8;
                case "12-inch-by-12-inch":
                    return 8;
                case "no-cutting-mat":
                    return MarginX_Prev;
                default:
                    return MarginX_Prev;
            }
        }

        /// <summary>
        /// For each colour, all matching elements are moved by one shared translation. This keeps
        /// their relative layout while the combined stroked bounds go near the top-left. The
        /// offsets come from a base of 3 (20 when printing is involved) plus a margin chosen by the
        /// same parent and sibling rules used in the main layout.
        /// </summary>
        private static void ArrangeContentToTopLeft(
    IEnumerable<ICraftingDocumentElement> leafElementsToArrange,
    IEnumerable<CraftingDocumentRGB> materialColors, bool isBoundryRequired = false, bool isMatlessMaterial = false, bool isNewCommandsRequired = false)
        {
            foreach (var materialColor in materialColors)
            {
                // _x and _y are reset for each colour but overwritten for each element, so the
                // values left by the last element that sets them decide that colour's margin.
                float _x = 0;
                float _y = 0;
                IEnumerable<ICraftingDocumentElement> leafElementsToArrangeByMatchingColor = leafElementsToArrange
                    .Where(x => x.MaterialColor().Hex == materialColor.Hex);
                // A colour with no matching elements is skipped. If the combined bounds are null,
                // nothing of that colour moves.
                if (leafElementsToArrangeByMatchingColor.Count() != 0)
                {
                    float _3mmX = 3;
                    float _3mmY = 3;
                    var boundsFinal = leafElementsToArrangeByMatchingColor.CalculateTotalTransformedBoundsWithStrokesEtc();
                    float _3mm = isMatlessMaterial ? MarginY_Matless : 3;
                    float _1mm = isMatlessMaterial ? MarginX_Matless : 1;
                    if (boundsFinal != null)
                    {
                        foreach (var element in leafElementsToArrangeByMatchingColor)
                        {
                            if (element != null)
                            {
                                if (element is ICraftingElementLeaf leaf)
                                {
                                    if (leaf.Usage == CraftingUsage.printing)
                                    {
                                        // A printing element raises the base offset from 3 mm to
                                        // 20 mm. The value is not reset, so every element of the
                                        // same colour moves by 20 mm.
                                        _3mmX = 20;
                                        _3mmY = 20;
                                    }
                                    else
                                    {
                                        // Cutting elements under the root get the margin: _x takes
                                        // the vertical value (6 or _3mm) and _y the horizontal one
                                        // (1 or _1mm), as used in the translation below.
                                        var parent_node = element.Parent;
                                        if (parent_node is ICraftingDocumentElementWithChildren chnode)
                                        {
                                            if (chnode.IsRootElement == true)
                                            {
                                                _x = isBoundryRequired ? 6 : _3mm;
                                                _y = isBoundryRequired ? 1 : _1mm;
                                                element.IsTransformed = true;
                                            }
                                            else
                                            {
                                                // A printing leaf among the direct siblings switches
                                                // the base to 20 and zeroes the margin.
                                                var uses = parent_node.Children.Any(x => (x as ICraftingElementLeaf)?.Usage == CraftingUsage.printing);
                                                if (uses == true)
                                                {
                                                    _3mmX = 20;
                                                    _3mmY = 20;
                                                    _x = 0;
                                                    _y = 0;
                                                }
                                                else
                                                {
                                                    // Group siblings are flattened into the shared
                                                    // static list, which is cleared first because
                                                    // GetAllChildrens only appends. A printing leaf
                                                    // found inside them switches to the 20 mm base with
                                                    // no margin.
                                                    var isExist = parent_node.Children.Any(x => x is GroupElement);
                                                    if (isExist)
                                                    {
                                                        var c2 = parent_node.Children.Where(x => x is GroupElement);
                                                        if (craftingDocumentElements != null)
                                                        {
                                                            if (craftingDocumentElements.Count() > 0)
                                                            {
                                                                craftingDocumentElements.Clear();
                                                            }
                                                        }
                                                        GetAllChildrens(parent_node?.Children);
                                                        if (craftingDocumentElements != null)
                                                        {
                                                            bool isUsageTypePrinting = craftingDocumentElements.Any(y => y is ICraftingElementLeaf leafElement && leafElement.Usage == CraftingUsage.printing) ? true : false;
                                                            if (isUsageTypePrinting == true)
                                                            {
                                                                _3mmX = 20;
                                                                _3mmY = 20;
                                                                _x = 0;
                                                                _y = 0;
                                                            }
                                                            else
                                                            {
                                                                _x = isBoundryRequired ? 6 : _3mm;
                                                                _y = isBoundryRequired ? 1 : _1mm;
                                                                element.IsTransformed = true;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _x = isBoundryRequired ? 6 : _3mm;
                                                            _y = isBoundryRequired ? 1 : _1mm;
                                                            element.IsTransformed = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        _x = isBoundryRequired ? 6 : _3mm;
                                                        _y = isBoundryRequired ? 1 : _1mm;
                                                        element.IsTransformed = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // When printing is involved, cut elements stay aligned with the print.
                        if (_3mmX == 20)
                        {
                            _x = 0;
                            _y = 0;
                        }
                        // The horizontal shift uses _3mmY and _y, and the vertical shift uses
                        // _3mmX and _x. Example: bounds Left 50 and Top 40, root parent, no
                        // boundary, not matless: _xx = 3 − 50 + 1 = −46 and _yy = 3 − 40 + 3 =
                        // −34, so the content lands at (4, 6). With printing it lands at (20, 20).
                        float _xx = _3mmY - boundsFinal.Value.Left + _y;
                        float _yy = _3mmX - boundsFinal.Value.Top + _x;
                        SKMatrix mat = SKMatrix.CreateTranslation(_xx, _yy);
                        // The matching query is copied into a list before anything is transformed,
                        // so the set of elements moved stays fixed during the loop.
                        foreach (var element in leafElementsToArrangeByMatchingColor.ToList())
                        {
                            if (element != null && element is ICraftingElementLeaf)
                            {
                                element.TransformElement(mat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursively walks the given elements. Groups are descended into but never added
        /// themselves; every other element is appended to the static craftingDocumentElements list.
        /// The list is not cleared here, and the input must be non-null.
        /// </summary>
        public static void GetAllChildrens (IEnumerable<ICraftingDocumentElement> element)
        {
            foreach (var ss in element)
            {
                if (ss is GroupElement)
                {
                    GetAllChildrens((ss as GroupElement).Children);
                }
                else
                {
                    craftingDocumentElements.Add(ss);
                }
            }
        }


        /// <summary>
        /// Only records the canvas size in millimetres; elements are neither changed nor created.
        /// </summary>
        public void SetupEmptyDocument(float canvasWidthInMm, float canvasHeightInMm)
        {
            _widthInMm = canvasWidthInMm;
            _heightInMm = canvasHeightInMm;
        }

        /// <summary>
        /// The stream is read from its current position into memory and decoded as a raster image.
        /// The result goes to SetSelectedImagesData instead of being inserted into the document.
        /// </summary>
        public void EditPngOrJpg(Stream stream, string objectName)
        {
            using MemoryStream ms = new MemoryStream(32768);

            stream.CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);


            RasterImageElement result = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());

            SetSelectedImagesData(result);
        }

        /// <summary>
        /// Sizes an empty document (width or height 0) to the image bounds plus 20 mm. Example: a
        /// 100 × 50 image gives a 120 × 70 canvas. A document that already has a size is left
        /// unchanged, and an image without bounds counts as 0 × 0.
        /// </summary>
        public void  SetPngOrJpgSizes (Stream stream)
        {
            using MemoryStream ms = new MemoryStream(32768);
            stream.CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);

            var result1 = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());
            SKRect s = result1.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));
            if (_widthInMm == 0 || _heightInMm == 0)
            {
                _widthInMm = s.Width + 20;
                _heightInMm = s.Height + 20;
            }
        }

        /// <summary>
        /// An image inserted into an empty document sets the canvas to the image bounds plus 20 mm
        /// and keeps scale 1. Otherwise the image is shrunk to fit within 90% of the canvas.
        /// </summary>
        public void InsertPngOrJpg(Stream stream, string objectName)
        {
            using MemoryStream ms = new MemoryStream(32768);

            stream.CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);

            var result = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());
            result.Name = objectName ?? "";
            SKRect bounds = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));
            float scale = 1;

            if (_widthInMm == 0 || _heightInMm == 0)
            {
                _widthInMm = bounds.Width + 20;
                _heightInMm = bounds.Height + 20;
            }
            else
            {
                float borderMarginProp = 0.9f; // boundary margin proportion
                float width = borderMarginProp * _widthInMm;
                float height = borderMarginProp * _heightInMm;
                // Max(…, 1) keeps a zero-sized image from dividing by zero. Example: a 300 × 300
                // canvas gives a 270 × 270 area; a 540 × 135 image gives min(0.5, 2) = 0.5.
                scale = Math.Min(width / Math.Max(bounds.Width, 1), height / Math.Max(bounds.Height, 1));
            }

            // Only shrinking is applied. Images that already fit are never enlarged.
            if (scale < 1)
            {
                result.TransformElement(SKMatrix.CreateScale(scale, scale));
            }

            SKRect s = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));

            // The centre is measured after scaling and passed to Insert together with the element.
            Insert(new[] { result }, (s.MidX, s.MidY));
        }

        /// <summary>
        /// Works like InsertPngOrJpg, except that an empty document takes the given canvas size.
        /// </summary>
        public void InsertPngOrJpgForCaptureMatGuide(Stream stream, string objectName, 
            float canvasWidthInMm, float canvasHeightInMm)
        {
            using MemoryStream ms = new MemoryStream(32768);

            stream.CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);

            var result = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());
            result.Name = objectName ?? "";
            SKRect bounds = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));
            float scale = 1;

            if (_widthInMm == 0 || _heightInMm == 0)
            {
                // For a capture-mat guide, a new document takes the given canvas size rather than
                // the image size, and the guide (the photo of the whole mat) covers it.
                _widthInMm = canvasWidthInMm;
                _heightInMm = canvasHeightInMm;
                // The image is stretched separately on each axis to cover the canvas exactly.
                // Example: a 200 × 100 image on a 300 × 300 canvas is scaled by 1.5 and 3. scale
                // stays 1 on this path, so no further shrink follows.
                result.TransformElement(SKMatrix.CreateScale(canvasWidthInMm / Math.Max(bounds.Width, 1), canvasHeightInMm / Math.Max(bounds.Height, 1)));
            }
            else
            {
                float borderMarginProp = 0.9f; // boundary margin proportion
                float width = borderMarginProp * _widthInMm;
                float height = borderMarginProp * _heightInMm;
                scale = Math.Min(width / Math.Max(bounds.Width, 1), height / Math.Max(bounds.Height, 1));
            }

            if (scale < 1)
            {
                result.TransformElement(SKMatrix.CreateScale(scale, scale));
            }

            SKRect s = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));

            Insert(new[] { result }, (s.MidX, s.MidY));
        }

        /// <summary>
        /// The bytes are decoded as UTF-8 text and given to EmbeddedSvgElement.Create with the
        /// optional DPI. An empty document is sized to the SVG bounds plus 20 mm. Unlike raster
        /// images, an SVG is never scaled down to fit an existing canvas.
        /// </summary>
        public void InsertSVG (Stream stream, string objectName, int? DPI)
        {
            using MemoryStream ms = new MemoryStream(32768);

            stream.CopyTo(ms);
            ms.Seek(0, SeekOrigin.Begin);

            var result = EmbeddedSvgElement.Create(Encoding.UTF8.GetString(ms.ToArray()), DPI);
            result.Name = objectName ?? "";
            SKRect bounds = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));
            if (_widthInMm == 0 || _heightInMm == 0)
            {
                _widthInMm = bounds.Width + 20;
                _heightInMm = bounds.Height + 20;
            }

            SKRect s = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));

            Insert(new[] { result }, (s.MidX, s.MidY));
        }

        /// <summary>
        /// Changes only the recorded canvas size. Existing elements keep their positions and are
        /// not checked against the new size.
        /// </summary>
        public void ChangeDocumentSize(float newCanvasWidthInMm, float newCanvasHeightInMm)
        {
            _widthInMm = newCanvasWidthInMm;
            _heightInMm = newCanvasHeightInMm;
        }

       
        /// <summary>
        /// Applies the lettering properties to every selected lettering element; other selected
        /// elements are ignored.
        /// </summary>
        public bool UpdateLettering(string text, string font, string fontStyle, decimal? sizeInMm, int? gap, double? lineHeight, LetteringAlignment? alignment)
        {
            bool isUpdated = false;
            foreach (var selElem in SelectedObjects)
            {
                if (selElem is ICraftingDocumentLetteringElement selLetter)
                {
                    // Every lettering element gets the call, even after one has reported a change.
                    // The result is true if at least one reported a change.
                    if (selLetter.SetLetteringProperties(text, font, fontStyle, sizeInMm, gap, lineHeight, alignment))
                    {
                        isUpdated = true;
                    }
                }
            }
            return isUpdated;
        }

      

        /// <summary>
        /// The fill colour also becomes the path's MaterialColor, so the path is grouped by that
        /// colour in the layout methods above.
        /// </summary>
        public void AddPath(string pathData, CraftingDocumentRGB fill, FillRule fillRule, CraftingDocumentRGB? strokeColor, float? strokeWidthInMm, string? addToNamedElement, CraftingMatrix? transform, CraftingDocumentRGB? fillColor=null)
        {
            PathElement result = new PathElement()
            {
                Fill = fill,
                FillRule = fillRule,
                Stroke = strokeColor,
                StrokeWidth = strokeWidthInMm,
                MaterialColor = fill
            };
            result.SetPathD(pathData);
            if (transform != null)
            {
                result.Transform = transform;
            }
            if (addToNamedElement != null)
            {
                // If several elements share the name, the last one in enumeration order receives
                // the path.
                var addTo = Enumerate.Where(x => x?.Name?.Equals(addToNamedElement) == true).LastOrDefault();
                if (addTo != null && addTo is ICraftingDocumentElementWithChildren eltWithChildren)
                {
                    eltWithChildren.GetChildList().Add(result);
                    return;
                }
                // This is reached both when no element has the name and when the last match cannot
                // hold children.
                throw new IndexOutOfRangeException("Couldn't find element with name=" + addToNamedElement);
            }
            // Without a target name, the path is appended directly to the root element.
            _rootElement.GetChildList().Add(result);
        }

        /// <summary>
        /// Stores the batch id in _batchId.
        /// </summary>
        public void SetBatchId(int batchId)
        {
            _batchId = batchId;
        }

        /// <summary>
        /// The new lettering is created already selected and takes its path styling from
        /// pathProperties and its layout from letteringProperties.
        /// </summary>
        public void AddLettering(string text, LetteringProperties letteringProperties, PathProperties pathProperties, CraftingDocumentRGB materialColor)
        {
            LetteringElement result = new LetteringElement()
            {
                Letters = text,
                PathType = pathProperties.PathType,
                PenType = pathProperties.PenType,
                Fill = pathProperties.Fill,
                FillRule = pathProperties.FillRule,
                Stroke = pathProperties.Stroke,
                StrokeWidth = pathProperties.StrokeWidth,
                StrokeOpacity = pathProperties.StrokeOpacity,
                GuideColor = pathProperties.GuideColor,
                MaterialColor = materialColor,
                IsSelected = true
            };
            result.SetLetteringProperties(text, letteringProperties, true);

            SKRect bounds = result.TightTransformedBoundingRect() ?? (new SKRect(0, 0, 0, 0));
            // The combined bounds of the current selection are read before the new element is
            // inserted. If nothing yields bounds, the lettering's own centre is used unchanged.
            var totalBounds = SelectedObjects.CalculateTotalTransformedBounds();

            if (totalBounds != null)
            {
                // First shift: moves the box up by half its height plus 5 mm. Example: Top 0 and
                // height 20 give MidY 10, so the offset is −15. Second shift: adds the gap between
                // the canvas centre and the selection's horizontal centre and bottom edge.
                bounds.Offset(0, bounds.Top - bounds.MidY-5);
                bounds.Offset((WidthInMm / 2) - totalBounds.Value.MidX, (HeightInMm / 2) - totalBounds.Value.Bottom);
            }
            

            // The adjusted box centre is passed to Insert together with the new element.
            Insert(new[] { result }, (bounds.MidX, bounds.MidY));
        }


        /// <summary>
        /// Adds SVG markup without any scaling or canvas sizing, and nothing is added when Create
        /// returns null.
        /// </summary>
        public void AddEmbeddedSvg(string svg, string? addToNamedElement, CraftingMatrix? transform)
        {
            EmbeddedSvgElement result = EmbeddedSvgElement.Create(svg);
            if (result == null) return;

            if (transform != null)
            {
                result.Transform = transform;
            }
            // Name lookup and the exception follow the same rules as in AddPath.
            if (addToNamedElement != null)
            {
                var addTo = Enumerate.Where(x => x?.Name?.Equals(addToNamedElement) == true).LastOrDefault();
                if (addTo != null && addTo is ICraftingDocumentElementWithChildren eltWithChildren)
                {
                    eltWithChildren.GetChildList().Add(result);
                    return;
                }
                throw new IndexOutOfRangeException("Couldn't find element with name=" + addToNamedElement);
            }

            // ForMultiply is set only for SVGs added to the root, because an SVG added to a named
            // element returns before this check.
            if (this.MultiplyProperties.MultiplyEnabled)
            {
                result.ForMultiply = true;
            }
            _rootElement.GetChildList().Add(result);
        }
    }
}
