/*
 * Keeps a crafting design as a tree of elements under one root, together with a canvas size in
 * millimetres, and applies document-level edits to that tree. Most edits read the current
 * selection from a lazy depth-first walk of the tree, change the child lists of container elements
 * in place, and then call VerifyParents and CleanupEmptyGroups so that parent links and groups
 * stay consistent. The layout code groups leaf elements by material colour and moves each one with
 * translation or mirror matrices built from its transformed bounds. Import methods turn streams
 * into raster or SVG elements, size an empty canvas to fit them, and pass their centre point to
 * Insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using IOPath = System.IO.Path;
using SkiaSharp;
using Svg.Skia;
using static CraftingDocumentNS.CraftingExtensions;

namespace CraftingDocumentNS
{
    public partial class CraftingDocument : ICraftingDocument
    {
        /// <summary>
        /// A new document starts with an empty undo history, and Clone also starts one, because
        /// this field is not copied there.
        /// </summary>
        private UndoRedoManager _undoRedoManager = new UndoRedoManager();
        private RootElement _rootElement = new RootElement();

        /// <summary>
        /// The constructor is private, so code outside the class must go through Create, which
        /// returns only the interface.
        /// </summary>
        private CraftingDocument() { }

        public static ICraftingDocument Create()
        {
            return new CraftingDocument();
        }

        /// <summary>
        /// Splits each selected path element that yields two or more paths into separate
        /// PathElements, in the same place in its parent. Returns false when nothing is selected or
        /// when no element split, and in that case the tree is left unchanged.
        /// </summary>
        public bool Uncombine()
        {
            // Enumerate is lazy, so selectedElements is read from the tree again each time it is
            // enumerated below, not once.
            IEnumerable<ICraftingDocumentElement> selectedElements = SelectedObjects.Where(x => x is ICraftingDocumentPathElement);
            if (selectedElements.Count() == 0)
            {
                return false;
            }

            IEnumerable<(ICraftingDocumentElement element, SKPath path)> pathDataList = GetPathElementsPathData(selectedElements);


            // Builds one piece from a source element and a single path. It copies the name and
            // protection flag here, and the caller copies styling and transform afterwards.
            PathElement CreatePathElement(ICraftingDocumentElement src, SKPath skPath)
            {
                bool IsProtected = false;
                if (src is ICraftingElementProtectable elementProtectable)
                {
                    IsProtected = elementProtectable.IsProtected;
                }
                return new PathElement
                {
                    Name = src.Name,
                    IsProtected = IsProtected,
                    SvgPathData = skPath.ToSvgPathData(),
                };
            }

            var elementsToRemove = new List<ICraftingDocumentElement>();
            var newElements = new List<ICraftingDocumentElement>();
            // Distinct is needed because an element appears once for each of its paths in
            // pathDataList, and each element must be split only once.
            foreach (var element in pathDataList.Select(paths => paths.element).Distinct().ToList())
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    var parent = element.Parent;
                    if (parent is ICraftingDocumentElementWithChildren parentWithChildren)
                    {
                        // The original's position is taken before any insertion, so all of its
                        // pieces end up where it was.
                        int index = parentWithChildren.GetChildList().IndexOf(element);

                        PathProperties pathProperties = new PathProperties();
                        pathProperties.SetPathProperties(pathElement);
                        CraftingDocumentRGB materialColor = pathElement.MaterialColor;

                        // Elements with only one path entry are skipped and stay as they are.
                        var thisElementsPaths = pathDataList.Where(x => x.element == element);//行列変換はMAX2つしかないため、2つ以上あれば複製している形状と考える。
                        if (thisElementsPaths.Count() >= 2)
                        {
                            // Each piece is inserted at the same index in reverse order, so the
                            // pieces end in path order. With paths A, B, C, inserting C, then B,
                            // then A at index 2 gives A, B, C at indexes 2 to 4, and the original
                            // is pushed to 5.
                            foreach (var paths in thisElementsPaths.Reverse())
                            {
                                var newElement = CreatePathElement(element, paths.path);
                                newElement.SetPathProperties(pathProperties, materialColor);
                                // Every piece keeps the original's local transform and parent, so
                                // it renders exactly where that part of the original was drawn.
                                newElement.Transform = element.Transform;
                                newElement.Parent = parent;
                                parentWithChildren.GetChildList().Insert(index, newElement);
                                newElements.Add(newElement);
                            }
                            elementsToRemove.Add(element);
                        }
                    }
                }
            }
            if (elementsToRemove.Count == 0)
            {
                return false;
            }

            // Reverse buffers the whole lazy selection before the loop removes anything, so
            // removing children does not disturb the walk. The new pieces are not selected yet, so
            // they are not in that buffer.
            foreach (var currentElement in selectedElements.Reverse())
            {
                if (elementsToRemove.Contains(currentElement))
                {
                    (currentElement.Parent as ICraftingDocumentElementWithChildren).GetChildList().Remove(currentElement);
                }
            }

            foreach (var element in newElements)
            {
                // Selection moves to the new pieces only after the originals are removed.
                element.IsSelected = true;
            }
            _rootElement.VerifyParents();
            CleanupEmptyGroups();
            return true;
        }

        /// <summary>
        /// Replaces each selected lettering element with plain PathElements inside a group named
        /// after its text. Returns false if no lettering was selected or none could be converted.
        /// </summary>
        public bool ConvertLetteringToPaths()
        {
            IEnumerable<ICraftingDocumentElement> selectedElements = SelectedObjects.Where(x => x is ICraftingDocumentLetteringElement);
            if (selectedElements.Count() == 0)
            {
                return false;
            }

            bool lettersConverted = false;
            var convertedElements = new List<ICraftingDocumentElement>();
            foreach (var element in selectedElements)
            {
                if (element is ICraftingDocumentPathElement pathElement)
                {
                    if (element is ICraftingDocumentLetteringElement letteringElement)
                    {
                        // get or create group
                        var group = this.GroupElement(element);

                        // If no group can be found or made above the lettering, the element is
                        // ungrouped and skipped. Its original stays in place because only the
                        // converted ones are removed later.
                        if (!(group is ICraftingDocumentElementWithChildren parentWithChildren))
                        {
                            UngroupElement(element);
                            // somehow the group wasn't located, or a group wasn't createable above it
                            continue;
                        }

                        if (group is GroupElement groupElement)
                        {
                            // The group takes the lettering's text as its name, so the converted
                            // shapes can still be recognised in the tree.
                            groupElement.Name = letteringElement.Letters;
                        }

                        List<PathElement> newElements = new List<PathElement>();
                        // When the lettering gives no per-letter paths, its combined path data is
                        // split with ElementFactory.GetIndividualPaths, so each separate subpath
                        // becomes its own element.
                        var paths = letteringElement.GetLetteringPaths();
                        if (paths == null)
                        {
                            // split unusual paths into individual letter elements
                            var pathStrings = ElementFactory.GetIndividualPaths(pathElement.SvgPathData);
                            foreach (string p in pathStrings)
                            {
                                newElements.Add(new PathElement
                                {
                                    Name = element.Name,
                                    SvgPathData = p,
                                });
                            }
                        }
                        else
                        {
                            // letters expanded
                            foreach (var path in paths)
                            {
                                newElements.Add(new PathElement
                                {
                                    Name = element.Name,
                                    SvgPathData = path.ToSvgPathData()
                                });
                            }
                        }
                        // Styling, material colour and protection are read once from the lettering
                        // and copied to every new path. This way the converted letters cut and
                        // render as the lettering did.
                        PathProperties pathProperties = new PathProperties();
                        pathProperties.SetPathProperties(pathElement);
                        CraftingDocumentRGB materialColor = pathElement.MaterialColor;
                        bool IsProtected = false;
                        if (pathElement is ICraftingElementProtectable elementProtectable)
                        {
                            IsProtected = elementProtectable.IsProtected;
                        }
                        foreach (PathElement newElement in newElements)
                        {
                            newElement.SetPathProperties(pathProperties, materialColor);
                            newElement.Transform = element.Transform;
                            newElement.Parent = group;
                            newElement.IsProtected = IsProtected;
                            newElement.IsSelected = true;
                            // The new paths are added at the end of the group's child list, after
                            // anything already in it.
                            parentWithChildren.GetChildList().Add(newElement);
                        }
                        lettersConverted = true;
                        convertedElements.Add(element);
                    }
                }
            }
            if (!lettersConverted)
            {
                return false;
            }
            // Only the converted letterings are removed here; any skipped above stay.
            foreach (var currentElement in selectedElements.Reverse())
            {
                if (!convertedElements.Contains(currentElement))
                {
                    continue;
                }
                (currentElement.Parent as ICraftingDocumentElementWithChildren).GetChildList().Remove(currentElement);
            }
            _rootElement.VerifyParents();
            CleanupEmptyGroups();
            return true;
        }

        /// <summary>
        /// The clone copies the canvas size and a clone of the root tree. The undo history,
        /// MultiplyProperties and MultiplyAction start at their defaults in the new document.
        /// </summary>
        ICraftingDocument ICraftingDocument.Clone()
        {
            var that = new CraftingDocument
            {
                _heightInMm = _heightInMm,
                _widthInMm = _widthInMm,
                _rootElement = (RootElement)_rootElement?.Clone(),
            };
            return that;
        }

        public MultiplyProperties MultiplyProperties { get; set; }

        #region public Properties
        public float WidthInMm => _widthInMm;
        public float HeightInMm => _heightInMm;

        public Action MultiplyAction { get; set; }
        public ICraftingDocumentElement RootElement => _rootElement;

        /// <summary>
        /// RootElement instances are filtered out, so the root itself is never part of any public
        /// element sequence built on this.
        /// </summary>
        private IEnumerable<ICraftingDocumentElement> Enumerate => _rootElement.Enumerate().Where((x) => !(x is RootElement));


        public IEnumerable<(ICraftingDocumentElement, SKMatrix)> ElementsAndTransforms => EnumerateWithTransforms;

        /// <summary>
        /// Walks the tree depth-first with an explicit stack and pairs each element with its
        /// accumulated matrix, starting from the root's transform or the identity. The sequence is
        /// lazy and is rebuilt on every enumeration.
        /// </summary>
        private IEnumerable<(ICraftingDocumentElement, SKMatrix)> EnumerateWithTransforms {
            get
            {

                var ptm = new Dictionary<ICraftingDocumentElement, SKMatrix>();
                var stack = new Stack<ICraftingDocumentElement>();

                stack.Push(_rootElement);
                ptm[_rootElement] = _rootElement.Transform?.ToSKMatrix() ?? SKMatrix.CreateIdentity();

                while (stack.Count > 0)
                {
                    var element = stack.Pop();
                    // The root is visited to seed its children's matrices but is not yielded.
                    if (!(element is RootElement))
                    {
                        yield return (element, ptm[element]);
                    }

                    // PostConcat is used because when outputting input as 
                    // element1.Transform * element2.Transform * element3.Transform * ・・・
                    // Order of operations starts at the end
                    foreach (var child in element.Children.Reverse())
                    {
                        // A child's accumulated matrix is stored when its parent is popped, so it
                        // is always present before the child itself is popped and looked up above.
                        ptm[child] = ga(ptm[element], child.Transform);
                        // Children are pushed in reverse so they pop in their stored order, which
                        // gives a pre-order walk with siblings in list order.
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
                foreach (var e in Enumerate)
                {
                    if (e.IsSelected) yield return e;
                }
            }
        }
        public IEnumerable<ICraftingDocumentElement> SelectedObjectsAndGroups
        {
            get
            {
                // A new helper is made on each read of the property, so nothing it records is
                // shared between enumerations.
                var helper = new SelectedOrGroupSelectedHelper();
                return Enumerate.Where((x => helper.IsSelectedOrGroupSelected(x)));
            }
        }
        public IEnumerable<ICraftingDocumentElement> EnumerateFilmstripItems
        {
            get
            {
                foreach (var e in Enumerate)
                {
                    if (e != _rootElement)
                    {
                        yield return e;
                    }
                }
            }
        }
        /// <summary>
        /// Returns only the group-type elements whose parent is the root, meaning top-level groups
        /// and not nested ones.
        /// </summary>
        public IEnumerable<ICraftingDocumentElement> ExpandedGroups
        {
            get
            {
                foreach (var e in Enumerate)
                {
                    if (e != _rootElement && e.IsGroupType() && e.Parent == _rootElement)
                    {
                        yield return e;
                    }
                }
            }
        }
        #endregion

        void ICraftingDocument.Draw(SKCanvas canvas, CanvasDrawParams drawParams)
        {
            // Drawing uses the transform-carrying walk, so each element is drawn with its full
            // parent-to-child matrix.
            DrawElements(EnumerateWithTransforms, canvas, drawParams);
        }

        /// <summary>
        /// Lays out the cut and printing leaves one material colour at a time, either with
        /// ArrangePathElements or in place. It then adds margin shifts, optionally mirrors for
        /// reverse cutting, and can finally push every colour's content to the top-left.
        /// </summary>
        public void ApplyLayoutForCutting(bool autoArrange, bool isFlipForReverse, bool isToTopLeft, float materialSizeWidthInMm, float materialSizeHeightInMm, bool isPortraitNotLandscape, float? machineMaxCuttingWidthInMm, bool isBoundryRequired = false)
        {
            // The 3 mm margin on each side is kept within the machine's cutting width. For a 320
            // mm material and a 300 mm machine limit, 320 - 6 = 314 is more than 300, so the width
            // becomes 306.
            if (machineMaxCuttingWidthInMm != null && materialSizeWidthInMm - 3f - 3f > machineMaxCuttingWidthInMm.Value)
            {
                materialSizeWidthInMm = machineMaxCuttingWidthInMm.Value + 3f + 3f;
            }
            // Only leaves used for plain cutting (none) or for printing take part in the
            // per-colour layout.
            var pathElements = Elements.Where(x => x is ICraftingElementLeaf && (((ICraftingElementLeaf)x).Usage == CraftingUsage.none || (((ICraftingElementLeaf)x).Usage == CraftingUsage.printing)));
            var materialColors = pathElements.Select(x => x.MaterialColor()).Distinct();

            foreach (CraftingDocumentRGB materialColor in materialColors)
            {
                // Colours are matched by their Hex string, so elements whose colours share a hex
                // value are laid out together.
                var elementsToArrange = pathElements.Where(x => x.MaterialColor().Hex == materialColor.Hex);
                var boundingBoxes = new Dictionary<object, SKRect>();

                // get paths w/transforms from leaf elements
                if (autoArrange)
                {
                    ArrangePathElements(elementsToArrange, materialSizeWidthInMm, materialSizeHeightInMm, isPortraitNotLandscape, ref boundingBoxes);
                }
                else
                {
                    // Without auto-arrange, each element's target box is its own current bounds,
                    // so the delta below is only the margin shift.
                    foreach (var element in elementsToArrange)
                    {
                        if (element is ICraftingElementLeaf leafElement)
                        {
                            var r = leafElement.BoundingRectWithStrokesEtc(GetTotalMatrix(element));
                            if (r != null)
                            {
                                boundingBoxes[element] = r.Value;
                            }
                        }
                    }
                }
                // This mirror is about the vertical centre line of the material, so it maps x to
                // width - x. With a 300 mm width, x = 10 becomes 290.
                SKMatrix reverseTransform = SKMatrix.CreateTranslation(-materialSizeWidthInMm * 0.5f, 0f);
                reverseTransform = reverseTransform.PostConcat(SKMatrix.CreateScale(-1, 1));
                reverseTransform = reverseTransform.PostConcat(SKMatrix.CreateTranslation(materialSizeWidthInMm * 0.5f, 0));

                foreach (var kvp in boundingBoxes)
                {
                    float leftShiftDistance = 0;
                    float bottomShiftDistance = 0;
                    var boundingBoxOfElement = kvp.Value;
                    if (kvp.Key is ICraftingDocumentElement element)
                    {
                        if (element is ICraftingElementLeaf leafElement)
                        {
                            var r = leafElement.BoundingRectWithStrokesEtc(GetTotalMatrix(element));
                            if (r != null)
                            {
                                bool shouldFlipHorizontally = false;
                                bool shouldReverseTransform = false;

                                // Printing leaves keep zero shift. Cut leaves are shifted when
                                // they sit directly under the root, or when their parent holds no
                                // groups and no printing leaf.
                                if (leafElement.Usage != CraftingUsage.printing)
                                {
                                    var parent = element.Parent;
                                    if (parent is ICraftingDocumentElementWithChildren parentWithChildren)
                                    {
                                        if (parentWithChildren.IsRootElement)
                                        {
                                            // With isBoundryRequired the larger 13 mm value goes
                                            // into the Y delta below, and bottomShiftDistance's 3
                                            // mm goes into the X delta.
                                            leftShiftDistance = isBoundryRequired ? 13f : 3f;
                                            bottomShiftDistance = 3f;
                                            element.IsTransformed = true;
                                        }
                                        // 分割レイアウト後、戻さないものとして対応しました。
                                        else if (!parent.Children.Any(x => x is GroupElement))
                                        {
                                            // 切り順1色の場合は、レイアウトしない
                                            if (parent.Children.Any(x => (x as ICraftingElementLeaf)?.Usage == CraftingUsage.printing))
                                            {
                                                leftShiftDistance = 0;
                                                bottomShiftDistance = 0;
                                            }
                                            else
                                            {
                                                leftShiftDistance = isBoundryRequired ? 13f : 3f;
                                                bottomShiftDistance = 3f;
                                                element.IsTransformed = true;
                                            }
                                        }
                                    }
                                }

                                if (isFlipForReverse)
                                {
                                    // Auto-arranged elements are each mirrored about their own
                                    // centre. Elements left in place are mirrored across the whole
                                    // material, so their positions relative to each other are
                                    // mirrored too.
                                    if (autoArrange)
                                    {
                                        shouldFlipHorizontally = true;
                                    }
                                    else
                                    {
                                        shouldReverseTransform = true;
                                    }
                                }

                                // translate to jam it into the corner of the working area
                                var translateElementDeltaX = boundingBoxOfElement.Left - r.Value.Left + bottomShiftDistance;
                                var translateElementDeltaY = boundingBoxOfElement.Top - r.Value.Top + leftShiftDistance;

                                TranslateElement(element, translateElementDeltaX, translateElementDeltaY);
                                // The bounds are measured again after the move, so the horizontal
                                // flip is centred on the element's new position.
                                var r2 = leafElement.BoundingRectWithStrokesEtc(GetTotalMatrix(element));

                                // flip both paths and paint horizontally
                                if (shouldFlipHorizontally && r2 != null)
                                {
                                    SKMatrix transform = SKMatrix.CreateTranslation(-r2.Value.MidX, 0f);
                                    transform = transform.PostConcat(SKMatrix.CreateScale(-1, 1));
                                    transform = transform.PostConcat(SKMatrix.CreateTranslation(r2.Value.MidX, 0f));
                                    TransformElement(element, transform);
                                }

                                if (shouldReverseTransform)
                                {
                                    TransformElement(element, reverseTransform);
                                }
                            }
                        }
                    }
                }
            }
            if (!autoArrange)
            {
                if (isToTopLeft)
                {
                    // Every leaf except guide paths is moved here, including usages that the
                    // per-colour pass skipped.
                    var leafElementsToArrange = Elements.Where(x => x is ICraftingElementLeaf).Where(x => (x as ICraftingDocumentPathElement)?.PathType != CraftingPathType.guide);
                    var materialColorsList = materialColors.ToList();
                    CraftingDocumentRGB white = new CraftingDocumentRGB { r = 255, g = 255, b = 255 };
                    //白が入っていなければ入れる必要がある
                    if (!materialColorsList.Contains(white))
                    {
                        // White is put first when it is missing, so white elements are also moved
                        // to the top-left even when no cut or print leaf is white.
                        materialColorsList.Insert(0, white);
                    }
                    ArrangeContentToTopLeft(leafElementsToArrange, materialColorsList, isBoundryRequired);
                }
            }
        }
        /// <summary>
        /// For each colour, moves all its leaves together so that their combined bounds start at a
        /// fixed corner offset. The offset depends on whether printing or groups are involved.
        /// </summary>
        private static void ArrangeContentToTopLeft(IEnumerable<ICraftingDocumentElement> leafElementsToArrange, IEnumerable<CraftingDocumentRGB> materialColors, bool isBoundryRequired = false)
        {
            foreach (CraftingDocumentRGB materialColor in materialColors)
            {
                // 色ごとに座標を確認する為、ループ処理する。
                float leftShiftDistance = 0;
                float bottomShiftDistance = 0;
                // The filter is lazy and is read again by Count, by the bounds calculation and by
                // both loops.
                var elementsToArrange = leafElementsToArrange.Where(x => x.MaterialColor().Hex == materialColor.Hex);
                if (elementsToArrange.Count() == 0) continue;
                // garment size untouchable margins
                float xShift = 3;
                float yShift = 3;
                // One combined bounding box is used per colour, so all elements of a colour move
                // by the same amount and keep their spacing.
                var bounds = elementsToArrange.CalculateTotalTransformedBoundsWithStrokesEtc();

                if (bounds != null)
                {
                    // The shift values come from scanning every element of the colour. Once xShift
                    // or yShift becomes 20 it stays 20 for that colour, while the two shift
                    // distances keep whatever the last non-printing element set.
                    foreach (var e in elementsToArrange)
                    {
                        if (e != null)
                        {
                            ICraftingDocumentElement element = e;
                            if (element is ICraftingElementLeaf pe)
                            {
                                if (pe.Usage == CraftingUsage.printing)
                                {
                                    xShift = 20;
                                    yShift = 20;
                                }
                                else
                                {
                                    ICraftingDocumentElement parent = element.Parent;
                                    if (parent is ICraftingDocumentElementWithChildren parentWithChildren)
                                    {
                                        if (parentWithChildren.IsRootElement)
                                        {
                                            bottomShiftDistance = 3f;
                                            leftShiftDistance = isBoundryRequired ? 13f : 3f;
                                            e.IsTransformed = true;
                                        }
                                        // 分割レイアウト後、戻さないものとして対応しました。
                                        else if (parent.Children.Any(x => (x as ICraftingElementLeaf)?.Usage == CraftingUsage.printing))
                                        {
                                            xShift = 20;
                                            yShift = 20;
                                            leftShiftDistance = 0;
                                            bottomShiftDistance = 0;
                                        }
                                        else if (parent.Children.Any(x => x is GroupElement))
                                        {
                                            // group
                                            xShift = 20;
                                            yShift = 20;
                                            leftShiftDistance = 0;
                                            bottomShiftDistance = 0;
                                        }
                                        else
                                        {
                                            leftShiftDistance = isBoundryRequired ? 13f : 3f;
                                            bottomShiftDistance = 3f;
                                            e.IsTransformed = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // With the 20 mm shift (printing involved, or a group) no further offset is
                    // added, so cut elements stay aligned with the print.
                    if (xShift == 20)
                    {
                        leftShiftDistance = 0;
                        bottomShiftDistance = 0;
                    }

                    // Example: bounds with left 50 and top 40 under the root, without boundary,
                    // give 3 - 50 + 3 = -44 and 3 - 40 + 3 = -34, so the content starts at (6, 6).
                    // With printing involved it starts at (20, 20).
                    float arrangementTranslateX = xShift - bounds.Value.Left + bottomShiftDistance;
                    float arrangementTranslateY = yShift - bounds.Value.Top + leftShiftDistance;

                    SKMatrix transform =
                    SKMatrix.CreateTranslation(arrangementTranslateX, arrangementTranslateY);
                    // ToList fixes the element set before any transform is applied, so moving
                    // elements cannot change what the lazy filter returns.
                    foreach (var e in elementsToArrange.ToList())
                    {
                        if (e is ICraftingElementLeaf)
                        {
                            TransformElement(e, transform);
                        }
                    }
                }
            }
        }

        public void SetupEmptyDocument(float canvasWidthInMm, float canvasHeightInMm)
        {
            _widthInMm = canvasWidthInMm;
            _heightInMm = canvasHeightInMm;
        }

        /// <summary>
        /// Reads the whole stream into memory, builds a raster element from the bytes and hands it
        /// to SetSelectedImagesData. The 32 KB is only the buffer's starting capacity, and it grows
        /// for larger files.
        /// </summary>
        public void EditPngOrJpg(Stream stream, string objectName)
        {
            using (MemoryStream ms = new MemoryStream(32 * 1024))
            {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                var element = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());
                SetSelectedImagesData(element);
            }
        }
        /// <summary>
        /// Only sets the canvas size, and only when either dimension is zero. A 100 x 50 mm image
        /// gives a 120 x 70 mm canvas. The element itself is not inserted.
        /// </summary>
        public void SetPngOrJpgSizes(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream(32 * 1024))
            {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                var element = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());
                var b = element.TightTransformedBoundingRect() ?? new SKRect(0, 0, 0, 0);
                if (_widthInMm == 0 || _heightInMm == 0)
                {
                    _widthInMm = b.Width + 20f;
                    _heightInMm = b.Height + 20f;
                }
            }
        }
        /// <summary>
        /// Adds a raster image centred on its own bounds, sizing an empty canvas around it or
        /// shrinking the image to fit a canvas that already has a size.
        /// </summary>
        public void InsertPngOrJpg(Stream stream, string objectName)
        {
            using (MemoryStream ms = new MemoryStream(32 * 1024))
            {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                var element = RasterImageElement.CreateFromImageFileBytes(ms.ToArray());
                element.Name = objectName ?? "";
                var b = element.TightTransformedBoundingRect() ?? new SKRect(0, 0, 0, 0);
                var scale = 1.0f;
                if (_widthInMm == 0 || _heightInMm == 0)
                {
                    _widthInMm = b.Width + 20f;
                    _heightInMm = b.Height + 20f;
                }
                else
                {
                    // if the image is too big to fully fit comfortably, we scale it
                    float maxPrintWidth = 0.9f * _widthInMm;
                    float maxPrintHeight = 0.9f * _heightInMm;
                    // The image is scaled to fit 90% of the canvas on both axes, and Math.Max with
                    // 1 avoids dividing by a zero dimension. On a 200 x 100 canvas, a 300 x 50
                    // image gives min(180/300, 90/50) = 0.6.
                    scale = Math.Min(maxPrintWidth / Math.Max(b.Width, 1), maxPrintHeight / Math.Max(b.Height, 1));
                }
                // Images are only ever shrunk, never enlarged, because a scale of 1 or more is
                // ignored.
                if (scale < 1.0f)
                {
                    TransformElement(element, SKMatrix.CreateScale(scale, scale));
                }

                // The midpoint is measured after scaling, so Insert gets the centre of the image
                // as it will appear.
                var scaledImageBounds = element.TightTransformedBoundingRect() ?? new SKRect(0, 0, 0, 0);
                Insert(new[] { element }, new ValueTuple<float, float>(scaledImageBounds.MidX, scaledImageBounds.MidY));
            }
        }
        /// <summary>
        /// Decodes the stream as UTF-8 SVG text and passes the optional DPI to the element factory.
        /// Unlike raster images, an SVG is never scaled to fit an existing canvas.
        /// </summary>
        public void InsertSVG(Stream stream, string objectName, int? DPI)
        {
            using (MemoryStream ms = new MemoryStream(32 * 1024))
            {
                stream.CopyTo(ms);
                ms.Seek(0, SeekOrigin.Begin);
                var element = EmbeddedSvgElement.Create(Encoding.UTF8.GetString(ms.ToArray()), DPI);
                element.Name = objectName ?? "";
                var b = element.TightTransformedBoundingRect() ?? new SKRect(0, 0, 0, 0);
                if (_widthInMm == 0 || _heightInMm == 0)
                {
                    _widthInMm = b.Width + 20f;
                    _heightInMm = b.Height + 20f;
                }
                var bounds = element.TightTransformedBoundingRect() ?? new SKRect(0, 0, 0, 0);
                Insert(
                    new[] { element },
                    new ValueTuple<float, float>(bounds.MidX, bounds.MidY)
                );
            }
        }

        public void ChangeDocumentSize(float newCanvasWidthInMm, float newCanvasHeightInMm)
        {
            _widthInMm = newCanvasWidthInMm;
            _heightInMm = newCanvasHeightInMm;
        }

        /// <summary>
        /// Applies the same lettering settings to every selected lettering element. It returns true
        /// if at least one of them reported a change, and false when none is selected.
        /// </summary>
        public bool UpdateLettering(string text, string font, string fontStyle, decimal? sizeInMm, int? gap, double? lineHeight, LetteringAlignment? alignment)
        {
            bool didUpdateAnything = false;
            foreach (var lettering in SelectedObjects)
            {
                if (lettering is ICraftingDocumentLetteringElement letteringElement)
                {
                    if (letteringElement.SetLetteringProperties(text, font, fontStyle, sizeInMm, gap, lineHeight, alignment))
                    {
                        didUpdateAnything = true;
                    }
                }
            }
            return didUpdateAnything;
        }

        /// <summary>
        /// Adds a new path, either at the end of the root's children or inside a named container.
        /// It throws IndexOutOfRangeException when that name matches no container.
        /// </summary>
        public void AddPath(
            string pathData,
            CraftingDocumentRGB? fill,
            FillRule fillRule,
            CraftingDocumentRGB? strokeColor,
            float? strokeWidthInMm,
            string addToNamedElement,
            CraftingMatrix transform)
        {
            var pathElement = new PathElement
            {
                Fill = fill,
                FillRule = fillRule,
                Stroke = strokeColor,
                StrokeWidth = strokeWidthInMm,
            };
            pathElement.SetPathD(pathData);
            // A null transform leaves the element's default transform in place.
            if (transform != null)
            {
                pathElement.Transform = transform;
            }
            if (addToNamedElement != null)
            {
                // When several elements share the name, the last one in walk order is used. If
                // that element cannot hold children, the method throws rather than trying an
                // earlier match.
                var element = Enumerate.Where(x => x?.Name?.Equals(addToNamedElement) == true).LastOrDefault();
                if (element != null)
                {
                    if (element is ICraftingDocumentElementWithChildren parentWithChildren)
                    {
                        parentWithChildren.GetChildList().Add(pathElement);
                        return;
                    }
                }
                throw new IndexOutOfRangeException("Couldn't find element with name=" + addToNamedElement);
            }
            ((ICraftingDocumentElementWithChildren)_rootElement).GetChildList().Add(pathElement);
        }

        /// <summary>
        /// Builds a selected lettering element from the given text and styles, then inserts it
        /// centred on a point chosen from the current selection, or on its own bounds if nothing is
        /// selected.
        /// </summary>
        public void AddLettering(
            string text,
            LetteringProperties letteringProperties,
            PathProperties pathProperties,
            CraftingDocumentRGB materialColor)
        {
            var letteringElement = new LetteringElement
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
                IsSelected = true,
            };
            letteringElement.SetLetteringProperties(text, letteringProperties, true);
            var boundingRectOfNewLetters = letteringElement.TightTransformedBoundingRect() ?? new SKRect(0, 0, 0, 0);
            // The new lettering is not in the tree yet, so this covers only the elements that were
            // selected before.
            var boundingRectOfSelectedObjects = SelectedObjects.CalculateTotalTransformedBounds();
            if (boundingRectOfSelectedObjects != null)
            {
                // Moves the rectangle up by half its height plus 5 mm. A 20 mm tall rectangle
                // moves by -10 - 5 = -15.
                boundingRectOfNewLetters.Offset(0, boundingRectOfNewLetters.Top - boundingRectOfNewLetters.MidY - 5);
                // Then shifts it by the distance from the selection's horizontal centre and bottom
                // edge to the canvas centre.
                boundingRectOfNewLetters.Offset(WidthInMm / 2 - boundingRectOfSelectedObjects.Value.MidX, HeightInMm / 2 - boundingRectOfSelectedObjects.Value.Bottom);
            }
            Insert(new[] { letteringElement }, new ValueTuple<float, float>(boundingRectOfNewLetters.MidX, boundingRectOfNewLetters.MidY));
        }

        /// <summary>
        /// Adds SVG text as an element, at the end of the root's children or inside a named
        /// container. It returns silently when the factory gives no element.
        /// </summary>
        public void AddEmbeddedSvg(string svg, string addToNamedElement, CraftingMatrix transform)
        {
            var svgElement = EmbeddedSvgElement.Create(svg, null);
            if (svgElement == null)
            {
                return;
            }
            if (transform != null)
            {
                svgElement.Transform = transform;
            }
            if (addToNamedElement != null)
            {
                var element = Enumerate.Where(x => x?.Name?.Equals(addToNamedElement) == true).LastOrDefault();
                if (element != null)
                {
                    if (element is ICraftingDocumentElementWithChildren parentWithChildren)
                    {
                        parentWithChildren.GetChildList().Add(svgElement);
                        return;
                    }
                }
                throw new IndexOutOfRangeException("Couldn't find element with name=" + addToNamedElement);
            }
            // Only SVGs added at the root are marked for multiply, because named-container adds
            // return earlier.
            if (MultiplyProperties.MultiplyEnabled)
            {
                svgElement.ForMultiply = true;
            }
            ((ICraftingDocumentElementWithChildren)_rootElement).GetChildList().Add(svgElement);
        }
    }
}
