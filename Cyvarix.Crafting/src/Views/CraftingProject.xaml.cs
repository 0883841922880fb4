/*
 * Hosts the crafting-mat canvas page and turns touch gestures from a TouchEventsSanitizer into
 * panning, pinch zoom, selection and transforms of document elements. Canvas points are mapped to
 * document coordinates by undoing the view model's DrawMatrix and then the offset that centres the
 * mat; panning and zooming post-concatenate onto that same DrawMatrix. Taps hit-test the document
 * for elements in the selected material colour and rebuild SelectionRectangle, the shared
 * on-screen selection. The first-touch, drag and arrow-key handlers read SelectionRectangle to
 * choose between panning, scaling, rotating and translating. A one-finger gesture runs first-touch
 * (which stores the touch type in the shared CraftingTouchState), then deltas, then end; in
 * box-select mode the deltas stretch zoomToRectanglePoints, and the end selects what the box
 * covers and returns to default mode.
 */
using System.Linq;
using System.Text.Json;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;
using Cyvarix.Crafting.Views.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using SharpHook;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using quasaBex.App.Shared.Extensions;
using CraftingDocumentNS;
using static Cyvarix.Crafting.Models.CraftingTouchState;
using quasaBex.App.Shared.Canvas;
using static quasaBex.App.Shared.Canvas.TouchEventsSanitizer;
using System.Windows.Input;
using Microsoft.Maui.Storage;
using Svg;
using Svg.Skia;
using XY = quasaBex.App.Shared.Canvas.TouchEventsSanitizer.XY;

namespace Cyvarix.Crafting.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingProject : ContentPage, ITouchCanvasViewHandlerDelegate
{
   public CraftingProject(CraftingProjectViewModel viewModel)
   {
      InitializeComponent();
      // The page and its bindings share one view model instance, so state the handlers below write
      // to _viewModel is what the XAML sees.
      BindingContext = _viewModel = viewModel;
   }

   protected override async void OnAppearing()
   {
      base.OnAppearing();

      // The view model is initialized only once.
      if (!isInitialized)
      {
         await _viewModel.InitializeAsync();
         // The flag is set only after InitializeAsync has completed, not before the await.
         isInitialized = true;
      }
   }

   #region
   private SKSvg svgCraftingMat;
   private CraftingProjectViewModel _viewModel;
   /// <summary>
   /// Null means nothing is selected on screen; tap, drag, first-touch and arrow-key handling all
   /// branch on this.
   /// </summary>
   private SvgSelectionRectangle SelectionRectangle;
   private TouchCanvasViewHandler _touchCanvasViewHandler = new TouchCanvasViewHandler();
   /// <summary>
   /// Stays 1 unless changed elsewhere; it scales the mm-to-document-unit multiplier in
   /// RealWorldMmAsDocumentUnit.
   /// </summary>
   private float _displayDensity = 1;
   readonly IPreferences _preferences;
   const float MarginValue = 3f;
    #endregion
   bool isInitialized = false;
   private readonly II18n _i18n;
   private TaskPoolGlobalHook hookKey;
   private MenuBarItem editMenu;
   private int _zoomToCanvasInSizingCounter;

   void ITouchCanvasViewHandlerDelegate.InitCanvasViewDrawCoordToDocument(TouchEventsSanitizer tes)
   {
      // A weak reference keeps the sanitizer's stored delegate from holding the page alive; once
      // the page is collected, points pass through unchanged.
      var weakSelf = new WeakReference<CraftingProject>(this);

      tes.CanvasViewDrawCoordToDocument =
         (ptCanvasViewDraw) =>
         {
            if (weakSelf.TryGetTarget(out var self))
            {
               var canvasviewDrawBounds = self._touchCanvasViewHandler.DrawBounds;

               var M = self?._viewModel.DrawMatrix ?? SKMatrix.Identity;

               // Offset that centres the mat in the canvas draw bounds; e.g. bounds 1000x800 and a
               // 600x400 mat give (200, 200).
               var xlatex = (canvasviewDrawBounds.Width) * 0.5f - self._viewModel.CraftingMatWidthInMm * 0.5f;
               var xlatey = canvasviewDrawBounds.Height * 0.5f - self._viewModel.CraftingMatHeightInMm * 0.5f;

               SKMatrix inverseM = M.Invert();

               // The inverse DrawMatrix is undone first, then the centring offset, reversing the
               // draw order. With an identity DrawMatrix and the numbers above, canvas (500, 400)
               // maps to document (300, 200), the mat centre.
               inverseM = inverseM.PostConcat(SKMatrix.CreateTranslation(-xlatex, -xlatey));

               var ptDocument = inverseM.MapPoint(ptCanvasViewDraw);

               return ptDocument;
            }

            return ptCanvasViewDraw;
         };
  }

