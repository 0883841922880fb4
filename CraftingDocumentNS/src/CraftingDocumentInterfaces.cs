/*
 * Declares the contracts for a crafting document: a document that holds a tree of elements under a
 * root element, reads and writes itself and its inserts through streams, and paints onto a
 * SkiaSharp canvas. The element side is split into small interfaces for tree links, paths,
 * lettering, images, drawing, bounds, XML persistence and encrypted protection. Font lookup and
 * encryption are kept outside: the document is handed an ICraftingLetteringHelper by a setter and
 * an ICraftingEncryptionHelper per call. Supporting enums and structs carry multi-selection
 * states, paste outcomes and path segments. A second namespace adds a contract for tracing bitmap
 * borders into path data.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using SkiaSharp;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using System.Diagnostics.CodeAnalysis;

namespace CraftingDocumentNS
{
    /// <summary>
    /// Whole-document contract; most mutating members return bool or a status enum rather than the
    /// changed data, so callers read the results back through the element enumerations and the
    /// getter methods.
    /// </summary>
    public interface ICraftingDocument
    {
        ICraftingDocument Clone();

        /// <summary>
        /// The helper's only member maps a font family key and style key to an SKTypeface, the same
        /// two string keys that UpdateLettering and ICraftingDocumentLetteringElement take.
        /// </summary>
        void SetCraftingLetteringHelper(ICraftingLetteringHelper letteringHelper);

        /// <summary>
        /// Canvas dimensions are in millimetres as float, the same unit WidthInMm and HeightInMm
        /// report.
        /// </summary>
        void SetupEmptyDocument(float canvasWidthInMm, float canvasHeightInMm);

        void ChangeDocumentSize(float newCanvasWidthInMm, float newCanvasHeightInMm);

        void Draw(SKCanvas canvas, CanvasDrawParams drawParams);

        void DrawElements(SKCanvas canvas, CanvasDrawParams drawParams);

        /// <summary>
        /// The seven parameters match, in order and type, the fields of SelectedLetteringProperties
        /// and the second SetLetteringProperties overload, so a value read by
        /// GetSelectedLetteringProperties can be passed back field by field.
        /// </summary>
        bool UpdateLettering(string text, string font, string fontStyle, decimal? sizeInMm, int? gap, double? lineHeight, LetteringAlignment? alignment);

        /// <summary>
        /// Takes two colours for fill, the required fill and an optional nullable fillColor, plus
        /// an optional target element name and transform, both defaulting to null.
        /// </summary>
        void AddPath(string pathData,
                    CraftingDocumentRGB fill, FillRule fillRule,
                    CraftingDocumentRGB? strokeColor, float? strokeWidthInMm,
                    string addToNamedElement = null, CraftingMatrix transform = null, CraftingDocumentRGB? fillColor = null);

        /// <summary>
        /// Receives the same LetteringProperties and PathProperties with material colour pair that
        /// the lettering and path element setters take.
        /// </summary>
        void AddLettering(string text, LetteringProperties letteringProperties, PathProperties pathProperties, CraftingDocumentRGB materialColor);

        void AddEmbeddedSvg(string svg, string addToNamedElement = null, CraftingMatrix transform = null);

        void AddGroup(string addToNamedGroup, string nameOfNewGroup, CraftingMatrix transform);

        float WidthInMm { get; }
        float HeightInMm { get; }

        /// <summary>
        /// The batch id is written only through SetBatchId; the BatchId property below has no
        /// setter.
        /// </summary>
        void SetBatchId(int batchId);
        int BatchId { get; }

        Action MultiplyAction { get; set; }

        MultiplyProperties MultiplyProperties { get; set; }

        IRootElement RootElement { get; }

        // These raise exception on failure.
        Task<ECCMError> OpenECCM(Stream stream, IECCM eccm);

        /// <summary>
        /// Like the asynchronous OpenECCM above, this reports failure by exception, while OpenECCM
        /// also returns an ECCMError value.
        /// </summary>
        void OpenCCM(Stream stream);

        void SaveCCM(Stream stream, bool useSingleQuote = false);

        /// <summary>
        /// DPI is nullable, so a caller may supply no resolution at all.
        /// </summary>
        void InsertSVG(Stream stream, string objectName, int? DPI);

        void InsertPngOrJpg(Stream stream, string objectName);

        /// <summary>
        /// Unlike InsertPngOrJpg, the caller fixes the placed size in millimetres here.
        /// </summary>
        void InsertPngOrJpgForCaptureMatGuide(Stream stream, string objectName, float widthInMm, float heightInMm);

        void SetPngOrJpgSizes(Stream stream);

        void EditPngOrJpg(Stream stream, string objectName);

        IEnumerable<ICraftingDocumentElement> Elements { get; }
        /// <summary>
        /// Yields each element paired with an SKMatrix, whereas elements themselves expose their
        /// own transform as a CraftingMatrix.
        /// </summary>
        IEnumerable<(ICraftingDocumentElement element, SKMatrix matrix)> ElementsAndTransforms { get; }

        IEnumerable<ICraftingDocumentElement> SelectedObjects { get; }
        IEnumerable<ICraftingDocumentElement> SelectedObjectsAndGroups { get; }

        IEnumerable<ICraftingDocumentElement> ExpandedGroups { get; }

        /// <summary>
        /// Three of the four embedded-SVG conversions report only an ExtractPathsStatus;
        /// ExtractPathsFromSelectedEmbeddedSvgs returns an ExtractedPathsResult instead.
        /// </summary>
        ExtractPathsStatus ConvertSelectedEmbeddedSvgsToCuttingPaths();

        ExtractedPathsResult ExtractPathsFromSelectedEmbeddedSvgs();

        ExtractPathsStatus ConvertSelectedEmbeddedSvgsToPrints();

        ExtractPathsStatus ConvertSelectedEmbeddedSvgsToPens();

        void CleanupSingletonOrEmptyGroups();

        bool SetSelectedElement(ICraftingDocumentElement element, bool isMultipleSelection);
        void ClearElementsForMultiply(); // This is used to clear elements for multiply after applying multiply

        bool SetSelectedForMultiply(); // This is used to set the selected elements for multiply such as applyMultiply
        void Insert(IEnumerable<ICraftingDocumentElement> elements, (float x, float y)? sourceCentre);

        /// <summary>
        /// Same as Insert with an extra nullable index for where the border goes.
        /// </summary>
        void InsertBorder(IEnumerable<ICraftingDocumentElement> elements, (float x, float y)? sourceCentre, int? indexToPutAt);

        // These return false on failure.
        bool Copy(ICraftingEncryptionHelper encryptionHelper);

        /// <summary>
        /// The document arrives as a string, and PasteResult separates one-element and group
        /// success from open, empty and decryption failures, the last being why the encryption
        /// helper is passed in.
        /// </summary>
        PasteResult Paste(string craftingDocument, ICraftingEncryptionHelper encryptionHelper);

        bool Delete();

        bool Duplicate();

        bool RenameElement(string groupName, string pathName, string imageName);

        // When single element selected
        string GetSelectedPathName();
        (bool IsMixed, SelectedPathProperties CommonPathProperties) GetSelectedPathProperties();

        #region Path Strokes

        (PathPropertyState IsMixed, CraftingDocumentRGB? CommonStrokeColor) GetSelectedPathStrokeColor();
        (PathPropertyState IsMixed, float? CommonStrokeWidth) GetSelectedPathStrokeWidth();

        (PathPropertyState IsMixed, float? CommonStrokeCutLength) GetSelectedPathStrokeCutLength();

        (PathPropertyState IsMixed, float? CommonStrokeGapLength) GetSelectedPathStrokeGapLength();

        (PathPropertyState IsMixed, float? commonStrokeOpacity) GetSelectedPathStrokeOpacity();

        #endregion Path Strokes

        #region Path Fills

        (PathPropertyState IsMixed, CraftingDocumentRGB? CommonFillColor) GetSelectedPathFillColor();

        #endregion Path Fills

        #region Path Guides

        (PathPropertyState IsMixed, CraftingGuideColor? CommonGuideColor) GetSelectedPathGuideColor();
        #endregion Path Guides

        #region Path Prints

        (PathPropertyState IsMixed, CraftingDocumentRGB? CommonMaterialColor) GetSelectedPathPrintMaterialColor();

        #endregion Path Prints

        #region Path Materials

        (PathPropertyState IsMixed, CraftingDocumentRGB? CommonMaterialColor) GetSelectedPathMaterialColor();

        #endregion Path Materials

        // Lettering properties

        SelectedLetteringProperties GetSelectedLetteringProperties();

        /// <summary>
        /// These conversions return nothing, unlike the bool-returning setters further down.
        /// </summary>
        void ConvertSelectedPathsToPrint();

        void ConvertSelectedPathsToPen(string defaultPenType, float penWidth);

        void ConvertSelectedPathsToCut();

        void ConvertSelectedPathsToPerforatedCut();

        void ConvertSelectedPathsToScore();

        void ConvertSelectedPathsToEngrave();

        void ConvertSelectedPathsToDeboss();

        void ConvertSelectedPathsToGuide();

        void SetSelectedPathsPenType(string penType, float penWidth);

        #region Property Setters
        // Path Strokes
        void SetSelectedPathsStrokeColor(CraftingDocumentRGB strokeColor, float strokeWidth);

        /// <summary>
        /// Turning stroke off takes a fill colour, and turning fill off takes a stroke colour and
        /// width, so each call supplies the other attribute's values.
        /// </summary>
        void SetSelectedPathsStrokeColorOff(CraftingDocumentRGB fillColor);

        void SetSelectedPathsStrokeWidth(float strokeWidth, CraftingDocumentRGB strokeColor);

        // Path Fills
        void SetSelectedPathsFillColor(CraftingDocumentRGB fillColor);

        void SetSelectedPathsFillColorOff(CraftingDocumentRGB strokeColor, float strokeWidth);

        // These return false on failure
        bool SetSelectedPathsStrokeOpacity(float opacity);

        bool SetSelectedPathsStrokeCutLength(float cutLength);

        bool SetSelectedPathsStrokeGapLength(float gapLength);

        // Path Guides
        void SetSelectedPathsGuideColor(CraftingGuideColor guideColor);
        // Path Materials
        void SetSelectedPathsMaterialColor(CraftingDocumentRGB materialColor);

        bool SetSelectedPathsName(string pathName);
        #endregion Property Setters

        #region Image
        string GetSelectedImageName();

        (PathPropertyState state, CraftingUsage? value) GetSelectedImageElementsType();

        (PathPropertyState state, float value) GetSelectedImagesGuideOpacity();

        /// <summary>
        /// Receives a whole RasterImageElement rather than individual image fields.
        /// </summary>
        void SetSelectedImagesData(RasterImageElement rasterImageElement);

        bool SetSelectedImagesName(string name);

        bool SetSelectedImageElementsType(CraftingUsage usage);

        bool SetSelectedImagesGuideOpacity(float opacity);

        #endregion Image

        #region CapturedMatGuideOpacity
        bool SetCapturedMatGuideOpacity(float opacity);
        #endregion CapturedMatGuideOpacity

        #region Group, Combine/Weld

        /// <summary>
        /// Each Can method pairs with the action after it, letting a caller query availability
        /// before acting.
        /// </summary>
        bool CanGroup();
        bool Group(bool attach);

        bool CanUngroup();
        bool Ungroup();

        bool CanDetach();
        bool Detach();

        bool RenameSingleTopMostGroup(string newName);

        /// <summary>
        /// Takes the drop target index, the indices to move and an InsertPosition giving where they
        /// land relative to the target.
        /// </summary>
        bool ReorderElements(int indexOfDropTarget, IEnumerable<int> indicesToMove, InsertPosition insertPosition);

        bool CanCombine();
        bool CombineSelectedPaths();

        bool CanWeldSelectedPaths(); // This is used to check if the selected elements can be welded

        bool WeldSelectedPaths(); // This is used to weld the selected elements

        ICraftingDocument WeldSelectedPathsWithoutSelection(ICraftingDocument craftingDocument, bool IsWeld); // This is used to weld the elements in the given ICraftingDocument without selection

        bool GroupWithoutSelection(bool attach, ICraftingDocument craftingDocument); // This is used to group the elements in the given ICraftingDocument without selection

        /// <summary>
        /// Acts on a path type argument instead of on a selection test.
        /// </summary>
        void WeldAttachedPathsOfType(CraftingPathType pathType);

        bool CanUncombine();
        bool Uncombine();

        bool ConvertLetteringToPaths();

        #endregion Group, Combine/Weld

        #region Protected Elements

        void SetAllElementsProtected();

        bool EncryptProtectedElements(ICraftingEncryptionHelper encryptionHelper);

        bool DecryptProtectedElements(ICraftingEncryptionHelper encryptionHelper);

        #endregion Protected Elements

        (Action UndoFunction, int uniqueId) CloneElementsBeforeMutation();

        // Undo / redo

        UndoRedoManager UndoRedoManager { get; }

        /// <summary>
        /// Returns an Action; CloneElementsBeforeMutation above also returns an Action, paired with
        /// an int id.
        /// </summary>
        Action MakeAddPreUndoFunction();

        bool ApplyUndo();

        bool ApplyRedo();

        #region Selection

        bool SetSelectedNone();

        bool SetSelectedAll();

        bool SetSelected(ICraftingDocumentElement selectedSvgElement);
        #endregion Selection

        #region Apply Layout For Cutting

        /// <summary>
        /// Sizes are millimetres, the material colour is a MAUI Color, and the machine width is
        /// nullable; the three trailing flags default to false.
        /// </summary>
        void ApplyLayoutForCutting(bool autoArrange,
                                   bool isFlipForReverse,
                                   bool isToTopLeft,
                                   float materialSizeWidthInMm,
                                   float materialSizeHeightInMm,
                                   bool isPortraitNotLandscape,
                                   Microsoft.Maui.Graphics.Color SelectedMaterialColor,
                                   float? MachineMaxCuttingWidthInMm,
                                   bool isBoundryRequired = false,
                                   bool isMatlessMaterial = false,
                                   bool isNewCommandsRequired = false);
        /// <summary>
        /// Updates the multiply state.
        /// </summary>
        void UpdateMultiplyState(bool isMultiplyEnabled, MultiplyActionEnum undoAction, MultiplyActionEnum redoAction);
        bool ApplyMultiply();
        bool IsSplitFinished();
        /// <summary>
        /// Same parameters as ApplyLayoutForCutting plus two optional ones, a list of elements to
        /// remove and a mat name.
        /// </summary>
        void ApplyLayoutForCuttingWithRearrange(bool autoArrange,
                                   bool isFlipForReverse,
                                   bool isToTopLeft,
                                   float materialSizeWidthInMm,
                                   float materialSizeHeightInMm,
                                   bool isPortraitNotLandscape,
                                   Microsoft.Maui.Graphics.Color SelectedMaterialColor,
                                   float? MachineMaxCuttingWidthInMm,
                                   bool isBoundryRequired = false,
                                   bool isMatlessMaterial = false,
                                   bool isNewCommandsRequired = false,
                                   List<ICraftingDocumentElement>? elementsToRemove = null,
                                   string matName = ""
                                );
        #endregion

        #region Align and Distribute

        bool CanAlign();

        void AlignLeft();

        void AlignCenter();

        void AlignRight();

        void DistributeHorizontally();

        void AlignTop();

        void AlignMiddle();

        void AlignBottom();

        void DistributeVertically();

        #endregion Align and Distribute

        // Visibility and Locking
        int FindSelectedElementIndex(IEnumerable<ICraftingDocumentElement> craftingDocumentElements, bool inverse = false);

        bool Hide();

        bool ShowAll();

        bool Lock();

        bool UnlockAll();

        void MoveElements(InsertPosition insertPosition);

        /// <summary>
        /// One CanMoveElements overload takes an InsertPosition and the other a bool direction,
        /// matching the two families of move methods.
        /// </summary>
        bool CanMoveElements(InsertPosition insertPosition);

        /// <summary>
        /// Takes double millimetres, while document dimensions elsewhere are float.
        /// </summary>
        void UpdateSize(double selectionWidthInMm, double selectionHeightInMm);

        bool MoveElementsToFront();

        bool CanMoveElements(bool moveForward);

        bool MoveElementsForwards();

        bool MoveElementsBackwards();

        bool MoveElementsToBack();
    }

    /// <summary>
    /// Base element contract; Parent is settable and Children read-only, so the tree is walked down
    /// through Children and up through Parent, and ICloneable supplies untyped Clone.
    /// </summary>
    public interface ICraftingDocumentElement : ICloneable
    {
        ICraftingDocumentElement Parent { get; set; }

        IEnumerable<ICraftingDocumentElement> Children { get; }

        CraftingMatrix Transform { get; set; }

        string Name { get; set; }

        bool IsSelected { get; set; }
        bool ForMultiply { get; set; }

        bool IsHidden { get; set; }

        bool IsLocked { get; set; }

        bool IsOutsideCanvas { get; set; }

        bool IsTransformed { get; set; }

        bool IsShiftIgnored { get; set; }

        bool IsCuttingCompleted { get; set; }

        bool IsDisableResize { get; set; }

        /// <summary>
        /// A plain settable int, separate from Name.
        /// </summary>
        int Identifier { get; set; }
    }

    /// <summary>
    /// Internal, so only visible inside its assembly, and it does not extend
    /// ICraftingDocumentElement; a group type implements both.
    /// </summary>
    internal interface ICraftingDocumentElementWithChildren
    {
        /// <summary>
        /// Implementer must not merely return a copy of a live collection - it must return the actual data the object holds, or its IsAttached state gets lost.
        /// </summary>
        List<ICraftingDocumentElement> GetChildList();

        bool IsAttached { get; set; }

        bool IsExpanded { get; set; }

        /// <summary>
        /// Read-only, unlike IsAttached and IsExpanded.
        /// </summary>
        bool IsRootElement { get; }
    }

    /// <summary>
    /// Usage and opacity are settable here; Name is read-only and is renamed only through the
    /// document.
    /// </summary>
    public interface ICraftingDocumentImageElement
    {
        string Name { get; }

        CraftingUsage ContainedUsage { get; set; }

        float Opacity { get; set; }
    }

    /// <summary>
    /// Two setters: one takes a whole LetteringProperties with a flag for a newly added element,
    /// the other takes the individual lettering values.
    /// </summary>
    public interface ICraftingDocumentLetteringElement
    {
        string Letters { get; set; }

        LetteringProperties LetterProperties { get; set; }

        bool SetLetteringProperties(string text, LetteringProperties properties, bool isNewElementAdded);

        bool SetLetteringProperties(string text, string fontFamilyKey, string fontStyleKey, decimal? sizeInMm, int? gap, double? lineHeight, LetteringAlignment? alignment);

        /// <summary>
        /// Exposes the lettering as SKPath objects.
        /// </summary>
        IEnumerable<SKPath> GetLetteringPaths();
    }

    /// <summary>
    /// SvgPathData and FillRule are read-only, while colours, widths and dash lengths are settable;
    /// Fill, Stroke and GuideColor are nullable but MaterialColor is not.
    /// </summary>
    public interface ICraftingDocumentPathElement
    {
        string Name { get; }

        CraftingPathType PathType { get; set; }

        string PenType { get; set; }

        string SvgPathData { get; }

        CraftingDocumentRGB? Fill { get; set; }

        CraftingDocumentRGB? Stroke { get; set; }

        CraftingGuideColor? GuideColor { get; set; }

        CraftingDocumentRGB MaterialColor { get; set; }

        FillRule FillRule { get; }

        float? StrokeWidth { get; set; }

        float? FillOpacity { get; }

        float? StrokeOpacity { get; set; }

        float? StrokeCutLength { get; set; }

        float? StrokeGapLength { get; set; }

        void SetPathProperties(PathProperties properties, CraftingDocumentRGB materialColor);

        /// <summary>
        /// The caller supplies the matrix, so the segments come back in whatever space that matrix
        /// maps to.
        /// </summary>
        IEnumerable<PathElementSegment> GetSegments(SKMatrix matrixToApply);
    }

    public interface ICraftingElementDrawable
    {
        /// <summary>
        /// Unlike the document's Draw, elements receive the current transformation matrix from the
        /// caller.
        /// </summary>
        void Draw(SKCanvas canvas, SKMatrix ctm, CanvasDrawParams drawParams);
    }

    public interface ICraftingElementLeaf
    {
        /// <summary>
        /// The two bounds queries differ in input: one takes no matrix, the other takes the
        /// element's total matrix; both may return null.
        /// </summary>
        SKRect? TightTransformedBoundingRect();

        SKRect? BoundingRectWithStrokesEtc(SKMatrix elementTotalMatrix);

        CraftingUsage Usage { get; }
    }

    /// <summary>
    /// The three strings hold the cipher text, the key id and the initialization vector;
    /// GetDataToEncrypt and SetDecryptedData move the plain bytes out and back in.
    /// </summary>
    public interface ICraftingElementProtectable
    {
        bool IsProtected { get; set; }

        string EncryptedData { get; set; }

        string KeyID { get; set; }

        string InitializationVector { get; set; }

        byte[] GetDataToEncrypt();

        void SetDecryptedData(byte[] decryptedData);
    }

    public interface ICraftingElementXml
    {
        void Read(XmlNode node);

        /// <summary>
        /// includeChildElements defaults to true, so a caller must pass false to write the element
        /// alone.
        /// </summary>
        void Write(XmlWriter xtw, bool includeChildElements = true);
    }

    /// <summary>
    /// Encrypt returns cipher text and vector as the same pair of strings Decrypt takes first, and
    /// Decrypt also needs the key, which GetDecryptionKey finds by key id.
    /// </summary>
    public interface ICraftingEncryptionHelper
    {
        (string, string) GetEncryptionKey();

        string GetDecryptionKey(string keyId);

        byte[] Decrypt(string cipherText, string vectorBase64, string keyBase64);

        (string cipherText, string vectorBase64) Encrypt(byte[] plainText, string keyBase64);
    }

    public interface ICraftingFontStyleInfo
    {
        string StyleName { get; }

        string SystemSkiaFontStyleSet { get; }

        string InstalledFontStyleNameKey { get; }

        string ActiveFontStyle { get; }
    }

    public interface ICraftingLetteringHelper
    {
        SKTypeface TypefaceFromFamilyName(string fontFamilyKey, string fontStyleKey);
    }

    /// <summary>
    /// Every method reports an ECCMError; ExtractEncryptionKeyId and ExtractEncryptedBytes return
    /// the string and byte array that DecryptBytes takes, and only DecryptBytes is asynchronous.
    /// </summary>
    public interface IECCM
    {
        ECCMError InitializeFromStream(Stream stream);

        Task<(byte[] plainText, ECCMError error)> DecryptBytes(byte[] encryptedBytes, string keyId);

        (string value, ECCMError error) ExtractEncryptionKeyId();

        (byte[] value, ECCMError error) ExtractEncryptedBytes();
    }

    /// <summary>
    /// The reduced image comes through a Try method with an out parameter and a nullable delay in
    /// milliseconds, and changes are signalled by the event.
    /// </summary>
    public interface IImageWizard
    {
        SKImage Image { get; set; }

        int ReducedColours { get; set; }

        bool TryGetImageForReducedColours(out SKImage reduceColoursImageOrNull, int? scheduleUpdateInMilliseconds);

        event EventHandler ReducedColoursImageChanged;
    }

    /// <summary>
    /// Used by ReorderElements, MoveElements and CanMoveElements.
    /// </summary>
    public enum InsertPosition
    { start, end, before, after, InsertOnto }

    public enum LetteringAlignment
    { left, center, right }

    public enum LetteringFontStyle
    { regular, thin, extra_light, light, italic, medium, semi_bold, bold, extra_bold }

    /// <summary>
    /// The first four names match MultiplySelectionEnum with the same values 0 to 3, but FillMat is
    /// 6 here and 4 there, so converting between the two by number is only right for None through
    /// Tiles.
    /// </summary>
    public enum MultiplyActionEnum
    {
        None,
        Horizontal,
        Vertical,
        Tiles,
        Apply,
        Cancel,
        FillMat, Panel, Layout, OKToDisable, CancelToDisable, Disable, NoneCancelMultiply, NoneApplyMultiply
    }

    public enum MultiplySelectionEnum
    {
        None,        // Initial state, no multiply mode is selected
        Horizontal,  // Multiply the design horizontally
        Vertical,    // Multiply the design vertically
        Tiles,       // Multiply the design in both directions (full tilting)
        FillMat  
    }

    /// <summary>
    /// Two success values come first, followed by three error values.
    /// </summary>
    public enum PasteResult
    { successOneElement, successGroup, error_opening, error_no_elements, error_decrypting }

    public enum PathDirection
    { Unknown, Clockwise, Anticlockwise }

    /// <summary>
    /// Each segment is a kind plus an array of float pairs, the form GetSegments returns.
    /// </summary>
    public struct PathElementSegment
    {
        public PathElementSegmentType type;

        // would use PointF[] instead but it's not the same type in Microsoft.Maui.Graphics.Point and Microsoft.Maui.Graphics.Platform.PointF.
        // We'd have to include all Microsoft.Maui.Graphics.Platform.* just to convert between it and all the Microsoft.Maui.Graphics.PointF.
        // So use float tuples instead
        public (float x, float y)[] points4;
    }

    /// <summary>
    /// The three kinds of segment a PathElementSegment can carry.
    /// </summary>
    public enum PathElementSegmentType
    { moveTo, lineTo, cubicBezierTo }

    /// <summary>
    /// The IsMixed member of the selected-path getters is this four-valued state, not a bool, so
    /// callers must tell mixed, on, off and unknown apart.
    /// </summary>
    public enum PathPropertyState
    { unknown, on, mixed, off }

    /// <summary>
    /// A mutable value type, so assigning it copies all seven fields; sizes and spacing are
    /// nullable.
    /// </summary>
    public struct SelectedLetteringProperties
    {
        public string Text;
        public string FontFamilyKey;
        public string FontStyleKey;
        public decimal? SizeInMm;
        public int? Gap;
        public double? LineHeight;
        public LetteringAlignment? Alignment;
    }
}

namespace CraftingDocumentNS.ImageAlgorithms
{
    /// <summary>
    /// The two usual rules for which enclosed regions count as inside, nonzero winding and
    /// even-odd.
    /// </summary>
    public enum BorderTracerFillRule
    {
        NonZero,
        EvenOdd
    }

    /// <summary>
    /// Takes a byte array with its width and height and a minimum point count for a hole, and
    /// returns for each traced border a path command string, integer point arrays with an on/off
    /// value per point, and the fill rule to use.
    /// </summary>
    public interface IBorderTracer
    {
        /// <summary>
        /// Hole's first and last pairs will match.  Lines will joined.
        /// </summary>
        /// <returns>List of holes, starting with the outermost rectangle 0,0,width,height e.g. the background.</returns>
        public (
                string pathCommand, (int x, int y, int onOff)[][] polyPoints, BorderTracerFillRule fillRule
        )[] Convert01BitmapToPathEdges(byte[] bitmap, int width, int height, int leastPointsNeedsForHole);
    }
}
