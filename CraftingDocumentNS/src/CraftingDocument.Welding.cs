/*
 * Combines and splits the path elements of a crafting document. It welds several path elements
 * into one even-odd path, splits an element with several subpaths into one element per subpath,
 * and turns lettering into one path per letter. Every operation edits the element tree in place:
 * it inserts new elements into the parent's child list and then removes the originals.
 * RootElement.VerifyParents and an empty-group cleanup run after the edits so that parent links
 * and groups stay consistent. The selection-based methods read SelectedObjects, while the
 * WithoutSelection variants act on all path elements of a document that is passed in. The
 * WithoutSelection weld first inserts a helper group beside the first element with a closed path
 * and maps every subpath into that group's coordinate space. It then unites the paths and passes
 * the result to UngroupElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SkiaSharp;

using static CraftingDocumentNS.ElementFactory;

namespace CraftingDocumentNS
{
    /// <summary>
    /// Represents a document that contains SVG elements.
    /// </summary>
	public partial class CraftingDocument : ICraftingDocument
	{
        #region nonmouse
        /// <summary>
        /// Returns false with no element removed when fewer than two elements own a closed subpath,
        /// when no parent list can take the helper group, when no path data comes back, or when
        /// MergePaths yields null. On success the originals are replaced by a single selected
        /// PathElement.
        /// </summary>
        private bool MergeElements(IEnumerable<ICraftingDocumentElement> elements)
        {
            var closedPathElements = ElementsContainingClosedPaths(elements);

            // Elements that hold only open paths can still be carried along in `elements`, but
            // they don't count towards the two that welding needs.
            if (closedPathElements.Count() < 2)
            {
                return false;
            }

            ICraftingDocumentElement? groupElement = null;

            // Only the first closed-path element whose parent has a child list is used. The helper
            // group is inserted at that element's own index, so it takes the element's place in
            // the drawing order.
            foreach (var element in closedPathElements)
            {
                var parentGroup = element.Parent;

                if (parentGroup is ICraftingDocumentElementWithChildren parentWithChildren)
                {
                    groupElement = new GroupElement();

                    var index = parentWithChildren.GetChildList().IndexOf(element);
                    parentWithChildren.GetChildList().Insert(index, groupElement);

                    groupElement.Parent = parentGroup;

                    break;
                }
            }

            if (groupElement is not ICraftingDocumentElementWithChildren groupWithChildren)
            {
                return false;
            }

            // The path data is requested against the helper group's total matrix, the frame of the
            // group that will hold the combined element.
            var pathElementsAndPathData = GetPathElementsPathData(elements, groupElement.GetTotalMatrix());

            if (pathElementsAndPathData.Count() == 0)
            {
                return false;
            }

            // The name, path properties and material colour come from the first path element in
            // `elements`. White (255, 255, 255) is used only if none of them is a path element.
            string? combinedElementName = null;
            PathProperties combinedElementProperties = new();
            var rgb = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };

            foreach (var element in elements)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    combinedElementName = element.Name;
                    combinedElementProperties.SetPathProperties(pathElement);
                    rgb = pathElement.MaterialColor;

                    break;
                }
            }

            var combinedPath = MergePaths(pathElementsAndPathData);

            if (combinedPath is null)
            {
                return false;
            }

            // Even-odd fill keeps enclosed areas of the merged geometry as holes. The identifier
            // comes from the first input, whatever its type, and the element is resize-locked if
            // any input is.
            var combinedPathElement = new PathElement
            {
                Name = combinedElementName,
                FillRule = FillRule.evenodd,
                SvgPathData = combinedPath.ToSvgPathData(),
                IsDisableResize = elements.Any(x => x.IsDisableResize) ? true : false,
                Identifier = elements.ElementAt(0).Identifier
            };

            combinedPathElement.SetPathProperties(combinedElementProperties, rgb);

            combinedPathElement.Parent = groupElement;
            groupWithChildren.GetChildList().Add(combinedPathElement);
            var ischeck = false;
            // The combined element stays unselected while the originals are removed and is marked
            // selected only after the removal loop.
            combinedPathElement.IsSelected = false;

            // Reverse buffers the whole sequence before it yields anything, so removing elements
            // from their parents' child lists doesn't change what this loop visits. Each original
            // is removed from its own parent, which need not be the helper group's parent.
            foreach (var element in elements.Reverse())
            {
                // A single protected original is enough to make the combined element protected.
                if (element is ICraftingElementProtectable protectedElement && protectedElement.IsProtected)
                {
                    ischeck = true;
                }
                var parentGroup = element.Parent;
                // If any selected object is resize-locked, every selected object is locked, and so
                // is every descendant of a selected group. This runs once per original and has the
                // same outcome each time.
                IEnumerable<ICraftingDocumentElement> list = this.SelectedObjects.Where(x => x is not null);
                if (list.Any(x => x.IsDisableResize))
                {
                    list.ToList().ForEach(i =>
                    {
                        if (i.IsGroupType())
                        {
                            i.Enumerate().ToList().ForEach(x => { x.IsDisableResize = true; });
                        }
                        i.IsDisableResize = true;
                    });
                }

                ((parentGroup as ICraftingDocumentElementWithChildren)!).GetChildList().Remove(element);
            }
            combinedPathElement.IsSelected = true;
            combinedPathElement.IsProtected = ischeck;
            UngroupElement(combinedPathElement);
            // Removing the originals can leave their former groups empty, so parent verification
            // and group cleanup run only after all tree edits.
            RootElement.VerifyParents();
            CleanupEmptyGroups();

            return true;
        }

        /// <summary>
        /// The check for two path elements is a quick exit. MergeElements then also requires two of
        /// them to contain a closed subpath.
        /// </summary>
        public bool WeldSelectedPaths()
        {
            var selection = SelectedObjects.Where(x => x is ICraftingDocumentPathElement);

            if (selection.Count() < 2)
            {
                return false;
            }

            return MergeElements(selection);
        }
        public void WeldAttachedPathsOfType(CraftingPathType pathType)
        {
            // Pairs each path element of the requested PathType with its top-most attached group.
            // The query is deferred, so the code below runs it again each time it uses it.
            var elements = Enumerate.Where(x => x is ICraftingDocumentPathElement).Select(x => x as ICraftingDocumentPathElement).Where(x => x.PathType == pathType).Select(x => x as ICraftingDocumentElement).Select(x => (element: x, attachedGroup: x.TopMostAttachedGroupElement()));

            // Pairs whose top-most attached element is not a group are left out. Distinct ensures
            // each group is welded only once.
            var groups = elements.Where(elementAndAttachedGroup => elementAndAttachedGroup.attachedGroup.IsGroupType()).Select(elementAndAttachedGroup => elementAndAttachedGroup.attachedGroup).Distinct();

            if (groups.Count() < 1)
            {
                return;
            }

            // Each group is welded separately, so paths from different attached groups never
            // merge. A group holding fewer than two closed-path elements stays unchanged, because
            // MergeElements returns false before it edits anything.
            foreach (var group in groups)
            {
                var elementsInGroup = elements.Where(elementAndAttachedGroup => elementAndAttachedGroup.attachedGroup == group).Select(elementAndAttachedGroup => elementAndAttachedGroup.element);
                MergeElements(elementsInGroup);
            }
        }
        #endregion
        #region mouse
        /// <summary>
        /// Returns true as soon as one selected path element has non-empty path data that splits
        /// into two or more subpaths. Visiting them in reverse order doesn't change the result.
        /// </summary>
        public bool CanUncombine()
        {
            var selection = SelectedObjects.Where(x => x is ICraftingDocumentPathElement);

            foreach (var element in selection.Reverse())
            {
                if (element is ICraftingDocumentPathElement pathElement
                    && !string.IsNullOrEmpty(pathElement.SvgPathData)
                    && ElementFactory.GetIndividualPaths(pathElement.SvgPathData).Count() >= 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits each selected path element that has two or more subpaths into one PathElement per
        /// subpath, placed where the original stood. It then removes those originals and selects
        /// the new pieces, and returns false if nothing was split.
        /// </summary>
        public bool Uncombine()
        {
            var selection = SelectedObjects.Where(x => x is ICraftingDocumentPathElement);

            // Copies the name and protection from the source. The resize lock is set when any
            // selected path element is locked, not only the source.
            PathElement CreatePathElement(ICraftingDocumentElement src, SKPath skPath)
            {
                var ischeck = false;
                if (src is ICraftingElementProtectable protectedElement)
                {
                    ischeck = protectedElement.IsProtected;
                }
                return new PathElement
                {
                    Name = src.Name,
                    IsProtected = ischeck,
                    SvgPathData = skPath.ToSvgPathData(),
                    IsDisableResize = selection.Any(x => x.IsDisableResize) ? true : false,
                };
            }

            if (selection.Count() == 0)
            {
                return false;
            }

            var pathElementsAndPathData = GetPathElementsPathData(selection);
            var removedElements = new List<ICraftingDocumentElement>();
            var addedElements = new List<ICraftingDocumentElement>();

            // The pairs list holds one entry per subpath, so Distinct is needed to visit each
            // original once.
            foreach (var element in pathElementsAndPathData.Select(paths => paths.element).Distinct().ToList())
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var parentGroup = element.Parent;

                    // Elements whose parent has no child list are not split.
                    if (parentGroup is ICraftingDocumentElementWithChildren effectiveParentGroup)
                    {
                        var index = effectiveParentGroup.GetChildList().IndexOf(element);

                        // Properties and colour are read once per original and handed to every
                        // piece cut from it.
                        PathProperties combinedElementProperties = new PathProperties();
                        combinedElementProperties.SetPathProperties(pathElement);
                        CraftingDocumentRGB rgb = pathElement.MaterialColor;

                        var pathElements = pathElementsAndPathData.Where(x => x.element == element);

                        // An element with a single subpath is kept as it is.
                        if (pathElements.Count() >= 2)
                        {
                            // Inserting at the same index in reverse restores the original order.
                            // Subpaths A, B, C are inserted as C, then B, then A at index i, which
                            // leaves A, B, C at i to i+2 and pushes the original to i+3.
                            foreach (var path in pathElements.Reverse())
                            {
                                var combinedPathElement = CreatePathElement(element, path.path);

                                combinedPathElement.SetPathProperties(combinedElementProperties, rgb);
                                // Each piece copies the original's Transform and parent, so it is
                                // drawn in the same frame as the original.
                                combinedPathElement.Transform = element.Transform;

                                combinedPathElement.Parent = parentGroup;
                                effectiveParentGroup.GetChildList().Insert(index, combinedPathElement);

                                addedElements.Add(combinedPathElement);
                            }

                            removedElements.Add(element);
                        }
                    }
                }
            }

            // No element had two or more subpaths, so the tree has not been touched.
            if (removedElements.Count == 0)
            {
                return false;
            }

            // Originals are removed in a second pass, after all insertions. This way every
            // insertion index was taken while the originals were still in their lists.
            foreach (var element in selection.Reverse())
            {
                if (removedElements.Contains(element))
                {
                    var parentGroup = element.Parent;
                    (parentGroup as ICraftingDocumentElementWithChildren)!.GetChildList().Remove(element);
                }
            }

            // Only the new pieces are marked selected here.
            foreach (var toBecomeSelectedElement in addedElements)
            {
                toBecomeSelectedElement.IsSelected = true;
            }

            RootElement.VerifyParents();
            CleanupEmptyGroups();

            return true;
        }

        /// <summary>
        /// Replaces each selected lettering element with a group named after its letters. The group
        /// holds one selected PathElement per letter, carrying the lettering's properties, colour,
        /// transform and protection. Returns false when nothing was converted.
        /// </summary>
        public bool ConvertLetteringToPaths()
        {
            var selection = SelectedObjects.Where(x => x is ICraftingDocumentLetteringElement);

            if (selection.Count() == 0)
            {
                return false;
            }

            var integratedLettering = false;
            var convertedElements = new List<ICraftingDocumentElement>();

            foreach (var element in selection)
            {
                // Only elements that are both path and lettering elements are converted. Other
                // lettering elements are passed over.
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (element is ICraftingDocumentLetteringElement lettering)
                    {
                        // If GroupElement doesn't return a container, the element is ungrouped
                        // again and skipped, so it stays unconverted.
                        var group = GroupElement(element);
                        if (group is not ICraftingDocumentElementWithChildren groupWithChildren)
                        {
                            UngroupElement(element);
                            continue;
                        }

                        if (group is GroupElement effectiveGroup)
                        {
                            effectiveGroup.Name = lettering.Letters;
                        }

                        List<PathElement> letters = new List<PathElement>();

                        // Null entries are dropped. Only a null result from GetLetteringPaths
                        // falls back to splitting the element's own path data into subpaths, with
                        // one PathElement per subpath.
                        var letteringPaths = lettering.GetLetteringPaths()?.Where(p => p != null);
                        if (letteringPaths == null)
                        {
                            foreach (var path in ElementFactory.GetIndividualPaths(pathElement.SvgPathData))
                            {
                                letters.Add(new PathElement() { Name = element.Name, SvgPathData = path });
                            }
                        }
                        else
                        {
                            foreach (var path in letteringPaths)
                            {
                                letters.Add(new PathElement() { Name = element.Name, SvgPathData = path.ToSvgPathData() });
                            }
                        }


                        // Properties, colour and protection are read from the lettering once and
                        // applied to every letter.
                        PathProperties properties = new PathProperties();
                        properties.SetPathProperties(pathElement);
                        CraftingDocumentRGB rgb = pathElement.MaterialColor;
                        var ischeck = false;
                        if (pathElement is ICraftingElementProtectable protectedElement)
                        {
                            ischeck = protectedElement.IsProtected;
                        }

                        // Letters are appended to the group's child list in the order their paths
                        // were produced, and each one is marked selected.
                        foreach (var letter in letters)
                        {
                            letter.SetPathProperties(properties, rgb);
                            letter.Transform = element.Transform;
                            letter.Parent = group;
                            letter.IsProtected = ischeck;
                            letter.IsSelected = true;
                            groupWithChildren.GetChildList().Add(letter);
                        }

                        integratedLettering = true;
                        convertedElements.Add(element);
                    }
                }
            }

            if (!integratedLettering)
            {
                return false;
            }

            // Converted originals are removed from their current parents only after every selected
            // element has been processed.
            foreach (var element in selection.Reverse())
            {
                if (!convertedElements.Contains(element))
                {
                    continue;
                }
                var parentGroup = element.Parent;
                (parentGroup as ICraftingDocumentElementWithChildren).GetChildList().Remove(element);
            }

            RootElement.VerifyParents();
            CleanupEmptyGroups();

            return true;
        }
        #endregion

        #region new weldings (without selection) - refactored
        /// <summary>
        /// Filters to the path elements that contain at least one closed path.
        /// </summary>
        private IEnumerable<ICraftingDocumentElement> ElementsContainingClosedPathsWithoutSelection(IEnumerable<ICraftingDocumentElement> elements)
        {
            // Because this is an iterator method, nothing runs until it is enumerated, and each
            // enumeration parses the path data again. Callers that call Count and then loop
            // therefore parse it twice.
            foreach (var element in elements)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var individualPaths = ElementFactory.GetIndividualPaths(pathElement.SvgPathData);
                    bool isClosed = false;
                    
                    // The loop stops at the first closed subpath, since one is enough for the
                    // element to qualify.
                    foreach (var path in individualPaths)
                    {
                        var skPath = SKPath.ParseSvgPathData(path);
                        if (ElementFactory.IsPathClosed(skPath))
                        {
                            isClosed = true;
                        }
                        if (isClosed)
                            break;
                    }
                    
                    if (isClosed)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Parses path data without applying any transformation matrix.
        /// </summary>
        private IEnumerable<(ICraftingDocumentElement element, SKPath skPath)> GetPathElementsPathDataWithoutSelection(IEnumerable<ICraftingDocumentElement> elements)
        {
            // Yields one pair per subpath in element order, with coordinates exactly as written in
            // the path data. Neither the element's own transform nor its parents' is applied.
            foreach (var element in elements)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var individualPaths = ElementFactory.GetIndividualPaths(pathElement.SvgPathData);
                    foreach (var path in individualPaths)
                    {
                        var skPath = SKPath.ParseSvgPathData(path);
                        // No transformation applied
                        yield return (element, skPath);
                    }
                }
            }
        }

        /// <summary>
        /// Transform paths to the effective matrix space of a reference group.
        /// tr = pathTotal · inv(groupTotal), then path.Transform(tr)
        /// </summary>
        private IEnumerable<(ICraftingDocumentPathElement, SKPath)>
            GetPathElementsPathDataWithoutSelection(IEnumerable<ICraftingDocumentElement> pathElements,
                                                    SKMatrix groupMatrix)
        {
            foreach (var doc in pathElements)
            {
                // The total matrix is read for every element, but only path elements use it.
                var pathMatrix = doc.GetTotalMatrix();

                // PostConcat applies pathMatrix first and the inverted group matrix second. This
                // maps path coordinates through document space into the group's local space. For
                // example, a path total translation of (10,0) and a group total translation of
                // (4,0) give a translation of (6,0).
                if (doc is ICraftingDocumentPathElement pathElement)
                {
                    // Transform path into the group’s coordinate system
                    var tr = pathMatrix.PostConcat(groupMatrix.Invert());

                    foreach (var data in ElementFactory.GetIndividualPaths(pathElement.SvgPathData))
                    {
                        var skPath = SKPath.ParseSvgPathData(data);
                        skPath.Transform(tr);
                        yield return (pathElement, skPath);
                    }
                }
            }
        }

        /// <summary>
        /// Combines paths into one; paths of later elements are added reversed
        /// once a closed path with the same direction as the first closed path is seen.
        /// </summary>
        private SKPath CombinePathsWithoutSelection(IEnumerable<(ICraftingDocumentPathElement element, SKPath path)> paths)
        {
            // Returns null when `paths` is empty.
            SKPath result = null;

            // Cutter semantics using opposite winding:
            PathDirection expectedDirection = PathDirection.Unknown; // first closed path determines it
            ICraftingDocumentPathElement? firstElement = null;
            ICraftingDocumentPathElement? lastElement = null;
            bool useOppositeWinding = false;    // the “cutter” state

            // Example: element A has one closed path, and element B has a closed path with the
            // same direction followed by an open path. A sets the expected direction and is added
            // directly. B's closed path matches that direction, so both it and B's following open
            // path are added reversed.
            foreach (var (element, skPath) in paths)
            {
                // Set expected direction from the first closed path
                if (expectedDirection == PathDirection.Unknown && ElementFactory.IsPathClosed(skPath))
                {
                    expectedDirection = ElementFactory.GetPathDirection(skPath);
                    firstElement = element;
                }

                bool shouldAddReverse = false;

                // Paths that come before the first closed path have no reference direction yet and
                // are always added directly.
                if (firstElement != null)
                {
                    // Paths of the first element are always added directly
                    if (!ReferenceEquals(element, firstElement))
                    {
                        // lastElement changes only on a closed path. An element's open paths that
                        // come before its first closed path therefore still hit this reset.
                        if (!ReferenceEquals(element, lastElement))
                        {
                            // Entering a different element that is not the cutter element:
                            // start in “add” mode for direct adding.
                            useOppositeWinding = false;
                        }

                        // Close encountered: might be cutting
                        if (ElementFactory.IsPathClosed(skPath))
                        {
                            // If the direction matches the expected direction,
                            // then reversed-add (cut) is required
                            if (ElementFactory.GetPathDirection(skPath) == expectedDirection)
                            {
                                // A closed path with the opposite direction leaves the flag as it
                                // is. It is still added reversed if an earlier closed path of the
                                // same element set the flag.
                                useOppositeWinding = true;
                            }

                            // Remember which element this cutter belongs to
                            lastElement = element;
                        }
                        // On the open path after that, apply using the current winding state
                        shouldAddReverse = useOppositeWinding;
                    }
                }

                // actual combination
                if (result == null)
                {
                    // The very first path becomes the result instance itself, so later AddPath
                    // calls extend that same SKPath object.
                    result = skPath;
                }
                else if (shouldAddReverse)
                {
                    result.AddPathReverse(skPath);
                }
                else
                {
                    result.AddPath(skPath);         // no reverse = add
                }
            }

            return result;
        }


        /// <summary>
        /// Merges the closed paths of each element and unites them; open paths are appended unchanged.
        /// </summary>
        private SKPath MergePathsWithoutSelection(IEnumerable<(ICraftingDocumentPathElement element, SKPath path)> paths)
        {
            // Entries are grouped into runs of consecutive pairs that belong to the same element,
            // compared by reference. Each run's closed paths are gathered into one SKPath and
            // united with the result when the run ends. Open paths are set aside and appended
            // after all unions, so the boolean operations never change them.
            var result = new SKPath();
            SKPath? currentClosedIntersection = null;
            ICraftingDocumentPathElement? currentElement = null;
            var openPaths = new List<SKPath>();

            foreach (var (element, skPath) in paths)
            {
                if (currentElement == null)
                {
                    currentElement = element;
                }

                // A new element ends the previous run. Example: A has two closed paths, and B has
                // one closed and one open path. When B arrives, the result becomes A's two paths
                // united with the empty path. At the end it becomes B's closed path united with
                // that, and B's open path is appended.
                if (element != currentElement)
                {
                    if (currentClosedIntersection != null)
                    {
                        // Unite the previous element's closed paths with the result
                        result = currentClosedIntersection.Op(result, SKPathOp.Union);
                    }
                    currentClosedIntersection = null;
                    currentElement = element;
                }

                if (ElementFactory.IsPathClosed(skPath))
                {
                    if (currentClosedIntersection == null)
                    {
                        // Op reads this gathered path with SKPath's default Winding fill type, so
                        // all closed paths of one element enter the union as a single shape.
                        currentClosedIntersection = new SKPath();
                    }
                    // Collect all closed paths of the current element
                    currentClosedIntersection.AddPath(skPath);
                }
                else
                {
                    // Keep open paths separate
                    openPaths.Add(skPath);
                }
            }

            // Unite the last element's closed paths
            if (currentClosedIntersection != null)
            {
                // The last run is never followed by a change of element, so it is united here.
                result = currentClosedIntersection.Op(result, SKPathOp.Union);
            }

            // Add open paths
            foreach (var openPath in openPaths)
            {
                // Open paths are appended after the union, which keeps them outside the boolean
                // operation.
                result.AddPath(openPath);
            }

            return result;
        }

        /// <summary>
        /// Checks that the document holds at least two path elements containing closed paths.
        /// </summary>
        private bool CanWeldSelectedPathsWithoutSelection(ICraftingDocument craftingDocument)
        {
            // Looks at all elements of the given document rather than at the selection. The first
            // check counts path elements and the second counts only those with a closed subpath.
            var selection = craftingDocument.Elements.Where(x => x is ICraftingDocumentPathElement);
            if (selection.Count() < 2)
            {
                return false;
            }

            var containingClosedPaths = ElementsContainingClosedPathsWithoutSelection(selection);
            if (containingClosedPaths.Count() < 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Merges the given elements into a single path element, using SKPath.Op for the union of closed paths.
        /// </summary>
        private bool MergeElementsWithoutSelection(IEnumerable<ICraftingDocumentElement> elements, ICraftingDocument craftingDocument)
        {
            // Follows the same steps as MergeElements, with four differences. Subpaths come from
            // the matrix-aware WithoutSelection helper and are united by
            // MergePathsWithoutSelection. The resize lock is spread over `elements` rather than
            // SelectedObjects. The final parent check and cleanup use the passed document.
            var closedPathElements = ElementsContainingClosedPathsWithoutSelection(elements);

            if (closedPathElements.Count() < 2)
            {
                return false;
            }

            ICraftingDocumentElement? groupElement = null;

            // As in MergeElements, the helper group goes into the parent of the first qualifying
            // element, at that element's index.
            foreach (var element in closedPathElements)
            {
                var parentGroup = element.Parent;

                if (parentGroup is ICraftingDocumentElementWithChildren parentWithChildren)
                {
                    groupElement = new GroupElement();

                    var index = parentWithChildren.GetChildList().IndexOf(element);
                    parentWithChildren.GetChildList().Insert(index, groupElement);

                    groupElement.Parent = parentGroup;

                    break;
                }
            }

            if (groupElement is not ICraftingDocumentElementWithChildren groupWithChildren)
            {
                return false;
            }

            // Every subpath is moved into the helper group's space, so elements with different
            // transforms line up before they are united.
            var pathElementsAndPathData = GetPathElementsPathDataWithoutSelection(elements, groupElement.GetTotalMatrix());

            if (pathElementsAndPathData.Count() == 0)
            {
                return false;
            }

            string? combinedElementName = null;
            PathProperties combinedElementProperties = new();
            var rgb = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };

            foreach (var element in elements)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    combinedElementName = element.Name;
                    combinedElementProperties.SetPathProperties(pathElement);
                    rgb = pathElement.MaterialColor;

                    break;
                }
            }

            var combinedPath = MergePathsWithoutSelection(pathElementsAndPathData);

            if (combinedPath is null)
            {
                return false;
            }

            // As in MergeElements, the new element gets even-odd fill and the first input's
            // identifier, and it is resize-locked if any input is.
            var combinedPathElement = new PathElement
            {
                Name = combinedElementName,
                FillRule = FillRule.evenodd,
                SvgPathData = combinedPath.ToSvgPathData(),
                IsDisableResize = elements.Any(x => x.IsDisableResize) ? true : false,
                Identifier = elements.ElementAt(0).Identifier
            };

            combinedPathElement.SetPathProperties(combinedElementProperties, rgb);

            combinedPathElement.Parent = groupElement;
            groupWithChildren.GetChildList().Add(combinedPathElement);
            combinedPathElement.IsSelected = false;

            var notPathElementCheck = false;
            // Reverse buffers `elements` before the loop starts, so removing children from their
            // parents doesn't change what is visited.
            foreach (var element in elements.Reverse())
            {
                if (element is ICraftingElementProtectable protectedElement && protectedElement.IsProtected)
                {
                    notPathElementCheck = true;
                }
                var parentGroup = element.Parent;
                // If any input is resize-locked, every input and every descendant of an input
                // group are locked before removal.
                IEnumerable<ICraftingDocumentElement> list = elements.Where(x => x is not null);
                if (list.Any(x => x.IsDisableResize))
                {
                    list.ToList().ForEach(i =>
                    {
                        if (i.IsGroupType())
                        {
                            i.Enumerate().ToList().ForEach(x => { x.IsDisableResize = true; });
                        }
                        i.IsDisableResize = true;
                    });
                }

                ((parentGroup as ICraftingDocumentElementWithChildren)!).GetChildList().Remove(element);
            }
            // The combined element is protected if any removed original was protected.
            combinedPathElement.IsSelected = true;
            combinedPathElement.IsProtected = notPathElementCheck;
            UngroupElement(combinedPathElement);

            // Parent verification and empty-group cleanup run on the passed document's tree.
            craftingDocument.RootElement.VerifyParents();
            CleanupEmptyGroupsWithoutSelection(craftingDocument);

            return true;
        }

        /// <summary>
        /// Welds all path elements of the document, or ungroups the last element when not welding.
        /// </summary>
        public ICraftingDocument WeldSelectedPathsWithoutSelection(ICraftingDocument craftingDocument, bool IsWeld)
        {
            // When welding, GroupWithoutSelection runs first and its root is kept in
            // rootElementWithoutSelection, and only afterwards are path elements read from
            // Elements. Otherwise only the last element of Elements goes to
            // UngroupElementWithoutSelection, which receives null when the document has no
            // elements.
            if (IsWeld)
            {
                GroupWithoutSelection(false, craftingDocument);
                rootElementWithoutSelection = craftingDocument.RootElement;

                // Use all document elements, not just selection
                var elements = craftingDocument.Elements.Where(x => x is ICraftingDocumentPathElement);
                // The same document is returned whether or not a weld took place, so the return
                // value doesn't show whether anything changed.
                if (elements.Count() < 2)
                {
                    return craftingDocument; // Need at least 2 paths to weld
                }

                // The bool result of MergeElementsWithoutSelection is not used.
                MergeElementsWithoutSelection(elements, craftingDocument);
                return craftingDocument;
            }
            else
            {
                // Ungrouping operation
                UngroupElementWithoutSelection(craftingDocument.Elements.LastOrDefault());
                return craftingDocument;
            }
        }
        #endregion
    }
}