   ICraftingDocumentElement FindLeafOrAttachedGroupByClickPoint(ICraftingDocument doc, 
      SKPoint ptDocument, 
      Func<float,float> RealWorldMmAsDocumentUnit)
   {
      // Falls back to white when there is no view model, so hit-testing then only matches white
      // elements.
      Color materialColor = _viewModel?.SelectedMaterialColor ?? Colors.White;

      var ColorPredicate = (ICraftingElementLeaf leaf) =>
      {
         if (leaf is ICraftingDocumentElement leafDocumentElement)
         {
            return ColoursAreEquivalent(leafDocumentElement.MaterialColor(), materialColor);
         }
         return false;
      };
      // Tolerance is 1 mm converted to document units, so the hit margin stays the same physical
      // size at any zoom.
      var el = doc.RootElement.HitTest(ptDocument, RealWorldMmAsDocumentUnit(1), ColorPredicate);
      // A hit on a leaf inside an attached group is promoted to the top-most such group, so taps
      // select the whole group.
      var tmp = el?.TopMostAttachedGroupElement();

      if (tmp != null)
      {
         el = tmp;
      }

      return el;
   }

   ICraftingDocumentElement FindFirstLeafInMaterial(ICraftingDocument doc)
   {
      Color materialColor = _viewModel?.SelectedMaterialColor ?? Colors.White;

      // Unlike the tap predicate, only path elements qualify here, and their MaterialColor
      // property is compared.
      var ColorPredicate = (ICraftingElementLeaf leaf) =>
      {
         if (leaf is ICraftingDocumentPathElement pathElement)
         {
            return ColoursAreEquivalent(pathElement.MaterialColor, materialColor);
         }
         return false;
      };

      var firstLeaf = doc.RootElement.GetFirstElementInColor(ColorPredicate);

      return firstLeaf;
   }

   bool ColoursAreEquivalent(CraftingDocumentRGB color1, Color color2)
   {
      double cutOffMower = 0.8;
      double r1 = color1.r;
      double g1 = color1.g;
      double b1 = color1.b;

      // MAUI colour channels run from 0 to 1, so they are scaled to 0–255 to match color1.
      float r2 = color2.Red * 255;
      float g2 = color2.Green * 255;
      float b2 = color2.Blue * 255;

      // With a tolerance of 0.8 per channel, whole-number channels must match exactly: (255,0,0)
      // against Colors.Red gives differences of 0 and passes, while r=254 gives a difference of 1
      // and fails.
      return Math.Abs(r1 - r2) < cutOffMower && Math.Abs(g1 - g2) < cutOffMower && Math.Abs(b1 - b2) < cutOffMower;
   }

