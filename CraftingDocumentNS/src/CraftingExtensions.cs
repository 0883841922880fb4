/*
 * Extension methods over a tree of crafting-document elements: preorder walking, flattening to
 * leaves, and composing each element's transform with its ancestors' to get document-space
 * matrices. Leaf bounds from those matrices are unioned to support sizing, edge alignment and hit
 * testing, and the transform helpers rewrite an element's own Transform so that a document-space
 * change lands correctly under its parents. Every matrix and bounds result walks Parent links, so
 * those links must be set first; VerifyParents checks this for leaves. Selection helpers read the
 * document's selected objects and groups to decide what a selection box encloses, and
 * CraftingMatrix stores the six affine coefficients.
 */
using System.Collections.Generic;
using Svg;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using SkiaSharp;
using System.Numerics;
using Svg.Pathing;
using Svg.Transforms;
using Svg.DataTypes;


namespace CraftingDocumentNS
{
    /// <summary>
    /// Stateless helpers; each method reads or rewrites only the elements and document passed to
    /// it.
    /// </summary>
    public static class CraftingExtensions
    {
        /// <summary>
        /// Throws if any leaf-type element reached from elem, including elem itself, has no Parent;
        /// group and root elements may have a null Parent. IsLeafNode throws for unknown element
        /// types, so an unknown element anywhere in the subtree also raises an exception.
        /// </summary>
        public static void VerifyParents(this ICraftingDocumentElement elem)
        {
            foreach (var f in Enumerate(elem))
            {
                if (f.Parent != null)
                {
                    var p = f.Parent;
                }
            }
            // The check that can fail happens in this second preorder pass.
            foreach (var f in Enumerate(elem))
            {
                if (f.IsLeafNode() && f.Parent == null)
                {
                    throw new Exception("VerifyParents failed - ICraftingDocumentElement.Parent values are incorrectly assigned.");
                }
            }
        }

