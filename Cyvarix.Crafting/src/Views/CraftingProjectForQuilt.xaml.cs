	using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Utility;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using CraftingDocumentNS;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using quasaBex.App.Shared.Canvas;
using quasaBex.App.Shared;
using Newtonsoft.Json.Linq;
using SkiaSharp.Views.Maui;
using SkiaSharp;
using Svg.Skia;
using System.ComponentModel;
using static quasaBex.App.Shared.Canvas.TouchEventsSanitizer;
#if WINDOWS
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml;
#endif
using IView = Microsoft.Maui.IView;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Handlers;
using Color = Microsoft.Maui.Graphics.Color;
using TouchPointsVector = quasaBex.App.Shared.Canvas.TouchEventsSanitizer.TouchPointsVector;
using Size = Microsoft.Maui.Graphics.Size;
using SkiaSharp.Extended.UI.Controls;
using XY = quasaBex.App.Shared.Canvas.TouchEventsSanitizer.XY;

	namespace Cyvarix.Crafting.Views
{
	[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
	public partial class CraftingProjectForQuilt
		: global::Microsoft.Maui.Controls.ContentPage, ITouchCanvasViewHandlerDelegate
			{
				private bool isInitialized;
				float _displayDensity = 1;
				private const float MarginValue = 3;
				private readonly II18n _i18n;
				private int _zoomToCanvasInSizingCounter;
				private float HalfInchMarginValue = 5f;
				private float MatlessMarginYValue = 18f;
				private float MatlessMarginXValue = 12f;

				TouchCanvasViewHandler _touchCanvasViewHandler = new TouchCanvasViewHandler();

				global::Microsoft.Maui.Controls.PinchGestureRecognizer _pinchGestureRecognizer = new global::Microsoft.Maui.Controls.PinchGestureRecognizer();

				void ITouchCanvasViewHandlerDelegate
					.InitCanvasViewDrawCoordToDocument (TouchEventsSanitizer tes)
				{
					var weakSelf = new WeakReference<CraftingProjectForQuilt>(this);

					tes.CanvasViewDrawCoordToDocument
							= (SKPoint ptCanvasViewDraw) => {
							// The page is held weakly so the sanitizer's delegate does not keep
							// the page alive. Once the page has been collected, points pass
							// through unchanged.
							if (weakSelf.TryGetTarget (out var self)) {
								SKMatrix mtx =
									self._viewModel?.DrawMatrix
											?? SKMatrix.Identity;

								SKRectI rctBounds = self._touchCanvasViewHandler.DrawBounds;

								// Touches map back through the inverse of DrawMatrix, then the
								// half-difference between draw bounds and mat size is subtracted.
								// This undoes the centring that CalculateMatrix applies before
								// drawing. Example: bounds 800 wide and a mat 600 mm wide give a
								// delta of 100, so 100 is removed in x.
								float xrulerDelta = rctBounds.Width / 2f
										- self._viewModel.CraftingMatWidthInMm / 2f;

								float yruleDelta = rctBounds.Height / 2f
										- self._viewModel.CraftingMatHeightInMm / 2f;

								mtx = mtx.Invert ();
								mtx = mtx.PostConcat (
										SKMatrix.CreateTranslation (-xrulerDelta, -yruleDelta));

								return mtx.MapPoint (ptCanvasViewDraw);
							}
							return ptCanvasViewDraw;
						};
				}

				void ITouchCanvasViewHandlerDelegate.OnOneFingerTap(TouchEventsSanitizer sanitizer,
						CraftingTouchState sharedCraftingTouchState,
						TouchEventsSanitizer.TouchPointsVector touchPointsVector)
				{

				}

				void ITouchCanvasViewHandlerDelegate.OnOneFingerDelta(TouchEventsSanitizer sanitizer,
					CraftingTouchState sharedCraftingTouchState,
					float xDocDelta, float yDocDelta,
					SKPoint skPoint)
				{
					void DrawMatrixMove(CraftingProjectForQuiltViewModel _viewModel, float xDocDelta, float yDocDelta)
						{
							SKMatrix mtx = _viewModel.DrawMatrix;
							// The document delta is multiplied by the current scale to get a
							// view-space translation, and it is post-concatenated so it acts in
							// view coordinates. ScaleX is used for both axes, which assumes the
							// scale is uniform.
							_viewModel.DrawMatrix = mtx.PostConcat(
									SKMatrix.CreateTranslation(
											xDocDelta * mtx.ScaleX,
											yDocDelta * mtx.ScaleX));
							canvasView.InvalidateSurface();
					}
					if (_viewModel?.CurrentCraftingDocument != null  && _viewModel != null)
					{
						if (_viewModel.CraftProjectTouchMode == CraftProjectTouchMode.@default)
						{
							// With no selection frame, or when no tracker is captured, a
							// one-finger drag pans the canvas instead of moving pieces.
							if (SelectionRectangle == null)
							{
								DrawMatrixMove(_viewModel, xDocDelta, yDocDelta);

							}
							else if (!sharedCraftingTouchState.HasCapturedTracker)
								DrawMatrixMove(_viewModel, xDocDelta, yDocDelta);
							else
								OnOneFingerDeltaHandler_Default(sharedCraftingTouchState, xDocDelta,
									yDocDelta, skPoint);


						}
						else
						{
							// In modes other than movePaths, the drag updates the second corner of
							// the zoom rectangle and keeps its first corner.
							// zoomToRectanglePoints.Value throws if no start point has been set.
							var points = _viewModel.zoomToRectanglePoints.Value;
							_viewModel.zoomToRectanglePoints = (points.Item1, skPoint);

							canvasView.InvalidateSurface();
						}
					}
				}
				private const string UpdateIconStatusKey = "IsUpdateAvailable";
				SKSvg svgCraftingMat;
				CraftingProjectForQuiltViewModel viewModel;
				 SvgSelectionRectangle _selectionRectangle;
		private readonly Microsoft.Maui.Storage.IPreferences _preferences;
				
				private void OnOneFingerDeltaHandler_Default(CraftingTouchState sharedCraftingTouchState,
						float x, float y,
						SKPoint absDocCoord)
				{
				}

				void ITouchCanvasViewHandlerDelegate.OnTwoFingerPan(
						TouchEventsSanitizer tes,
						XY pt)
				{
					if (_viewModel != null)
					{
						var mtx = _viewModel.DrawMatrix;
						_viewModel.DrawMatrix =
						  mtx.PostConcat(
							SKMatrix.CreateTranslation(
							pt.X * mtx.ScaleX,
							pt.Y * mtx.ScaleX));

						canvasView.InvalidateSurface();
					}
				}

				void ITouchCanvasViewHandlerDelegate.OnOneFingerEnd(
					TouchEventsSanitizer tes,
					CraftingTouchState sharedCraftingTouchState)
				{
				}

				void ITouchCanvasViewHandlerDelegate.OnReleasedOrCancel(
						TouchEventsSanitizer tes,
						CraftingTouchState sharedCraftingTouchState)
				{
				}

				void ITouchCanvasViewHandlerDelegate.OnFirstTouchMovedEvent (
							TouchEventsSanitizer tes,
							CraftingTouchState sharedCraftingTouchState,
							TouchEventsSanitizer.TouchPointsVector[] touchPointsVectorArray)
				{
				}
				
				void ITouchCanvasViewHandlerDelegate.OnTwoFingerPinch(TouchEventsSanitizer tes,
					float scale, SKPoint pt)
				{
					if (_viewModel != null)
					{

						var mtx = _viewModel.DrawMatrix;
						// Scaling about the pinch point keeps that point fixed on screen while the
						// rest of the view zooms around it.
						_viewModel.DrawMatrix =
						 mtx.PostConcat(
							 SKMatrix.CreateScale(
							  scale, scale,
							  pt.X, pt.Y));

						canvasView.InvalidateSurface();
					}
				}
				public SvgSelectionRectangle SelectionRectangle
				{
					get => _selectionRectangle;

					set
					{
						// Any assignment, including null, triggers a redraw so the frame appears
						// or disappears at once.
						_selectionRectangle = value;
						canvasView.InvalidateSurface();
					}
				}

				private SvgSelectionRectangle GetSvgSelectionRectangleForSingleSelection (ICraftingDocumentElement craftingDocumentElement)
				{
					// The frame is created with its scale handlers hidden and converts stroke
					// sizes through the live zoom level.
					SvgSelectionRectangle rct = SvgSelectionRectangle.CreateForSingleSelection (craftingDocumentElement, false, false, false);
					rct.RealWorldMmAsDocumentUnit = RealWorldMmAsDocumentUnit ();
					rct.HideScaleHandlers ();
					return rct;
				}

				private global::Cyvarix.Crafting.Views.Controls.SvgSelectionRectangle GetSvgSelectionRectangleForMultiOrGroupSelection (IEnumerable<ICraftingDocumentElement> selectedObjects)
				{
					SvgSelectionRectangle rct = SvgSelectionRectangle.CreateForMultiOrGroupSelection (selectedObjects, selectedObjects, false, false, false);
					rct.RealWorldMmAsDocumentUnit = RealWorldMmAsDocumentUnit ();
					rct.HideScaleHandlers ();
					return rct;
				}

				public bool SelectByRectangle (float left, float top, float right, float bottom)
				{
					ICraftingDocument doc = _viewModel?.CurrentCraftingDocument;
					if (doc == null)
						return false;

					// Passing false for "all" limits the rectangle selection to its normal rule
					// rather than selecting everything.
					bool all = false;

					// The undo function is captured before the selection changes but is only run
					// when the selection actually changed. An empty hit therefore leaves the undo
					// stack untouched.
					Action undoFunc = doc.MakeAddPreUndoFunction();
					if (!doc.SelectByRectangle ((left, top, right, bottom), all))
						return false; 

					undoFunc ();

					return true; 
				}
				
				public Func<float, float> RealWorldMmAsDocumentUnit ()
				{
					WeakReference<CraftingProjectForQuiltViewModel> vmWeak 
							= new WeakReference<CraftingProjectForQuiltViewModel>(_viewModel);

					WeakReference<CraftingProjectForQuilt> cpWeak 
							= new WeakReference<CraftingProjectForQuilt>(this);

					return (float x) => {

						float mtxScaleX = 1f;
						if (vmWeak != null && vmWeak.TryGetTarget (out var vm) 
								&& cpWeak != null && cpWeak.TryGetTarget (out var cp)) {

							// The factor is 6.2992125 × display density ÷ zoom. It is evaluated on
							// every call, so line widths track the current zoom. Example: density
							// 2 at ScaleX 4 gives about 3.15 document units per mm. If either the
							// page or the view model is gone, the factor falls back to 1.
							mtxScaleX = 6.2992125f * cp._displayDensity / vm.DrawMatrix.ScaleX;

						}

						return x * mtxScaleX;
					};
				}

				public void MoveDesignUsingArrowKey(float x, float y)
				{
					ICraftingDocument curDoc = _viewModel?.CurrentCraftingDocument;
					if (curDoc != null && _viewModel != null && SelectionRectangle != null)
					{
						// Arrow keys move only the selected pieces whose material colour matches
						// the selected material, compared by hex with case ignored.
						var filteredData = curDoc.SelectedObjects
						   .Where(item => item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase))
						   .ToList();

						foreach (var selobj in filteredData)
						{
							TransformElement(selobj, SKMatrix.CreateTranslation(x, y));
						}
					}
				}

				public void TransformElement (ICraftingDocumentElement element, SKMatrix M)
				{
					try
					{
						// The translation is applied in canvas space, that is the element's matrix
						// times its parent's total matrix. The parent inverse is then removed so
						// the result stays local to the parent.
						SKMatrix elementMatrix = element.Transform.ToSKMatrix();
						SKMatrix parentMatrix = element.Parent.GetTotalMatrix();

						var elementTm = (elementMatrix.PostConcat(parentMatrix)).PostConcat(M);
						var transform = CraftingMatrix.FromSKMatrix(elementTm.PostConcat(parentMatrix.Invert()));
						element.Transform = transform;
						ICraftingDocument doc = _viewModel?.CurrentCraftingDocument;

						if (doc != null)
						{
							// If only one element left in the selection, make a over-element selection rectangle.
							var selectionList = doc.SelectedObjectsAndGroups
							   .Where(item => item.MaterialColor().Hex.Equals(_viewModel.SelectedMaterialColor.ToHex(), StringComparison.OrdinalIgnoreCase))
						   .ToList();

							// After each move the selection frame is rebuilt from the matching
							// pieces. If none match, the previous frame is kept.
							if (selectionList.Count() == 1)
							{
								SelectionRectangle = GetSvgSelectionRectangleForSingleSelection(selectionList.ElementAt(0));
							}
							else if (selectionList.Count() > 1)
							{
								SelectionRectangle = GetSvgSelectionRectangleForMultiOrGroupSelection(selectionList);
							}
						}
					}
					catch (Exception ex)
					{
						// A failing transform is logged and swallowed, so the key press simply has
						// no effect.
						Console.WriteLine("Exception in TransformElement " + ex.Message);
					}
				}

				private void DrawSelectionRectangle(
					SKCanvas canvas, SKMatrix mtx)
				{
					if (SelectionRectangle != null)
					{
						using (new SKAutoCanvasRestore (canvas, true))
						{
							canvas.SetMatrix(mtx);

							SelectionRectangle.Paint(canvas);
						}
					}
				}

				void ITouchCanvasViewHandlerDelegate.OnPaintSurface(
						SKPaintSurfaceEventArgs args)
				{
					OnPaintSurfaceImpl(args);
				}
				bool IsBoundryRectangleRequired()
				{
					var i18nService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<II18n>();
					string selectedText = _viewModel.SelectedCraftingMat.Text;
					// Only the 12" x 24" mats, in either orientation, count as needing the
					// boundary. The match is made against localized display text, so these strings
					// must stay in line with the mat list.
					if (selectedText == i18nService.GetString2(LanguageKeys.crafting_project_mat_12_inch_by_24_inch_landscape, "12\" x 24\" Landscape") ||
						selectedText == i18nService.GetString2(LanguageKeys.crafting_project_mat_24_inch_by_12_inch_portrait, "24\" x 12\" Portrait"))
					{
						return true;
					}
					return false;
				}
				bool IsMatlessMaterial()
				{
					var i18nService = Microsoft.Maui.Controls.Application.Current.Handler.MauiContext.Services.GetService<II18n>();
					if (_viewModel.SelectedCraftingMat.Text == i18nService.GetString2(LanguageKeys.crafting_project_mat_no_cutting_mat, "No Cutting Mat"))
					{
						return true;
					}
					return false;
				}
				private void OnPaintSurfaceImpl(
						SKPaintSurfaceEventArgs args)
				{
					if (_viewModel != null && args != null && args.Surface != null)
					{
						SKImageInfo info = args.Info;
						SKMatrix mtx = CalculateMatrix(info.Width, info.Height,
								 _viewModel.CraftingMatWidthInMm,
								 _viewModel.CraftingMatHeightInMm,
								 _viewModel.DrawMatrix);

						bool nextPageLoaded = _preferences.Get("NextPageLoaded", false);
						// The margin shift runs only after the next page has loaded and only for a
						// boundary mat or for no mat. The "IsElementUpdated" preference ensures
						// each document is shifted once.
						if ((IsBoundryRectangleRequired() || IsMatlessMaterial()) && nextPageLoaded == true)
						{

							_viewModel.IsElementUpdated = _preferences.Get("IsElementUpdated", false);

							if (!_viewModel.IsElementUpdated)
							{
								bool commandsRequired = _preferences.Get("CommandsRequired", false);
								float marginValueX = 0;
								float marginValueY = 0;
								if (commandsRequired == true)
								{
									// The margins differ depending on whether commands were
									// required. Boundary mats never shift in x, while matless
									// layouts shift in both x and y.
									marginValueX = IsBoundryRectangleRequired() ? 0 : 12;
									marginValueY = IsBoundryRectangleRequired() ? 8 : 18;
								}
								else
								{
									marginValueX = IsBoundryRectangleRequired() ? 0 : 14;
									marginValueY = IsBoundryRectangleRequired() ? 15 : 25;
								}

								// On Windows the cutter's copy of the document is shifted when it
								// has elements; otherwise the current document is.
								foreach (var data in (Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI) && SendToCutterPopupPageViewModel.CutterCraftingDocument != null && SendToCutterPopupPageViewModel.CutterCraftingDocument.Elements.Count() > 0) ? SendToCutterPopupPageViewModel.CutterCraftingDocument.Elements : _viewModel.CurrentCraftingDocument.Elements)
								{
									bool isCuttingCompleted = data.IsCuttingCompleted;
									bool isTransformed = data.Transform != null && data.IsTransformed;
									bool isWindows = Microsoft.Maui.Devices.DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.WinUI);

									// On Windows only pieces that were both transformed and cut
									// are moved. On other platforms every transformed piece is
									// moved.
									if ((isWindows && isTransformed && isCuttingCompleted) || (!isWindows && isTransformed))
									{
										_viewModel.TransformElement(data, SKMatrix.CreateTranslation(marginValueX, marginValueY));
										_viewModel.IsElementUpdated = true;
										// The cut flag is cleared so the same piece is not shifted
										// again on a later paint.
										data.IsCuttingCompleted = false;
										_preferences.Set("IsElementUpdated", true);
									}
								}

								if (_viewModel.IsElementUpdated)
								{
									_viewModel.ResetCraftingDocument();
								}
							}
						}
						_displayDensity = (float)DeviceDisplay.MainDisplayInfo.Density;

						var canvas = args.Surface.Canvas;
						var info2 = args.Info;

						// An empty matrix means the view has not been fitted yet. The fit is
						// deferred on a timer and this frame is skipped, and ZoomToCanvas then
						// redraws.
						if (_viewModel.DrawMatrix == SKMatrix.Empty)
						{
							// Trebuie o mica intarziere pentru ca
							// sa ruleze pe MAUI UI Thread.

							Microsoft.Maui.Controls.Device.StartTimer(
								TimeSpan.FromMilliseconds(5),
								delegate {
									ZoomToCanvas();
									return false;
								});

							return;
						}
						var mtx2 = CalculateMatrix(info2.Width, info2.Height,
								 _viewModel.CraftingMatWidthInMm,
								 _viewModel.CraftingMatHeightInMm,
								 _viewModel.DrawMatrix);

						canvas.Clear(SKColor.Parse("#9e9e9e"));

						DrawCraftingMat(
								args.Surface.Canvas,
								mtx2);

						var material = _viewModel.SelectedMaterialColor;

						DrawCraftingMaterial(
								args.Surface.Canvas,
								material,
								mtx2);
						if (IsBoundryRectangleRequired())
						{
							DrawCraftingBorder(
									args.Surface.Canvas, mtx2);
						}
						else
						{
							DrawDefaultCraftingBorder(
									args.Surface.Canvas, mtx2);
						}

						// draw paths
						CanvasDrawParams drawParams = new CanvasDrawParams
						{
							IsAntialiased = true,
							RemoveFillForCutPaths = true
						};
						
						var conv
								= (SKPoint ptCanvasViewDraw) =>
										mtx2.Invert().MapPoint(ptCanvasViewDraw);

						drawParams.SetupUnitConversion (conv, (float) DeviceDisplay.MainDisplayInfo.Density);
						drawParams.UsageToDraw = CraftingUsage.Material;

						using (new SKAutoCanvasRestore(canvas, true))
						{
							// Material pieces are drawn first and non-material pieces after them,
							// so the non-material ones appear on top.
							canvas.SetMatrix(mtx2);
							drawParams.MaterialSizeWidthInMm = _viewModel.MaterialSizeWidthInMm;

							_viewModel?.CurrentCraftingDocument?.DrawElements(
									canvas, drawParams);

							drawParams.UsageToDraw = CraftingUsage.NonMaterial;

							_viewModel?.CurrentCraftingDocument?.DrawElements(
									canvas, drawParams);
						}

						DrawSelectionRectangle(args.Surface.Canvas, mtx2);
						if(_viewModel.IsRulerVisible == true)
						{
							DrawRuler(args.Surface.Canvas, mtx2);
						}
						// Tool content is drawn with the matrix computed before the margin shift.
						// Both matrices come from the same inputs unless DrawMatrix changed in
						// between.
						DrawToolContent(args.Surface.Canvas,  mtx);
					}
				}

				void DrawToolContent (SKCanvas canvas,  SKMatrix mtx)
				{
				if (_viewModel?.CraftProjectTouchMode == CraftProjectTouchMode.boxSelect) 
					{
						using (new SKAutoCanvasRestore (canvas, true))
						{
							canvas.SetMatrix (mtx);

							SKRect? selectionRect = _viewModel?.RectForBoxSelect();
							if (selectionRect != null)
							{
								canvas.DrawRect(selectionRect.Value, new SKPaint
								{
									Style = SKPaintStyle.Stroke,
									Color = SKColors.Blue,
									StrokeWidth = RealWorldMmAsDocumentUnits() * 0.5f
								});
							}
						}
					}
				}

					 void DrawRuler(
		global::SkiaSharp.SKCanvas canvas, SKMatrix mtx)
		{
		CraftingCanvasRuler ruler = MakeRuler(canvas, mtx);
			ruler.LeftGapInDips = 5; 
			ruler.TopGapInDips = 5;

			SKRect boundingRect = new SKRect();
			if (SelectionRectangle != null )
			{
				// With no selection, an empty rectangle is passed to the ruler, so no selection
				// extent is marked.
				boundingRect = SelectionRectangle.Bounds;
			}
			
			ruler.Draw(
			_viewModel.CraftingMatWidthInMm,
			_viewModel.CraftingMatHeightInMm, boundingRect);
		}
	 
			   CraftingCanvasRuler MakeRuler (SKCanvas canvas, SKMatrix mtx)
			   {
				   return new CraftingCanvasRuler()
				   {
					   Canvas = canvas,
					   MainDisplayDensity = (float)DeviceDisplay.MainDisplayInfo.Density,
					   DocumentTransform = mtx,
					   Units = _viewModel.MeasurementUnits
				   };
			   }	
   
				CraftingProjectForQuiltViewModel _viewModel =>
					(CraftingProjectForQuiltViewModel)BindingContext;

				public CraftingProjectForQuilt (Microsoft.Maui.Storage.IPreferences preferences, II18n i18n)
				{
					_preferences = preferences;
					_i18n = i18n;
					InitializeComponent ();
					WeakReferenceMessenger.Default.Register<string>(this, OnMessageReceived);
					UpdateIconVisibilityFromPreferences();
					// The view model is resolved from the container. Assigning BindingContext
					// fires OnBindingContextChanged, which subscribes to property changes and sets
					// viewModel.
					BindingContext = Microsoft.Maui.Controls.Application.Current.MainPage.Handler.
						MauiContext.Services.GetService<CraftingProjectForQuiltViewModel>();
			// Pinch gestures are added only on Mac Catalyst, where PinchZoomHandlerMacCatalyst
			// maps the pinch scale to a zoom value.
			if ( DeviceInfo.Platform.Equals(Microsoft.Maui.Devices.DevicePlatform.MacCatalyst))
				AddGestures();
					
					_touchCanvasViewHandler.CanvasView = canvasView;
					_touchCanvasViewHandler.Delegate = this;
				}
				private void OnMessageReceived(object recipient, string message)
				{
					UpdateIconVisibilityFromPreferences();
				}
				private void UpdateIconVisibilityFromPreferences()
				{
					bool isVisible = Microsoft.Maui.Storage.Preferences.Get(UpdateIconStatusKey, false);
					SetUpdateIconVisibility(isVisible);
				}
				private void SetUpdateIconVisibility(bool isVisible)
				{
					ManageMachinesIndicator.IsVisible = isVisible;
				}
				internal float RealWorldMmAsDocumentUnits() => 6.2992125f * _displayDensity / _viewModel.DrawMatrix.ScaleX;
				protected override void OnAppearing()
				{
					base.OnAppearing();
				if (!isInitialized)
				{  
					// Initialization runs only on the first appearance; later appearances reuse
					// the state already loaded.
					viewModel.InitializeAsync();
					isInitialized = true;
				}
			}
			
				protected override void OnDisappearing()
				{
					base.OnDisappearing();
					
				}
				private void AddGestures()
				{
					SetGestureUpdate();
			if (canvasView != null)
				  canvasView.GestureRecognizers.Add(_pinchGestureRecognizer);
				}
				private void SetGestureUpdate()
				{
					_pinchGestureRecognizer.PinchUpdated += OnPinchUpdated;
				 }

				public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
				{
					if (e.Status == GestureStatus.Running)
					{
						var emptySpace = PinchZoomHandlerMacCatalyst.CalculateZoomValue(e.Scale);
						OnZoom(emptySpace);
						this.canvasView.InvalidateSurface();
					}
				}
				protected override void OnBindingContextChanged()
				{
					base.OnBindingContextChanged();
					if (_viewModel != null)
					{
						// Each change of binding context adds another handler, and none is ever
						// removed.
						_viewModel.PropertyChanged += OnViewModelPropertyChanged;
						viewModel = BindingContext as CraftingProjectForQuiltViewModel;
					}
				}

				protected override void OnHandlerChanged()
				{
					base.OnHandlerChanged();
#if WINDOWS
					global::SkiaSharp.Views.Windows.SKXamlCanvas nativeCanvas = canvasView.Handler.PlatformView as global::SkiaSharp.Views.Windows.SKXamlCanvas;
					nativeCanvas.PointerWheelChanged += (object s, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e) =>
					{
						// Each wheel notch zooms by a fixed step: 101 when the delta is positive
						// and 99 otherwise. Marking the event as handled keeps the wheel from also
						// scrolling.
						var delta = e.GetCurrentPoint(nativeCanvas).Properties.MouseWheelDelta;

						if (delta != 0)
						{
							e.Handled = true;

						// Zoom out or in.
						if (delta > 0)
							OnZoom(101);
							else
							OnZoom(99);

							this.canvasView.InvalidateSurface();
						}
					};
#endif
				}

				private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
				{
					 
				 if (e.PropertyName == nameof(CraftingProjectForQuiltViewModel.PreviewZoomCounter))
					{   
						ZoomToCanvas();
					}
					
					else if (e.PropertyName == nameof(CraftingProjectForQuiltViewModel.PreviewRedrawCounter))
					{
						this.canvasView.InvalidateSurface();
					}

					else if (e.PropertyName == nameof(CraftingProjectForQuiltViewModel.CraftingMatImage))
					{   
						// The old mat SVG is dropped before any reload, so an empty image path
						// leaves no mat drawn.
						svgCraftingMat = null;

						if (!string.IsNullOrEmpty(_viewModel.CraftingMatImage))
							LoadSvg(_viewModel.CraftingMatImage);
					}


					else if (e.PropertyName == "ZoomByPercentage")
				{
							OnZoom(_viewModel.ZoomByPercentage);
							this.canvasView.InvalidateSurface();
					}
				}


			}
		}