   void ITouchCanvasViewHandlerDelegate.OnOneFingerTap(TouchEventsSanitizer sanitizer, CraftingTouchState sharedCraftingTouchState, TouchPointsVector touchPointsVector)
   {
      // Box-select mode drives selection from the drag end instead, so taps do nothing there.
      if (this._viewModel.CraftProjectTouchMode  == CraftProjectTouchMode.boxSelect)
         return;

      if (_viewModel?.CurrentCraftingDocument is { } doc)
      {
         var ptDocument = touchPointsVector.ptDocument;
         var capturedElement = FindLeafOrAttachedGroupByClickPoint(doc, 
            ptDocument, 
            RealWorldMmAsDocumentUnit());

         if (capturedElement != null && IsManualModeEnabled())
         {
            // Passes the Ctrl-key state through to the document's selection call.
            doc.SetSelectedElement(capturedElement, _viewModel.IsCtrlBtnPressed);
            var selectedElements = doc.SelectedObjectsAndGroups;
            // If the selection ends up empty, SelectionRectangle is left as it was.
            if (selectedElements.Count() == 1)
            {
               // change svgselectionrect
               SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(selectedElements.ElementAt(0));
            }
            else if (selectedElements.Count() > 1)
            {
               SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedElements);
            }
         }
         else
         {
            // A tap that misses every element keeps the selection only if it lands on the current
            // rectangle's rotation axis or rotation handle; any other miss clears it.
            var hitSelectedObj = DetectHitOfSelectedObjectBoundaries(ptDocument);

            if (!hitSelectedObj)
            {
               DeselectShape();
            }
         }
      }
   }

   /// <summary>
   /// Checks only the rotation axis and handle, not the rectangle body or its corners.
   /// </summary>
   private bool DetectHitOfSelectedObjectBoundaries(SKPoint ptDoc)
   {
      if (SelectionRectangle == null)
      {
         return false;
      }

      if (SelectionRectangle?.HitRotationAxisTest(ptDoc) == true)
      {
         return true;
      }

      if (SelectionRectangle?.HitRotationHandleTest(ptDoc) == true)
      {
         return true;
      }

      return false;
   }

   private SvgSelectionRectangle GetSvgSelectionRectangleForSingleSelection(ICraftingDocumentElement craftingDocumentElement)
   {
      var selectionRect = SvgSelectionRectangle.CreateForSingleSelection(
         craftingDocumentElement, false, false, false);

      // The rectangle gets its own mm-to-document-unit converter, which reads the live zoom each
      // time it is called.
      selectionRect.RealWorldMmAsDocumentUnit = RealWorldMmAsDocumentUnit();
      selectionRect.HideScaleHandlers();

      return selectionRect;
   }

   private SvgSelectionRectangle GetSvgSelectionRectangleForMultiOrGroupSelection(IEnumerable<ICraftingDocumentElement> selectedObjects)
   {
      var selectionRect = SvgSelectionRectangle.CreateForMultiOrGroupSelection(selectedObjects, selectedObjects, false, false, false);

      selectionRect.RealWorldMmAsDocumentUnit = RealWorldMmAsDocumentUnit();
      selectionRect.HideScaleHandlers();
      return selectionRect;
   }

   private void SelectAll()
   {
      if (_viewModel?.CurrentCraftingDocument is { } doc)
      {
         // The document selects everything, but the on-screen rectangle only encloses items whose
         // material colour hex matches the selected colour, compared case-insensitively; with no
         // match the rectangle is cleared.
         doc.SetSelectedAll();

         var list = doc.SelectedObjectsAndGroups.Where((item) =>
         {
            return item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase);
         }).ToList();

         if (list.Any())
         {
            var svgRect = GetSvgSelectionRectangleForMultiOrGroupSelection(list);
            SelectionRectangle = svgRect;
         }
         else
         {
            SelectionRectangle = null;
         }
      }
   }

   #region box drag selection
   public bool SelectByRectangle(float left, float top, float right, float bottom)
   {
      if (_viewModel?.CurrentCraftingDocument is not { } doc)
         return false;

      // The rectangle is given in canvas coordinates, not document coordinates.
      bool rectIsInDocCoords = false; // we're giving it canvas coords here

      // The pre-undo function is created before the selection changes and invoked only when
      // doc.SelectByRectangle returns true, so nothing is recorded for a selection that fails.
      var addPreUndoFunction = doc.MakeAddPreUndoFunction();

      if (!doc.SelectByRectangle((left, top, right, bottom), rectIsInDocCoords)){
         return false;
      }
      addPreUndoFunction();

      return true;
   }
  
   #endregion box drag selection

   private void Boxselect()
   {
      // Toggles between default and boxSelect; any mode other than default goes to default.
      this._viewModel.CraftProjectTouchMode  = this._viewModel.CraftProjectTouchMode  switch
      {
         CraftProjectTouchMode.@default => CraftProjectTouchMode.boxSelect,
         _ => CraftProjectTouchMode.@default
      };
   }

   private void DeselectShape()
   {
      if (_viewModel?.CurrentCraftingDocument is { } doc)
      {
         // With no document this does nothing, and SelectionRectangle keeps its value.
         doc.SetSelectedNone();
         SelectionRectangle = null;
      }
   }

   public Func<float, float> RealWorldMmAsDocumentUnit()
   {
      // The returned closure holds weak references, so keeping it does not keep the page or view
      // model alive; if either has been collected it returns x unchanged.
      var vmWeak = new WeakReference<CraftingProjectViewModel>(this._viewModel);
      var cpWeak = new WeakReference<CraftingProject>(this);
      return (x) => 
      {
         var multiplier = 1f;
         if (vmWeak is not null && vmWeak.TryGetTarget(out var vm) 
         && cpWeak is not null && cpWeak.TryGetTarget(out var cp))
         {
            // Recomputed on every call from the current zoom; e.g. density 2 and ScaleX 2 give
            // 6.2992125, so 1 mm becomes about 6.3 units, and doubling ScaleX halves it.
            multiplier = 6.2992125f * cp._displayDensity / vm.DrawMatrix.ScaleX;
         }
         return x * multiplier;
      };
   }

   private bool IsManualModeEnabled()
   {
      // Returns true unconditionally, so the manual-mode checks in callers never block.
      return true;
   }

   public void SelectFirstShape()
   {
      if (_viewModel?.CurrentCraftingDocument is { } doc)
      {
         // Selects the first path element in the selected material colour; if there is none, the
         // selection is cleared.
         var firstLeaf = FindFirstLeafInMaterial(doc);

         if (firstLeaf != null && IsManualModeEnabled())
         {
            doc.SetSelectedElement(firstLeaf, false);
            var selectedElements = doc.SelectedObjectsAndGroups;
            #region handle svg selection
            if (selectedElements.Count() == 1)
            {
               // change svgselectionrect
               SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(selectedElements.ElementAt(0));

            }
            else if (selectedElements.Count() > 1)
            {
               SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedElements);
            }
            #endregion handle svg selection
         }
         else
         {
            DeselectShape();
         }
      }
   }

   public void MoveDesignUsingArrowKey(float x, float y)
   {
      if (_viewModel?.CurrentCraftingDocument is { } doc && _viewModel != null
        && SelectionRectangle != null)
      {
         // Only selected objects, not groups, in the selected material colour are moved, and only
         // while a selection rectangle is shown.
         var list = doc.SelectedObjects.Where((item) =>
         {
            return item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase);
         }).ToList();

         foreach (var craftingDocumentElement in list)
         {
            // Each element gets the same document-space translation; TransformElement rebuilds the
            // selection rectangle after each move.
            var MInView = SKMatrix.CreateTranslation(x, y);
            TransformElement(craftingDocumentElement, MInView);
         }
      }
   }

   public void TransformElement(ICraftingDocumentElement element, SKMatrix M)
   {
      try
      {
         {
            var eltTrans = element.Transform.ToSKMatrix();
            var parentTrans = CraftingExtensions.GetTotalMatrix(element.Parent);
            // PostConcat applies the element's own transform first and then its parents', giving
            // the element's total document-space matrix.
            SKMatrix N = eltTrans.PostConcat(parentTrans);
            N = N.PostConcat(M);
            // M is applied in document space, then the parent matrix is removed to get a local
            // transform. For example, a parent translating by (10,0), an identity element and M
            // translating by (5,0) give N = (15,0) and a local transform of (5,0).
            CraftingMatrix otherReturningUpdateMatrix = CraftingMatrix.FromSKMatrix(N.PostConcat(parentTrans.Invert()));
            element.Transform = otherReturningUpdateMatrix;
         }

         if (_viewModel?.CurrentCraftingDocument is { } doc)
         {
            var list = doc.SelectedObjectsAndGroups.Where((item) =>
            {
               return item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase);
            }).ToList();
            #region handle svg selection
            // The rectangle is rebuilt from the colour-filtered selection so it tracks the moved
            // shapes; an empty list leaves it unchanged.
            if (list.Count == 1)
            {
               SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(list.ElementAt(0));
            }
            else if (list.Count > 1)
            {
               SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(list);
            }
            #endregion
         }
      }
      catch (Exception e)
      {
         // Any failure while transforming or rebuilding the selection is only written to the
         // console; the element may already hold its new transform.
         Console.WriteLine("Exception in TransformElement " + e.Message);
      }
   }

   void ITouchCanvasViewHandlerDelegate.OnOneFingerDelta(
      TouchEventsSanitizer sanitizer, 
      CraftingTouchState sharedCraftingTouchState, 
      float xDocDelta, float yDocDelta, SKPoint skPoint)
   {
      if (this._viewModel?.CurrentCraftingDocument is { }
      && this._viewModel is { })
      {
         if (this._viewModel.CraftProjectTouchMode is CraftProjectTouchMode.@default)
         {
            // In default mode a drag pans the view unless a drag began on the selection rectangle
            // and captured a tracker.
            if (SelectionRectangle == null)
            {
               DrawMatrixMove(_viewModel, xDocDelta, yDocDelta);
            }
            else if (!sharedCraftingTouchState.HasCapturedTracker)
            {
               DrawMatrixMove(_viewModel, xDocDelta, yDocDelta);
            }
            else
            {
               OnOneFingerDeltaHandler_Default(sharedCraftingTouchState, xDocDelta, yDocDelta, skPoint);
            }
         }
         else
         {
            // In box-select mode the first corner stays where the drag started and the second
            // follows the finger.
            if (this._viewModel.zoomToRectanglePoints is { } xnn)
            {
               this._viewModel.zoomToRectanglePoints = (xnn.Item1, skPoint);
               this.canvasView.InvalidateSurface();
            }

         }
      }
      void DrawMatrixMove(CraftingProjectViewModel _viewModel, float b, float c)
      {
         var M = _viewModel.DrawMatrix;
         // Deltas are in document units, so both axes are scaled by ScaleX into canvas pixels:
         // delta (2,3) at ScaleX 1.5 pans by (3, 4.5).
         _viewModel.DrawMatrix = M.PostConcat(SKMatrix.CreateTranslation(b * M.ScaleX, c * M.ScaleX));
         this.canvasView.InvalidateSurface();
      }
   }

  void OnOneFingerDeltaHandler_Default(
      CraftingTouchState sharedCraftingTouchState,
      float x, float y,
      SKPoint absDocCoord)
   {
      var doc = _viewModel?.CurrentCraftingDocument;

      if (doc is null || _viewModel is null)
         return;

      if (!IsManualModeEnabled())
      {
         return;
      }

      if (sharedCraftingTouchState.HasCapturedTracker == false)
      {
         // Without a captured tracker the drag pans, using the same delta scaling as
         // DrawMatrixMove.
         _viewModel.DrawMatrix = _viewModel.DrawMatrix.PostConcat(SKMatrix.CreateTranslation(x * _viewModel.DrawMatrix.ScaleX, y * _viewModel.DrawMatrix.ScaleX));
         this.canvasView.InvalidateSurface();
         return;
      }

      if (SelectionRectangle == null)
      {
         return;
      }

      // The new touch point is the previous one plus this delta, so successive deltas accumulate.
      var pointInDocumentCoords = new SKPoint()
      {
         X = sharedCraftingTouchState.TouchPoint.X + x,
         Y = sharedCraftingTouchState.TouchPoint.Y + y
      };

      var applySelectionTransformResult = _viewModel._canvasTransformService.ApplySelectionTransform(SelectionRectangle, doc.SelectedObjects, sharedCraftingTouchState, x, y, pointInDocumentCoords, absDocCoord);
      if (applySelectionTransformResult != CanvasTransformService.ApplySelectionTransformResult.success)
      {
         // A rejected point returns before the redraw and before TouchPoint is advanced, so the
         // next delta is measured from the last accepted point. Any other non-success result
         // continues.
         if (applySelectionTransformResult == CanvasTransformService.ApplySelectionTransformResult.rejectedPoint)
         {
            return;
         }
      }

      if (SelectionRectangle is { } SelectionRectangle_)
      {
         // For translation the rectangle's own offset moves by the delta too, so it follows the
         // shapes without being rebuilt.
         if (sharedCraftingTouchState.TouchType == TouchType.translate)
         {
            var translation = SelectionRectangle_.Translation;
            translation.x += x;
            translation.y += y;
            SelectionRectangle_.Translation = translation;
         }
      }
      this.canvasView.InvalidateSurface();
      sharedCraftingTouchState.TouchPoint = pointInDocumentCoords;
   }

 void ITouchCanvasViewHandlerDelegate.OnTwoFingerPan(TouchEventsSanitizer tes, XY pt)
   {
      if (_viewModel is { } vm)
      {
         var M = vm.DrawMatrix;
         // Two-finger pan uses the same document-to-canvas delta scaling as the one-finger pan.
         vm.DrawMatrix = M.PostConcat(SKMatrix.CreateTranslation(pt.X * M.ScaleX, pt.Y * M.ScaleX));
         this.canvasView.InvalidateSurface();
      }
   }

   void ITouchCanvasViewHandlerDelegate.OnOneFingerEnd(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState)
   {
      if(this._viewModel.CraftProjectTouchMode  == CraftProjectTouchMode.boxSelect)
      {
         // Selects by the dragged box, then draws a multi-selection rectangle around the
         // colour-matching results, even when there is only one.
         if (this._viewModel?.RectForBoxSelect() is SKRect r)
         {
            this.canvasView.InvalidateSurface();

            this.SelectByRectangle(r.Left, r.Top, r.Right, r.Bottom);
            var doc = this._viewModel?.CurrentCraftingDocument;
            var selectedObjectsList = doc.SelectedObjectsAndGroups.Where((item) =>
            {
               return item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase);
            }).ToList();

            if (selectedObjectsList.Any())
            {
               var selectedObjects = selectedObjectsList;
               SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectedObjects);
            }
            else
            {
               SelectionRectangle = null;
            }
         }
         // Clearing the box points and returning to default mode happens whether or not a
         // rectangle was available.
         this._viewModel.zoomToRectanglePoints = null;
         _viewModel.CraftProjectTouchMode = CraftProjectTouchMode.@default;
      }
   }

   void ITouchCanvasViewHandlerDelegate.OnReleasedOrCancel(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState)
   {
   }

   void ITouchCanvasViewHandlerDelegate.OnFirstTouchMovedEvent(TouchEventsSanitizer tes, CraftingTouchState sharedCraftingTouchState, TouchPointsVector[] touchPointsVectorArray)
   {
      if (touchPointsVectorArray.Length == 1)
      {
         // start a one finger gesture
         if (this._viewModel.CraftProjectTouchMode  == CraftProjectTouchMode.@default)
         {
            // Decides on the first move what the drag will do: a hit on the selection rectangle
            // captures a tracker and stores the touch type, start point and corner.
            if (HandleFirstTouchPressedForSelection(touchPointsVectorArray[0].ptDocument, out var touchType, out var rectCorner))
            {
               sharedCraftingTouchState.HasCapturedTracker = true;
               sharedCraftingTouchState.TouchType = touchType;
               sharedCraftingTouchState.TouchPoint = touchPointsVectorArray[0].ptDocument;
               sharedCraftingTouchState.RectCorner = rectCorner;
            }
            else
            {
               // On a miss the out value is null, so TouchType is cleared and later deltas pan.
               sharedCraftingTouchState.TouchType = touchType;
               sharedCraftingTouchState.HasCapturedTracker = false;
            }
         }
         else if (touchPointsVectorArray.Length == 1)
         {
            // Starting a box drag clears the current selection.
            DeselectShape();

            var pt = touchPointsVectorArray[0].ptDocument;
            // Anchors the box at the sanitizer's most recent pressed point when available, so the
            // box starts where the finger went down; both corners begin there.
            pt = tes?.MostRecentPressedCoordinate.ptDocument ?? pt;

            this._viewModel.zoomToRectanglePoints = (pt, pt);
         }
      }
   }

   void ITouchCanvasViewHandlerDelegate.OnTwoFingerPinch(TouchEventsSanitizer tes, float scale, SKPoint pt)
   {
      if (_viewModel is { } vm)
      {
         var m = vm.DrawMatrix;

         // The scale is post-concatenated about pt, so it acts in DrawMatrix's output space: with
         // scale 2 and pivot (100,100), the point (150,100) moves to (200,100).
         vm.DrawMatrix = m.PostConcat(SKMatrix.CreateScale(scale, scale, pivotX: pt.X, pivotY: pt.Y));
         this.canvasView.InvalidateSurface();
      }
   }

   bool HandleFirstTouchPressedForSelection(SKPoint ptDocument, out TouchType? touchType, out PathHandleType? rectCorner)
   {
      rectCorner = null;
      touchType = null;
      if (SelectionRectangle is { } SelectionRectangle_)
      {
         // Tests run from most to least specific: a corner hit scales, a rotation-handle hit
         // rotates, and a hit anywhere else on the rectangle translates. A press that hits a
         // corner is a scale even if the body test would also pass.
         if (SelectionRectangle_.HitCornerTest(ptDocument) is var corner && corner != null)
         {
            touchType = TouchType.scale;
            rectCorner = corner;
            return true;
         }
         if (SelectionRectangle_.HitRotationHandleTest(ptDocument))
         {
            touchType = TouchType.rotation;
            return true;
         }
         if (SelectionRectangle_.HitTest(ptDocument))
         {
            touchType = TouchType.translate;
            return true;
         }
      } 

      return false;
   }
   void DrawSelectionRectangle(SKCanvas canvas, SKMatrix mtx)
   {
      if (SelectionRectangle is { } SelectionRectangle_)
      {
         // The auto-restore undoes SetMatrix after painting, so the matrix swap does not leak into
         // later drawing on the same canvas.
         using (var canvasRestore = new SKAutoCanvasRestore(canvas, true))
         {
            canvas.SetMatrix(mtx);
            SelectionRectangle_.Paint(canvas);
         }
      }
   }

   void ITouchCanvasViewHandlerDelegate.OnPaintSurface(SKPaintSurfaceEventArgs args)
   {
      OnPaintSurfaceImpl(args);
   }
}