        /// <summary>
        /// Flattens each input element to its leaves and yields each leaf once, in first-seen
        /// order. For example, passing a group and one of its own leaves yields that leaf only
        /// once. The seen-set is created per enumeration, so enumerating the result again starts
        /// fresh.
        /// </summary>
        public static IEnumerable<ICraftingDocumentElement> GetLeafNodes(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var found = new HashSet<ICraftingDocumentElement>();
            foreach (var elem in elements)
            {
                foreach (var item in elem.GetLeafNodes())
                {
                    if (!found.Contains(item))
                    {
                        found.Add(item);
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// The bounds of all leaf elements, taking into account transforms of each element and also of the parents. Might only be accurate if 
        /// all transforms only contain translations, rotate, and scale (scale x and y must be the same)
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        /// <summary>
        /// The bounds of the given leaves of element; see the overload on a sequence.
        /// </summary>
        public static SKRect? CalculateTotalTransformedBounds(this ICraftingDocumentElement element, IEnumerable<ICraftingDocumentElement> leaves) => leaves.CalculateTotalTransformedBounds();

        /// <summary>
        /// Unions the tight transformed rectangles of the leaf elements in the sequence. Group
        /// elements are skipped rather than expanded, so callers pass the output of GetLeafNodes.
        /// Returns null when no leaf reports a rectangle. Example: (0,0,10,10) and (5,-2,20,8)
        /// combine to (0,-2,20,10).
        /// </summary>
        public static SKRect? CalculateTotalTransformedBounds(this IEnumerable<ICraftingDocumentElement> elements)
        {
            // Plain min/max union, with no special handling for empty rectangles.
            SKRect Combine(SKRect e, SKRect b)
            {
                return new SKRect(
                    Math.Min(e.Left, b.Left),
                    Math.Min(e.Top, b.Top),
                    Math.Max(e.Right, b.Right),
                    Math.Max(e.Bottom, b.Bottom)
                    );
            }

            SKRect? totalBounds = null;
            foreach (var (b, ix) in elements
                .Where(x => x is ICraftingElementLeaf)
                .Select(x => (x as ICraftingElementLeaf).TightTransformedBoundingRect())
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .Select((b, ix) => (b, ix)))
            {
                // The first rectangle seeds the total, because totalBounds is still null at that
                // point.
                totalBounds = ix == 0 ? b : Combine(totalBounds.Value, b);
            }
            return totalBounds;
        }

        /// <summary>
        /// Same union as CalculateTotalTransformedBounds, but each leaf's rectangle includes
        /// strokes and similar extents and is computed from the leaf's full ancestor matrix.
        /// </summary>
        public static SKRect? CalculateTotalTransformedBoundsWithStrokesEtc(this IEnumerable<ICraftingDocumentElement> elements)
        {
            SKRect Combine(SKRect e, SKRect b)
            {
                return new SKRect(
                    Math.Min(e.Left, b.Left),
                    Math.Min(e.Top, b.Top),
                    Math.Max(e.Right, b.Right),
                    Math.Max(e.Bottom, b.Bottom)
                    );
            }

            SKRect? totalBounds = null;
            foreach (var (b, ix) in elements
                .Where(x => x is ICraftingElementLeaf)
                .Select(x => (x as ICraftingElementLeaf).BoundingRectWithStrokesEtc(x.GetTotalMatrix()))
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .Select((b, ix) => (b, ix)))
            {
                totalBounds = ix == 0 ? b : Combine(totalBounds.Value, b);
            }
            return totalBounds;
        }

        /// <summary>
        /// Iterative preorder depth-first walk with an explicit stack, lazily yielding the start
        /// element first. Children are pushed in reverse so they pop in their original order.
        /// Example: root with children A and B, where A has A1, yields root, A, A1, B.
        /// </summary>
        public static IEnumerable<ICraftingDocumentElement> Enumerate(this ICraftingDocumentElement startElement)
        {
            var stack = new Stack<ICraftingDocumentElement>();
            stack.Push(startElement);

            while (stack.Count > 0)
            {
                var element = stack.Pop();
                yield return element;

                foreach (var child in element.Children.Reverse())
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Classifies by ElementType only. Any type not listed, including unknown, throws instead
        /// of returning false.
        /// </summary>
        public static bool IsLeafNode(this ICraftingDocumentElement element)
        {
            var type = element.ElementType();
            return type switch
            {
                CraftingElementType.lettering => true,
                CraftingElementType.embeddedSvg => true,
                CraftingElementType.image => true,
                CraftingElementType.capturematguide => true,
                CraftingElementType.path => true,
                CraftingElementType.group => false,
                CraftingElementType.root => false,
                CraftingElementType.unknown => throw new Exception("Unexpected element type."),
                _ => throw new Exception("Unexpected element type.")
            };


        }

        /// <summary>
        /// Applies M in document space while keeping the result local. With local L and parent
        /// total P, the new local is L, then P, then M, then P inverse. GetTotalMatrix then appends
        /// P again, so the element's total becomes L, P, M: its old placement followed by M.
        /// </summary>
        public static void TransformElement(this ICraftingDocumentElement element, SKMatrix M)
        {
            var totalM = (element?.Transform?.ToSKMatrix()) ?? SKMatrix.CreateIdentity();
            var thisTotalM = element.GetTotalMatrix();
            var parentTotalMatrix = element.Parent?.GetTotalMatrix() ?? SKMatrix.CreateIdentity();
            var result = totalM.PostConcat(parentTotalMatrix);
            // $$$ this is right for transforms: S×M×iS, where you want to apply M to the matrix S

            result = result.PostConcat(M);
            // Undoes the parent matrix, because GetTotalMatrix will append it again when the
            // element is drawn or measured.
            var desiredTotalMatrix = result.PostConcat(parentTotalMatrix.Invert());

            var assignValue = CraftingMatrix.FromSKMatrix(desiredTotalMatrix);
            element.Transform = assignValue;
        }

        /// <summary>
        /// Moves the element by a delta given in document units. If the parent's total matrix
        /// cannot be inverted, the element is left unchanged.
        /// </summary>
        public static void TranslateElement(this ICraftingDocumentElement element, float xDelta, float yDelta)
        {
            var parentTotalMatrix = element.Parent?.GetTotalMatrix() ?? SKMatrix.CreateIdentity();
            if (!parentTotalMatrix.IsInvertible)
            {
                return;
            }
            var m = SKMatrix.CreateTranslation(xDelta, yDelta);
            // Conjugates the translation into the parent's space. Example: parent scale 2 and
            // delta (10,0) give a local move of (5,0), which the parent scales back to 10 document
            // units.
            var m2 = parentTotalMatrix
                .PostConcat(m)
                .PostConcat(parentTotalMatrix.Invert())
                ;
            var m3 = (element?.Transform?.ToSKMatrix()) ?? SKMatrix.CreateIdentity();
            m3 = m3.PostConcat(m2);
            element.Transform = CraftingMatrix.FromSKMatrix(m3);
        }

        /// <summary>
        /// Returns false for null or fewer than three points. Otherwise it closes the polygon into
        /// an SKPath and tests the point against that path's fill.
        /// </summary>
        public static bool PolygonContains(this SKPoint[] pts, float x, float y)
        {
            if (pts == null || pts.Count() < 3)
            {
                return false;
            }
            var path = new SKPath();
            path.AddPoly(pts, true);
            return path.Contains(x, y);
        }

        /// <summary>
        /// Recursively composes the element's local matrix with each ancestor's, own first and root
        /// last. A null Transform counts as identity. Example: local translate(5,0) under a parent
        /// scale of 2 maps (1,0) to (6,0), then to (12,0).
        /// </summary>
        public static SKMatrix GetTotalMatrix(this ICraftingDocumentElement elem)
        {
            var m = (elem.Transform ?? new CraftingMatrix() { a = 1, b = 0, c = 0, d = 1, e = 0, f = 0 }).ToSKMatrix();
            if (elem.Parent == null)
            {
                return m;
            }
            else
            {
                return m.PostConcat(elem.Parent.GetTotalMatrix());
            }
        }

        /// <summary>
        /// Requires at least one leaf with bounds; otherwise .Value throws
        /// InvalidOperationException. The same applies to getElementWidth.
        /// </summary>
        public static float getElementHeight(this ICraftingDocumentElement elem)
        {
            var leaves = elem.GetLeafNodes();
            var bounds = leaves.CalculateTotalTransformedBounds().Value;
            return bounds.Height;
        }
        public static float getElementWidth(this ICraftingDocumentElement elem)
        {
            return elem.GetLeafNodes().CalculateTotalTransformedBounds().Value.Width;
        }

        /// <summary>
        /// Returns null instead of throwing when no leaf has bounds.
        /// </summary>
        public static SKRect? getElementBounds(this ICraftingDocumentElement elements)
        {
            return elements.GetLeafNodes().CalculateTotalTransformedBounds();
        }

        /// <summary>
        /// Makes a list of the child elements of this element, resolving any child groups recursively
        /// in the order of "z" ordering.
        /// </summary>
        /// <param name="svgElement"></param>
        /// <returns></returns>
        public static IEnumerable<ICraftingDocumentElement> GetLeafNodes(this ICraftingDocumentElement svgElement)
        {
            if (svgElement is ICraftingDocumentElementWithChildren es)
            {
                foreach (var item in es.GetChildList())
                {
                    if (item is ICraftingDocumentElementWithChildren)
                    {
                        foreach (var y in GetLeafNodes(item))
                        {
                            yield return y;
                        }
                    }
                    else
                    {
                        yield return item;
                    }
                }
            }
            else
            {
                yield return svgElement;
            }
        }

        /// <summary>
        /// Searches only the root's children, never the root itself. Returns the hit leaf, not its
        /// group.
        /// </summary>
        public static ICraftingDocumentElement HitTest(this ICraftingDocumentElement rootElement, SKPoint ptDocument, float realWorldMmAsDocumentUnit, Func<ICraftingElementLeaf, bool> elementIncluded = null)
        {
            // A null filter becomes accept-all.
            elementIncluded = elementIncluded ?? (x => true);
            return HitTestImpl(rootElement.Children, ptDocument, realWorldMmAsDocumentUnit, elementIncluded);
        }
        /// <summary>
        /// Returns the first match found, or null.
        /// </summary>
        private static ICraftingDocumentElement HitTestImpl(IEnumerable<ICraftingDocumentElement> elements, SKPoint ptDocument, float realWorldMmAsDocumentUnit, Func<ICraftingElementLeaf, bool> elementIncluded)
        {
            // Reversed order tests the last child first, so the element drawn on top wins.
            foreach (var element in elements.Reverse())
            {
                // A locked or hidden group is skipped together with its whole subtree.
                if (element.IsLocked || element.IsHidden)
                {
                    continue;
                }
                // Groups are searched by recursion and are never returned themselves. If nothing
                // inside a group is hit, the search moves on to its earlier siblings.
                if (element is ICraftingDocumentElementWithChildren esx)
                {
                    var y = HitTestImpl(esx.GetChildList(), ptDocument, realWorldMmAsDocumentUnit, elementIncluded);
                    if (y != null)
                    {
                        return y;
                    }
                }
                else if (element is ICraftingElementLeaf el && elementIncluded(el))
                {
                    var bounds = el.TightTransformedBoundingRect();
                    // Make the hit test bounds at least a certain size, since sometimes the selectable element is really thin.
                    if (bounds.HasValue)
                    {
                        // Boxes are widened to at least four real-world millimetres, centred on
                        // the original box. Example: with 2 units per mm the minimum is 8, so a
                        // box 1 unit tall grows by 3.5 above and 3.5 below.
                        var minimumBoundsInUnits = realWorldMmAsDocumentUnit * 4;
                        var b = bounds.Value;
                        var extraW = minimumBoundsInUnits - b.Width;
                        if (extraW > 0) { b.Inflate(extraW * 0.5f, 0); }
                        var extraH = minimumBoundsInUnits - b.Height;
                        if (extraH > 0) { b.Inflate(0, extraH * 0.5f); }
                        bounds = b;

                    }
                    if (bounds.HasValue && bounds.Value.Contains(ptDocument))
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reports whether the selection is exactly one group's subtree, and returns that group. If
        /// no selected element is a non-group, or its parent is not selected, the result is (false,
        /// null).
        /// </summary>
        public static (bool, ICraftingDocumentElement) SelectionIsWholeGroup(this ICraftingDocument _craftingDocument)
        {
            var firstNonGroupElement = _craftingDocument.SelectedObjects
                .Where(x => !x.IsGroupType())
                .FirstOrDefault();
            if (firstNonGroupElement == null)
            {
                return (false, null);
            }
            var selHelper = new SelectedOrGroupSelectedHelper();
            ICraftingDocumentElement topSelectedGroupParent = null;
            while (true)
            {
                // Climbs from the first non-group selected element while each parent is selected
                // or group-selected, ending at the highest such ancestor.
                var @parent = topSelectedGroupParent == null ? firstNonGroupElement.Parent : topSelectedGroupParent.Parent;
                if (@parent == null || !selHelper.IsSelectedOrGroupSelected(@parent))
                {
                    break;
                }
                topSelectedGroupParent = @parent;
            }
            if (topSelectedGroupParent == null)
            {
                return (false, null);
            }
            // The subtree count includes the group itself. Example: group G with leaves L1 and L2
            // matches a selection of G, L1 and L2, a count of 3, giving (true, G).
            var countOfElementFromGroupElement = topSelectedGroupParent.Enumerate().Count();
            var countOfSelectedElements = _craftingDocument.SelectedObjectsAndGroups.Count();
            if (countOfElementFromGroupElement != countOfSelectedElements)
            {
                return (false, null);
            }

            return (true, topSelectedGroupParent);

        }

        /// <summary>
        /// Serializes to a string with no XML declaration, no byte-order mark and no indentation.
        /// </summary>
        public static string WriteXmlToString(this ICraftingElementXml xml)
        {
            using (var ms = new MemoryStream())
            {
                var utf8EncodingNoPreamble = new UTF8Encoding(false);
                using (var xmlWriter = XmlWriter.Create(ms, new XmlWriterSettings()
                {
                    OmitXmlDeclaration = true,
                    Encoding = utf8EncodingNoPreamble,
                    Indent = false
                }))
                {
                    xml.Write(xmlWriter, true);
                }

                // Read only after the XmlWriter is disposed, because disposal flushes buffered
                // output into the stream.
                return utf8EncodingNoPreamble.GetString(ms.ToArray());
            }
        }


        /// <summary>
        /// Empty result: no enclosing group and an empty element sequence.
        /// </summary>
        internal static (ICraftingDocumentElement totalGroup, IEnumerable<ICraftingDocumentElement>) hr()
        {
            return (null, Array.Empty<ICraftingDocumentElement>());
        }

        /// <summary>
        /// Chooses what the selection box should enclose. It returns either an enclosing group with
        /// its children, or no group with the top-level selected items in selection order.
        /// </summary>
        public static (ICraftingDocumentElement totalGroup, IEnumerable<ICraftingDocumentElement>) ElementsToDrawBoundedInSelectionBox(this ICraftingDocument doc)
        {

            // Taken from doc.Elements, so "first" follows document order, not selection order.
            // Containers are excluded.
            var lonelyEndSelectedElement = doc.Elements
                .Where(e => e.IsSelected && !(e is ICraftingDocumentElementWithChildren))
                .FirstOrDefault();
            var selHelper = new SelectedOrGroupSelectedHelper();
            // With no selected non-container element, nothing is bounded.
            if (lonelyEndSelectedElement == null)
            {
                return hr();
            }
            var theParent = lonelyEndSelectedElement.Parent;
            if (selHelper.IsSelectedOrGroupSelected(theParent))
            {
                var topSelectedGroupParent = theParent as ICraftingDocumentElementWithChildren;
                // Counts only direct children, so the selection must be exactly the parent plus
                // its immediate children. Example: parent with two children needs three selected
                // entries.
                if (doc.SelectedObjectsAndGroups.Count() == 1 + topSelectedGroupParent.GetChildList().Count())
                {
                    return (theParent, topSelectedGroupParent.GetChildList());
                }
            }
            // Groups selected in their own right, meaning their parent is not also selected.
            var groupsSelected = doc.SelectedObjectsAndGroups.Where(e => e.IsGroupType() && !selHelper.IsSelectedOrGroupSelected(e.Parent));
            if (groupsSelected.Count() == 1)
            {
                var groupOnlySelected = groupsSelected.First();

                var allElementsButGroupS = doc.SelectedObjectsAndGroups.ToList();
                // Strips the group and every descendant from a copy of the selection. If nothing
                // remains, the selection is just that group.
                foreach (var item in new ICraftingDocumentElement[] { groupOnlySelected })
                {
                    foreach (var subItem in item.Enumerate())
                    {
                        allElementsButGroupS.Remove(subItem);
                    }
                }
                if (allElementsButGroupS.Count() == 0)
                {
                    return (groupOnlySelected, groupOnlySelected.Children);
                }
            }

            // Recurses up the ancestors, so along a chain of selected groups the result
            // alternates. Example: an element R with no parent, selected group G1 under R, and
            // selected group G2 under G1 give isChild(G1) true and isChild(G2) false.
            bool isChild(ICraftingDocumentElement e)
            {
                if (e == null)
                {
                    return false;
                }
                if (e.Parent == null)
                {
                    return false;
                }
                return selHelper.IsSelectedOrGroupSelected(e) && !isChild(e.Parent);
            }
            bool isParentSelected(ICraftingDocumentElement e)
            {
                if (e.Parent == null)
                {
                    return false;
                }
                return selHelper.IsSelectedOrGroupSelected(e.Parent);
            }

            // This records each selected item's position so the final list keeps the selection
            // order. SelectionIndex throws if an element is not in SelectedObjectsAndGroups.
            var dict = new Dictionary<ICraftingDocumentElement, int>();
            foreach (var (item, index) in doc.SelectedObjectsAndGroups.Select((item, index) => (item, index)))
            {
                dict[item] = index;
            }
            int SelectionIndex(ICraftingDocumentElement e) { return dict[e]; }
            bool HasNoSelectedParent(ICraftingDocumentElement e) { return !isParentSelected(e); }

            // Selected items whose parent is not selected or group-selected.
            var elements_a = doc.SelectedObjectsAndGroups.Where(HasNoSelectedParent);
            // Adds selected groups that have a selected parent but still pass isChild.
            var elements_b = doc.SelectedObjectsAndGroups
                .Where(e => e.IsGroupType())
                .Where(e => !elements_a.Contains(e))
                .Where(isChild);
            var elements_c = elements_a.Concat(elements_b);
            // Sorts by position in SelectedObjectsAndGroups and evaluates the lazy chain once.
            var elements_d = elements_c.OrderBy(SelectionIndex).ToArray();
            return (null, elements_d);
        }
        /// <summary>
        /// Mirrors horizontally about the vertical line x = flipBaselineX by shifting it to the
        /// origin, negating x, and shifting back. Example: baseline 10 maps x=14 to 4, then -4,
        /// then 6.
        /// </summary>
        static SKMatrix CreateFlipMatrix(float flipBaselineX)
        {
            var mFlip = SKMatrix.CreateTranslation(-flipBaselineX, 0);
            mFlip = mFlip.PostConcat(new SKMatrix(-1, 0, 0, 0, 1, 0, 0, 0, 1));
            mFlip = mFlip.PostConcat(SKMatrix.CreateTranslation(flipBaselineX, 0));
            return mFlip;
        }

        /// <summary>
        /// Draws in sequence order, so later elements paint over earlier ones. Each uses its paired
        /// matrix rather than one derived from its parents. Hidden and non-drawable elements are
        /// skipped.
        /// </summary>
        public static void DrawElements(this IEnumerable<(ICraftingDocumentElement, SKMatrix)> elements, SKCanvas canvas, CanvasDrawParams drawParams)
        {
            foreach (var (elem, m) in elements)
            {
                if (elem is ICraftingElementDrawable drawable && !elem.IsHidden)
                {
                    drawable.Draw(canvas, m, drawParams);
                }
            }
        }
        /// <summary>
        /// Same as DrawElements except that hidden elements are drawn too.
        /// </summary>
        public static void DrawProjectElements(this IEnumerable<(ICraftingDocumentElement, SKMatrix)> elements, SKCanvas canvas, CanvasDrawParams drawParams)
        {
            foreach (var (elem, m) in elements)
            {
                if (elem is ICraftingElementDrawable drawable)
                {
                    drawable.Draw(canvas, m, drawParams);
                }
            }
        }

        /// <summary>
        /// Preorder search for the first leaf accepted by the predicate. If that leaf's parent is
        /// an attached group, the parent is returned instead. Returns null if no leaf matches.
        /// </summary>
        public static ICraftingDocumentElement GetFirstElementInColor(this ICraftingDocumentElement rootElement, Func<ICraftingElementLeaf, bool> elementIncluded)
        {
            foreach (var element in rootElement.Enumerate())
            {
                if (element is ICraftingElementLeaf el && elementIncluded(el))
                {
                    if (element != null && element.Parent.IsAttachedGroupType())
                    {
                        return element.Parent;
                    }
                    else
                    {
                        return element;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Each element's extent is the union of its leaves' bounds. An empty sequence makes Min
        /// throw, as does any element whose leaves give no bounds. The same preconditions hold for
        /// the edge, widest and tallest helpers below.
        /// </summary>
        public static float GetMostLeftEdge(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var leftEdges = new List<float>();
            foreach (var elem in elements)
            {
                var bounds = elem.GetLeafNodes().CalculateTotalTransformedBounds();
                leftEdges.Add(bounds.Value.Left);
            }
            return leftEdges.Min();
        }
        public static float GetMostRightEdge(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var rightEdges = new List<float>();
            foreach (var elem in elements)
            {
                var bounds = elem.GetLeafNodes().CalculateTotalTransformedBounds();
                rightEdges.Add(bounds.Value.Right);
            }
            return rightEdges.Max();
        }
        public static float GetMostTopEdge(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var topEdges = new List<float>();
            foreach (var elem in elements)
            {
                var bounds = elem.GetLeafNodes().CalculateTotalTransformedBounds();
                topEdges.Add(bounds.Value.Top);
            }
            return topEdges.Min();
        }
        public static float GetMostBottomEdge(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var bottomEdges = new List<float>();
            foreach (var elem in elements)
            {
                var bounds = elem.GetLeafNodes().CalculateTotalTransformedBounds();
                bottomEdges.Add(bounds.Value.Bottom);
            }
            return bottomEdges.Max();
        }
        /// <summary>
        /// Returns the largest width as a number, not the element that has it.
        /// </summary>
        public static float GetWidestElement(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var widths = new List<float>();
            foreach (var elem in elements)
            {
                var bounds = elem.GetLeafNodes().CalculateTotalTransformedBounds();
                widths.Add(bounds.Value.Width);
            }
            return widths.Max();
        }
        public static float GetTallestElement(this IEnumerable<ICraftingDocumentElement> elements)
        {
            var heights = new List<float>();
            foreach (var elem in elements)
            {
                var bounds = elem.GetLeafNodes().CalculateTotalTransformedBounds();
                heights.Add(bounds.Value.Height);
            }
            return heights.Max();
        }
    }

    /// <summary>
    /// Our job is to be able to serialize and deserialize this class efficiently.
    /// 2D matrix for transforms
    /// [ a b 0 ]
    /// [ c d 0 ]
    /// [ e f 1 ]
    /// </summary>
    public class CraftingMatrix : ICloneable
    {
        /// <summary>
        /// Coefficients in SVG matrix(a b c d e f) order. As MapPoint shows, x' = a x + c y + e and
        /// y' = b x + d y + f.
        /// </summary>
        public float a;
        public float b;
        public float c;
        public float d;
        public float e;
        public float f;

        /// <summary>
        /// Emits the six coefficients space-separated in a, b, c, d, e, f order, which matches the
        /// argument order of SVG's matrix() function.
        /// </summary>
        public string ToSVG()
        {
            return $"matrix({FloatToInvariant.ToStringInvariant(a)} {FloatToInvariant.ToStringInvariant(b)} {FloatToInvariant.ToStringInvariant(c)} {FloatToInvariant.ToStringInvariant(d)} {FloatToInvariant.ToStringInvariant(e)} {FloatToInvariant.ToStringInvariant(f)})";
        }

        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator regardless of the current culture.
        /// </summary>
        static string F2S(float f)
        {
            return f.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static CraftingMatrix CreateIdentity()
        {
            return new CraftingMatrix()
            {
                a = 1,
                b = 0,
                c = 0,
                d = 1,
                e = 0,
                f = 0
            };
        }

        /// <summary>
        /// SKMatrix.Values is row-major: ScaleX, SkewX, TransX, SkewY, ScaleY, TransY, then the
        /// perspective row fixed to 0,0,1. Example: translate(5,7) becomes {1,0,5,0,1,7,0,0,1}.
        /// </summary>
        public SKMatrix ToSKMatrix()
        {
            // Construct SkiaSharp SKMatrix directly
            var skMatrix = new SKMatrix
            {
                Values = new float[] { a, c, e, b, d, f, 0, 0, 1 }
            };
            return skMatrix;
        }

        /// <summary>
        /// [ a c e ]
        /// [ b d f ]
        /// [ 0 0 1 ]
        /// </summary>
        /// <param name="mtx"></param>
        /// <returns></returns>
        public static CraftingMatrix FromSKMatrix(SKMatrix mtx)
        {
            var m = new CraftingMatrix();
            m.SetFromSKMatrix(mtx);
            return m;
        }

        /// <summary>
        /// Reverses the ToSKMatrix index mapping. Perspective values are dropped, so a perspective
        /// SKMatrix does not survive the round trip.
        /// </summary>
        public void SetFromSKMatrix(SKMatrix mtx)
        {
            var v = mtx.Values;
            a = v[0];
            b = v[3];
            c = v[1];
            d = v[4];
            e = v[2];
            f = v[5];
        }

        /// <summary>
        /// Example: a=d=2, e=3 and the rest zero map (1,1) to (5,2).
        /// </summary>
        public (float, float) MapPoint(float x, float y)
        {
            var x3 = a * x + c * y + e;
            var y3 = b * x + d * y + f;
            return (x3, y3);
        }

        /// <summary>
        /// Returns a new instance holding copies of the six coefficients, so changing the clone
        /// leaves this matrix untouched.
        /// </summary>
        public object Clone()
        {
            return new CraftingMatrix()
            {
                a = a,
                b = b,
                c = c,
                d = d,
                e = e,
                f = f,
            };
        }

    }
}
