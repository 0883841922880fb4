/*
 * Moves selected elements in the z-order, lays path elements out on a sheet of material, reads and
 * writes the ccm XML format, and combines selected path elements into one. The move commands pick
 * the top-most selected elements and a neighbouring unselected one as drop target, then hand both
 * to ReorderElements, which maps them to positions in Elements. ArrangePathElements places each
 * unit's bounds in rows and calls FindPreviousMaxYInGivenXRange to stack it below earlier
 * placements. OpenCCM and SaveCCM share the version, the mm-suffixed size attributes and
 * invariant-culture numbers. Combining maps every selected path into one coordinate space and
 * merges the subpaths with CombinePaths into a single even-odd path element.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument : ICraftingDocument
    {
        /// <summary>
        /// Reports whether the selection can move toward the start or the end of Elements. A
        /// selected element whose parent is not the root is represented by that parent, so a
        /// grouped selection moves as its group; otherwise the element stands for itself.
        /// Duplicates are skipped. Start and before need the first such element not to be at index
        /// 0. End and after need the last one not to be at the final index and not to be the parent
        /// of the final element.
        /// </summary>
        public bool CanMoveElements(InsertPosition insertPosition)
        {
            var indexedElements = Elements.Select((element, index) => (element, index));
            List<ICraftingDocumentElement> elementsToMove = new();
            foreach (var item in Elements.Where(x => x.IsSelected))
            {
                if (item.Parent.Children.Count() > 0 && item.Parent != RootElement)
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

            switch (insertPosition)
            {
                case InsertPosition.start:
                case InsertPosition.before:
                    // When no element matches, FirstOrDefault gives the default tuple, whose index
                    // is 0, so this case reports false.
                    var target = indexedElements.FirstOrDefault(x => x.element == elementsToMove.FirstOrDefault());
                    if (target.index != 0)
                    {
                        return true;
                    }
                    break;

                case InsertPosition.end:
                case InsertPosition.after:
                    // A miss again gives index 0, which equals the last index only when Elements
                    // has a single entry.
                    var x = indexedElements.FirstOrDefault(x => x.element == elementsToMove.LastOrDefault());

                    int index_base = x.index;
                    var last = indexedElements.LastOrDefault();
                    int index_compare = last.index;
                    // Also refuses when the final element of Elements is a child of the element
                    // being moved, so its block already reaches the end.
                    if (index_base != index_compare && last.element.Parent != x.element)
                    {
                        return true;
                    }
                    break;
                // Any other position value can never move.
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Turns element references into positions in Elements and passes them to the index-based
        /// ReorderElements overload. A null or absent drop target becomes -1. The indices of the
        /// elements to move are listed in Elements order, not in the order they were given.
        /// </summary>
        bool ReorderElements(ICraftingDocumentElement elementOfDropTarget, IEnumerable<ICraftingDocumentElement> elementsToMove, InsertPosition insertPosition)
        {
            var indexedElements = Elements.Select((element, index) => (element, index));
            var indexOfElementsToMove = indexedElements.Where(ei => elementsToMove.Contains(ei.element)).Select(ei => ei.index);
            int? indexOfDropTarget = -1;
            if (elementOfDropTarget != null)
            {
                var ei = indexedElements.FirstOrDefault(ei => elementOfDropTarget.Equals(ei.element));
                indexOfDropTarget = ei.index;
                // FirstOrDefault yields a default tuple with index 0 when nothing matches, so a
                // null element is what marks a miss here.
                if (ei.element == null)
                {
                    indexOfDropTarget = -1;
                }
            }
            return ReorderElements((int)indexOfDropTarget, indexOfElementsToMove, insertPosition);
        }

        /// <summary>
        /// True when at least one element comes before the first top-most selected element in the
        /// direction of travel. The counter ends as that element's one-based position, scanning
        /// from the end of Elements when moving forward and from the start when moving back. For
        /// example, if the first element is selected and the move is backward, the counter is 1 and
        /// the result is false.
        /// </summary>
        public bool CanMoveElements(bool moveForward)
        {
            var selectedElements = TopMostSelectedElements();

            if (!selectedElements.Any())
            {
                return false;
            }

            int start_in_z_order = 0;
            foreach (var item in moveForward ? Elements.Reverse() : Elements)
            {
                ++start_in_z_order;
                if (selectedElements.Contains(item))
                {
                    break;
                }
            }
            return start_in_z_order > 1;
        }

        /// <summary>
        /// A null drop target with the start position sends the top-most selection to the start of
        /// Elements.
        /// </summary>
        public bool MoveElementsToBack()
        {
            ICraftingDocumentElement elementOfDropTarget = null;
            var elementsToMove = TopMostSelectedElements();
            return ReorderElements(elementOfDropTarget, elementsToMove, InsertPosition.start);
        }

        /// <summary>
        /// Finds the nearest top-most unselected element before the first selected one and inserts
        /// the selection next to it, moving the selection one step back.
        /// </summary>
        public bool MoveElementsBackwards()
        {
            ICraftingDocumentElement elementOfDropTarget = null;
            var elementsToMove = TopMostSelectedElements();
            if (!elementsToMove.Any())
            {
                return false;
            }

            var unselectedTopMost = TopMostUnselectedElements();
            // The scan stops at the first element to move, so elementOfDropTarget ends as the last
            // qualifying element seen before it.
            foreach (var item in Elements)
            {
                if (elementsToMove.Contains(item))
                {
                    break;
                }
                if (unselectedTopMost.Contains(item))
                {
                    elementOfDropTarget = item;
                }
            }
            InsertPosition insertPosition = InsertPosition.before;
            // Nothing unselected lies below the selection, so it falls back to the start.
            if (elementOfDropTarget == null)
            {
                insertPosition = InsertPosition.start;
            }

            if (elementOfDropTarget != null)
            {
                var parentOfTarget = elementOfDropTarget.Parent;
                var parentOfLastMove = elementsToMove.First().Parent;
                // When the target and the first moved element have different parents, the
                // selection goes after the target instead of before it.
                if (parentOfTarget != parentOfLastMove)
                {
                    insertPosition = InsertPosition.after;
                }
            }
            return ReorderElements(elementOfDropTarget, elementsToMove, insertPosition);
        }

        /// <summary>
        /// Mirrors MoveElementsBackwards, scanning Elements from the end. The drop target is the
        /// nearest top-most unselected element after the last selected one, and by default the
        /// selection is inserted after it.
        /// </summary>
        public bool MoveElementsForwards()
        {
            ICraftingDocumentElement elementOfDropTarget = null;
            var elementsToMove = TopMostSelectedElements();

            if (!elementsToMove.Any())
            {
                return false;
            }

            var unselectedTopMost = TopMostUnselectedElements();
            foreach (var item in Elements.Reverse())
            {
                if (elementsToMove.Contains(item))
                {
                    break;
                }
                if (unselectedTopMost.Contains(item))
                {
                    elementOfDropTarget = item;
                }
            }
            InsertPosition insertPosition = InsertPosition.after;
            if (elementOfDropTarget == null)
            {
                insertPosition = InsertPosition.end;
            }

            if (elementOfDropTarget != null)
            {
                var parentOfTarget = elementOfDropTarget.Parent;
                // Compares against the last moved element, the one nearest the target in this
                // direction, and switches to before when the parents differ.
                var parentOfLastMove = elementsToMove.Last().Parent;
                if (parentOfTarget != parentOfLastMove)
                {
                    insertPosition = InsertPosition.before;
                }
            }

            return ReorderElements(elementOfDropTarget, elementsToMove, insertPosition);
        }

        /// <summary>
        /// A null drop target with the end position puts the selection at the end of Elements.
        /// </summary>
        public bool MoveElementsToFront()
        {
            ICraftingDocumentElement elementOfDropTarget = null;
            var elementsToMove = TopMostSelectedElements();

            return ReorderElements(elementOfDropTarget, elementsToMove, InsertPosition.end);
        }

        /// <summary>
        /// Returns the largest Bottom among placed rects that overlap the open range xMin..xMax
        /// horizontally, or null if none do. Rects are scanned newest first, and the scan ends
        /// after the second rect found whose Left is exactly 0. For example, rects spanning 0..50
        /// (bottom 30) and 60..90 (bottom 40), tested against the range 40..70, both overlap, so
        /// the result is 40.
        /// </summary>
        float? FindPreviousMaxYInGivenXRange(List<SKRect> outputRects, float xMin, float xMax)
        {
            float? result = null;
            bool bailIfZero = true;

            var reversed = outputRects.AsEnumerable().Reverse();
            foreach (var rect in reversed)
            {
                // Touching edges do not count: a rect whose Right equals xMin is ignored.
                if (rect.Left < xMax && rect.Right > xMin)
                {
                    if (result == null)
                    {
                        result = rect.Bottom;
                    }
                    else
                    {
                        result = Math.Max((float)result, rect.Bottom);
                    }
                }
                // This check runs after the overlap test, so the rect that stops the scan still
                // contributes.
                if (rect.Left == 0)
                {
                    if (!bailIfZero)
                    {
                        break;
                    }
                    bailIfZero = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Lays path elements out side by side on a sheet of the given width and records each
        /// element's shifted bounds in outputRects. Elements are grouped by their highest
        /// attached-group ancestor, so an attached group is placed as one unit. Each unit's bounds
        /// go left to right with a gap of 2, wrap to a new row when the slice margin would pass the
        /// sheet width, and drop to 2 below any earlier unit covering the same x range.
        /// </summary>
        void ArrangePathElements(IEnumerable<ICraftingDocumentElement> pathElements, float materialSizeWidthInMm, float materialSizeHeightInMm, bool isPortraitNotLandscape, ref Dictionary<object, SKRect> outputRects)
        {
            List<SKRect> rects = new();

            List<ICraftingDocumentElement> leafParentsInPath = new();
            // For each element, climbs while the parent is a group and remembers the highest
            // attached group on the way. Elements with no attached-group ancestor stand for
            // themselves.
            foreach (var element in pathElements)
            {
                ICraftingDocumentElement highestParent = null;

                var p = element;
                // Go up to the top most group you find
                while (p.Parent.IsGroupType())
                {
                    if (p.Parent.IsAttachedGroupType())
                    {
                        highestParent = p.Parent;
                    }
                    p = p.Parent;
                }

                if (highestParent == null)
                {
                    highestParent = element;
                }

                leafParentsInPath.Add(highestParent);
            }

            var distinctPath = leafParentsInPath.Distinct();

            float xMargin = 9;
            float yMargin = 9;
            float sliceMargin = 9;
            // Margins default to 9. If any element is a leaf used for printing, both margins
            // become 20 and the slice margin becomes 20 in portrait or 30 in landscape.
            if (pathElements.Any(x => (x as ICraftingElementLeaf)?.Usage == CraftingUsage.printing))
            {
                yMargin = 20;
                xMargin = 20;
                sliceMargin = isPortraitNotLandscape ? 20 : 30;
            }

            var x = xMargin;
            var y = yMargin;

            var materialSizeX = materialSizeWidthInMm;
            // A negative width is clamped to 0. With a width of 0 every unit fails the wrap test
            // and returns to xMargin, so the units stack in one column.
            if (materialSizeX < 0f)
            {
                materialSizeX = 0f;
            }

            foreach (var element in distinctPath)
            {
                List<ICraftingDocumentElement> orderedG = new();

                foreach (var ie in pathElements)
                {
                    // For an attached group, collects every path element that has that group among
                    // its group ancestors; otherwise the unit is just the element itself.
                    if (element.IsAttachedGroupType())
                    {
                        var p = ie.Parent;
                        // Go up to the top most group you find
                        while (p.IsGroupType())
                        {
                            if (p.Equals(element))
                            {
                                orderedG.Add(ie);
                            }

                            p = p.Parent;
                        }
                    }
                    else
                    {
                        if (ie.Equals(element))
                        {
                            orderedG.Add(ie);
                        }
                    }
                }

                // Unites the transformed bounds of the unit's leaves, strokes included. A unit
                // with no measurable leaf is not placed and gets no output rect.
                SKRect srt = SKRect.Empty;

                foreach (var e in orderedG)
                {
                    if (e is ICraftingElementLeaf)
                    {
                        SKRect rect = (e as ICraftingElementLeaf).BoundingRectWithStrokesEtc((e.GetTotalMatrix())) ?? SKRect.Empty;
                        if (!rect.IsEmpty)
                        {
                            if (srt.IsEmpty)
                            {
                                srt = rect;
                            }

                            srt.Union(rect);
                        }
                    }
                }

                var dx = 0f;
                var dy = 0f;

                if (!srt.IsEmpty)
                {
                    var newBounds = srt;

                    // Wrap test example: with margins of 9, a sheet 100 wide and x at 61, a unit
                    // 50 wide needs 61 + 50 + 9 = 120, which is more than 100, so x returns to 9.
                    if (x + newBounds.Width + sliceMargin > materialSizeX)
                    {
                        x = xMargin;
                    }

                    // Only rects already placed are searched. With no overlap, y stays where the
                    // previous unit left it, starting at yMargin.
                    var previousMaxY = FindPreviousMaxYInGivenXRange(rects, x, x + newBounds.Width);
                    if (previousMaxY != null)
                    {
                        y = (float)previousMaxY + 2;
                    }

                    // dx and dy move the unit's top-left corner to (x, y). The same shift is
                    // applied to each member's own bounds below, so members keep their positions
                    // relative to each other.
                    dx = -(float)newBounds.Left + x;
                    dy = -(float)newBounds.Top + y;

                    newBounds.Offset(dx, dy);

                    rects.Add(newBounds);

                    foreach (var item in orderedG)
                    {
                        var loweredRect = (item as ICraftingElementLeaf).BoundingRectWithStrokesEtc((item.GetTotalMatrix()));
                        if (loweredRect is not null)
                        {
                            var rectOut = loweredRect.Value;
                            rectOut.Offset(dx, dy);
                            // Results are keyed by element, so a later placement of the same
                            // element overwrites an earlier one.
                            outputRects[item] = rectOut;
                        }
                    }
                    // The next unit starts 2 to the right of this one.
                    x = x + newBounds.Width + 2;
                }
            }
        }

        /// <summary>
        /// Replaces the document's contents and size with those read from a ccm XML stream. All
        /// parsing and validation run first; the root children, width and height are assigned only
        /// at the end, so any exception leaves the current document as it was. Invalid XML, bad
        /// structure and an unaccepted version all raise CraftingDocumentOpenSaveException.
        /// </summary>
        public void OpenCCM(Stream stream)
        {
            var doc = new XmlDocument();

            float widthInMm = default;
            float heightInMm = default;
            List<ICraftingDocumentElement> rootCraftingElements;

            try
            {
                doc.Load(stream);
            }
            catch (Exception e)
            {
                throw new CraftingDocumentOpenSaveException("Failed in OpenCCM - not valid xml.", e);
            }

            // Always throws, with a null cause, unlike the version check below, which passes
            // newerVersion.
            void RaiseBadStructure(string extraInfo)
            {
                throw new CraftingDocumentOpenSaveException("Failed in OpenCCM - bad ccm structure - " + extraInfo, default(CraftingDocumentOpenSaveException.ECause?));
            }

            if (doc == null || doc.DocumentElement?.Name?.Equals("ccm") is not true)
            {
                RaiseBadStructure("missing ccm element");
            }

            // read the width and height
            var wstr = doc.DocumentElement.GetAttribute("width");
            // The width must carry an mm suffix. For example, "210.5mm" parses to 210.5 under the
            // invariant culture, while a comma as the decimal separator fails.
            if (!wstr.EndsWith("mm"))
            {
                RaiseBadStructure("missing or bad ccm.width");
            }
            wstr = wstr.Substring(0, wstr.Length - 2);
            if (float.TryParse(wstr, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var w_result))
            {
                widthInMm = w_result;
            }
            else
            {
                RaiseBadStructure("missing or bad ccm.width");
            }

            var hstr = doc.DocumentElement.GetAttribute("height");
            if (!hstr.EndsWith("mm"))
            {
                RaiseBadStructure("missing or bad ccm.height");
            }
            // The height follows the same rule as the width: an mm suffix, then an
            // invariant-culture float.
            hstr = hstr.Substring(0, hstr.Length - 2);
            if (float.TryParse(hstr, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var h_result))
            {
                heightInMm = h_result;
            }
            else
            {
                RaiseBadStructure("missing or bad ccm.height");
            }

            // read the version
            var version = doc.DocumentElement.GetAttribute("version");
            if (version == null)
            {
                RaiseBadStructure("missing ccm.version");
            }
            // Only a decimal point is allowed, with no sign or exponent. Equality is by value, so
            // "1", "1.0" and "1.00" all pass. Any other value, including a lower one, is reported
            // with the newerVersion cause.
            if (!decimal.TryParse(version, System.Globalization.NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var version_result))
            {
                RaiseBadStructure("bad ccm.version");
            }
            if (!version_result.Equals(decimal.Parse("1.0", CultureInfo.InvariantCulture)))
            {
                throw new CraftingDocumentOpenSaveException("Failed in OpenCCM - ccm.version is newer", CraftingDocumentOpenSaveException.ECause.newerVersion);
            }

            rootCraftingElements = new List<ICraftingDocumentElement>();
            // Every child node must be decoded by ElementFactory.Create; a single null result
            // aborts the whole load.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                var item = ElementFactory.Create(node);
                if (item == null)
                {
                    RaiseBadStructure("bad child element - cannot decode.");
                }
                rootCraftingElements.Add(item);
            }

            _rootElement.ReplaceChildren(rootCraftingElements);
            _widthInMm = widthInMm;
            _heightInMm = heightInMm;
        }

        /// <summary>
        /// Writes the document as indented UTF-8 ccm XML. The size attributes, the thumbnail and
        /// metadata attributes, and the namespace attributes must all be written while the root
        /// start tag is still open, before _rootElement writes the child content. The version
        /// written here is the only one OpenCCM accepts, and width and height use the mm suffix and
        /// invariant culture that OpenCCM expects.
        /// </summary>
        public void SaveCCM(Stream stream, bool useSingleQuote = false)
        {
            // new UTF8Encoding() writes no byte-order mark.
            using (var textWriter = new XmlTextWriter(stream, new UTF8Encoding()))
            {
                textWriter.Indentation = 2;
                textWriter.IndentChar = ' ';
                textWriter.Formatting = Formatting.Indented;
                if (useSingleQuote)
                {
                    textWriter.QuoteChar = '\'';
                }

                textWriter.WriteStartElement("ccm");

                textWriter.WriteAttributeString("version", "1.0");
                textWriter.WriteAttributeString("width", _widthInMm.ToString(CultureInfo.InvariantCulture) + "mm");
                textWriter.WriteAttributeString("height", _heightInMm.ToString(CultureInfo.InvariantCulture) + "mm");
                // The viewBox spans the page size using the same numbers as width and height,
                // without units.
                textWriter.WriteAttributeString("viewBox", "0 0 " + _widthInMm.ToString(CultureInfo.InvariantCulture) + " " + _heightInMm.ToString(CultureInfo.InvariantCulture));

                SaveCCMWriteThumbAndMeta(textWriter);

                textWriter.WriteAttributeString("xmlns", "http://www.w3.org/2000/svg");
                textWriter.WriteAttributeString("xmlns:xlink", "http://www.w3.org/1999/xlink");

                _rootElement.Write(textWriter, true);

                textWriter.WriteEndElement();
                textWriter.Flush();
            }
        }

        /// <summary>
        /// Renders the drawable elements into a PNG thumbnail, requested at 256 by 256, and writes
        /// it as attributes of the open element. Any name and value pairs the helper passes to the
        /// callback are written as attributes at once. The thumbnail attributes follow only when
        /// bytes are returned.
        /// </summary>
        void SaveCCMWriteThumbAndMeta(XmlTextWriter xmlTextWriter)
        {
            // Thumbnail

            (byte[]? bytes, int w, int h) thumbResult = CcmThumbnailHelper.GetPngThumbnailFileBytesForElements(
                _rootElement.Enumerate()
                .Where(x => x is ICraftingElementDrawable)
                .Select(x => (x, x as ICraftingElementDrawable)).ToArray(),
                (256, 256),
                kv => xmlTextWriter.WriteAttributeString(kv.propName, kv.propValue));

            (byte[]? bytes, int w, int h) = thumbResult;
            if (bytes != null)
            {
                const string prefix = "data:image/png;base64,";
                string base64 = Convert.ToBase64String(bytes);
                // Stored as a data URI, so the attribute value can serve directly as a PNG image
                // source.
                var dpngtxt = prefix + base64;
                xmlTextWriter.WriteAttributeString("thumbnail-in-base64", dpngtxt);
                xmlTextWriter.WriteAttributeString("thumbnail-width-in-px", $"{w}");
                xmlTextWriter.WriteAttributeString("thumbnail-height-in-px", $"{h}");
            }
        }

        /// <summary>
        /// Lazily yields each path element whose path data has at least one closed subpath;
        /// non-path elements are skipped. Because it is an iterator, the paths are parsed again on
        /// every enumeration.
        /// </summary>
        IEnumerable<ICraftingDocumentElement> ElementsContainingClosedPaths(IEnumerable<ICraftingDocumentElement> elements)
        {
            foreach (var element in elements)
            {
                var hasPathElement = element as ICraftingDocumentPathElement;
                if (hasPathElement != null)
                {
                    var paths = ElementFactory.GetIndividualPaths(hasPathElement.SvgPathData);
                    var hasClosedPath = false;
                    // Stops at the first closed subpath found.
                    foreach (var path in paths)
                    {
                        if (ElementFactory.IsPathClosed(SKPath.ParseSvgPathData(path)))
                        {
                            hasClosedPath = true;
                        }
                        if (hasClosedPath)
                        {
                            break;
                        }
                    }
                    if (hasClosedPath)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Yields each subpath of each path element, paired with its element and parsed in the
        /// element's own coordinates with no transform.
        /// </summary>
        IEnumerable<(ICraftingDocumentElement element, SKPath path)> GetPathElementsPathData(IEnumerable<ICraftingDocumentElement> elements)
        {
            foreach (var element in elements)
            {
                var pathElement = element as ICraftingDocumentPathElement;
                if (pathElement != null)
                {
                    var paths = ElementFactory.GetIndividualPaths(pathElement.SvgPathData);
                    foreach (var path in paths)
                    {
                        var p = SKPath.ParseSvgPathData(path);
                        yield return (element, p);
                    }
                }
            }
        }

        /// <summary>
        /// Yields each subpath of each path element mapped into the space of groupMatrix: the
        /// element's total matrix is applied first, then the inverse of groupMatrix. For example,
        /// an element translated by (15, 0) under a group matrix translated by (10, 0) ends up
        /// shifted by 5. Each enumeration parses fresh SKPath objects.
        /// </summary>
        IEnumerable<(ICraftingDocumentPathElement pathElement, SKPath path)> GetPathElementsPathData(IEnumerable<ICraftingDocumentElement> pathElements, SKMatrix groupMatrix)
        {
            foreach (var item in pathElements)
            {
                SKMatrix totalMatrix = item.GetTotalMatrix();
                var pathElement = item as ICraftingDocumentPathElement;
                if (pathElement is not null)
                {
                    SKMatrix tr = totalMatrix.PostConcat(groupMatrix.Invert());
                    var paths = ElementFactory.GetIndividualPaths(pathElement.SvgPathData);
                    foreach (var path in paths)
                    {
                        var p = SKPath.ParseSvgPathData(path);
                        p.Transform(tr);
                        yield return (pathElement, p);
                    }
                }
            }
        }

        /// <summary>
        /// Appends all subpaths into one path, reversing some of them. The first closed subpath
        /// fixes a reference direction and a reference element. Subpaths of that element, and any
        /// that come before it, are appended unchanged. For another element, once one of its closed
        /// subpaths runs in the reference direction, that subpath and the following ones from the
        /// same element are appended reversed. Returns null for empty input; otherwise it returns
        /// the first path object itself, extended in place.
        /// </summary>
        SKPath? CombinePaths(IEnumerable<(ICraftingDocumentPathElement pathElement, SKPath path)> paths)
        {
            SKPath? result = null;

            var directionOfFirstPath = PathDirection.Unknown;
            ICraftingDocumentPathElement? elementOfFirstPath = null;
            ICraftingDocumentPathElement? elementOfLastPath = null;
            var same = false;

            foreach (var item in paths)
            {
                // If no subpath is closed, the reference is never set and everything is appended
                // unchanged.
                if (directionOfFirstPath == PathDirection.Unknown && ElementFactory.IsPathClosed(item.path))
                {
                    directionOfFirstPath = ElementFactory.GetPathDirection(item.path);
                    elementOfFirstPath = item.pathElement;
                }
                bool addReverse = false;
                if (elementOfFirstPath != null)
                {
                    var flip = false;
                    if (item.pathElement != elementOfFirstPath)
                    {
                        // The reversal flag resets whenever a subpath from an element other than
                        // the last closed one arrives.
                        if (item.pathElement != elementOfLastPath)
                        {
                            same = false;
                        }

                        if (ElementFactory.IsPathClosed(item.path))
                        {
                            // For example, if two elements' outlines both run in the reference
                            // direction, the second is added reversed, so the two run opposite
                            // ways.
                            if (ElementFactory.GetPathDirection(item.path) == directionOfFirstPath)
                            {
                                same = true;
                            }
                            elementOfLastPath = item.pathElement;
                        }
                        flip = same;
                    }

                    addReverse = flip;
                }

                if (result is null)
                {
                    result = item.path;
                }
                else if (addReverse)
                {
                    result.AddPathReverse(item.path);
                }
                else
                {
                    result.AddPath(item.path, SKPathAddMode.Append);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds one path by uniting into the result the closed subpaths of each run of
        /// consecutive items from the same element, then appending all open subpaths unchanged at
        /// the end. Within one element the closed subpaths are simply appended together before the
        /// union. Returns an empty path for empty input.
        /// </summary>
        SKPath MergePaths(IEnumerable<(ICraftingDocumentPathElement pathElement, SKPath path)> paths)
        {
            var result = new SKPath();

            SKPath? mergedClosedPaths = null;
            ICraftingDocumentPathElement? currentPathElement = null;
            List<SKPath> toMerge = new();

            foreach (var item in paths)
            {
                currentPathElement ??= item.pathElement;

                // A change of element flushes the previous element's closed subpaths into the
                // result before a new collection starts. The result starts empty, so the first
                // union yields just that element's shapes.
                if (item.pathElement != currentPathElement)
                {
                    if (mergedClosedPaths is not null)
                    {
                        result = mergedClosedPaths.Op(result, SKPathOp.Union);
                    }

                    mergedClosedPaths = null;

                    currentPathElement = item.pathElement;
                }


                if (ElementFactory.IsPathClosed(item.path))
                {
                    if (mergedClosedPaths is null)
                    {
                        mergedClosedPaths = new SKPath();
                    }

                    mergedClosedPaths.AddPath(item.path, SKPathAddMode.Append);
                }
                else
                {
                    // Just add to list
                    toMerge.Add(item.path);
                }
            }
            // Flushes the closed subpaths of the final element.
            if (mergedClosedPaths is not null)
            {
                result = mergedClosedPaths.Op(result, SKPathOp.Union);
            }

            // toMerge holds the open subpaths, added after all unions so they never pass through
            // Op.
            foreach (var closedPath in toMerge)
            {
                result.AddPath(closedPath, SKPathAddMode.Append);
            }

            return result;
        }

        /// <summary>
        /// Combining needs at least two selected path elements.
        /// </summary>
        public bool CanCombine()
        {
            if (SelectedObjects.Where(x => x is ICraftingDocumentPathElement).Count() < 2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the selected path elements with one even-odd path element holding all their
        /// subpaths. A new group is inserted into the first selected path's parent at that path's
        /// position, and every subpath is mapped into that group's coordinates. The name, path
        /// properties and material colour come from the first selected path element. Returns false
        /// if fewer than two paths are selected, no parent with a child list is found, or no path
        /// data results.
        /// </summary>
        public bool CombineSelectedPaths()
        {
            // paths is a deferred query, so each later Count, foreach, Any and Reverse enumerates
            // the selection again.
            var paths = SelectedObjects.Where(x => x is ICraftingDocumentPathElement);
            if (paths.Count() < 2)
            {
                return false;
            }

            ICraftingDocumentElement groupOrRoot = null;

            // Only the first path whose parent exposes a child list is used. The group takes that
            // path's index, so it sits where that path was in its parent's order.
            foreach (var path in paths)
            {
                var parent = path.Parent;
                if (parent is ICraftingDocumentElementWithChildren withChildren)
                {
                    groupOrRoot = new GroupElement();

                    withChildren.GetChildList().Insert(withChildren.GetChildList().IndexOf(path), groupOrRoot);

                    groupOrRoot.Parent = parent;
                    break;
                }
            }

            // If no group was created, groupOrRoot is still null and this returns false.
            if (groupOrRoot is not ICraftingDocumentElementWithChildren withChildrenForNew)
            {
                return false;
            }

            // Mapping into the new group's total matrix bakes each source's own transform into the
            // combined path data.
            var parentMatrix = groupOrRoot.GetTotalMatrix();

            var flattenedPaths = GetPathElementsPathData(paths, parentMatrix);

            if (flattenedPaths.Count() == 0)
            {
                return false;
            }

            string? name = null;
            PathProperties pathProperties = new PathProperties();
            // White is only a fallback; the loop below takes the first selected path element's
            // values, and the count check above requires such an element.
            var materialColor = new CraftingDocumentRGB() { r = 255, g = 255, b = 255 };
            foreach (var item in paths)
            {
                var pathElement = item as ICraftingDocumentPathElement;
                if (pathElement != null)
                {
                    name = item.Name;
                    pathProperties.SetPathProperties(pathElement);
                    materialColor = pathElement.MaterialColor;
                    break;
                }
            }

            var combined = CombinePaths(flattenedPaths);

            if (combined is null)
            {
                return false;
            }

            // Under the even-odd fill rule, areas covered an even number of times are left
            // unfilled. The new element is resize-locked if any source was.
            var newElement = new PathElement()
            {
                Name = name,
                FillRule = FillRule.evenodd,
                SvgPathData = combined.ToSvgPathData(),
                IsDisableResize = paths.Any(x => x.IsDisableResize) ? true : false
            };
            newElement.SetPathProperties(pathProperties, materialColor);
            newElement.Parent = groupOrRoot;

            // The combined element becomes a child of the new group.
            withChildrenForNew.GetChildList().Add(newElement);

            var didHaveProtected = false;

            newElement.IsSelected = false; // so can be moved to inside group
            // Removes each source from its own parent, last first, and notes whether any was
            // protected so the merged element can inherit that.
            foreach (var item in paths.Reverse())
            {
                if (item is ICraftingElementProtectable protectable)
                {
                    if (protectable.IsProtected)
                    {
                        didHaveProtected = true;
                    }
                }
                var oldParent = item.Parent;

                var its = SelectedObjects.Where(x => x != null);
                // If any selected object is resize-locked, every selected object is locked too,
                // along with all descendants of selected groups.
                if (its.Any(x => x.IsDisableResize))
                {
                    its.ToList().ForEach(i =>
                    {
                        if (i.IsGroupType())
                        {
                            i.Enumerate().ToList().ForEach(a => a.IsDisableResize = true);
                        }

                        i.IsDisableResize = true;
                    });
                }

                (oldParent as ICraftingDocumentElementWithChildren).GetChildList().Remove(item);
            }
            newElement.IsSelected = true; // Back in as selected

            // The merged element is protected if at least one source was.
            newElement.IsProtected = didHaveProtected;

            UngroupElement(newElement);

            // After the removals, the tree's parent links are verified and CleanupEmptyGroups
            // runs, since removing the sources can leave their old groups without children.
            RootElement.VerifyParents();
            CleanupEmptyGroups();

            return true;
        }

        /// <summary>
        /// Welding needs at least two selected path elements, at least two of which contain a
        /// closed subpath; paths with only open subpaths do not count toward the second test.
        /// </summary>
        public bool CanWeldSelectedPaths()
        {
            var elements = SelectedObjects.Where(x => x is ICraftingDocumentPathElement);
            if (elements.Count() < 2)
            {
                return false;
            }
            if (ElementsContainingClosedPaths(elements).Count() < 2)
            {
                return false;
            }
            return true;
        }
    }
}
