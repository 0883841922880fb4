/*
 * Previews a selected shape on a SkiaSharp canvas and turns view-model property changes into
 * redraws and recalculations. When the view model reports the tab became visible, the shape's
 * first SVG path becomes a cut path scaled so its larger side is 203.2 mm. That path is stored on
 * the view model together with a new crafting document, and the transform values are reset. Other
 * changes either just invalidate the canvas or first ask the view model to rebuild a border or
 * seam allowance; the seam rebuild is debounced through a shared counter. Painting draws a grid
 * sized from the element dimensions, then draws the document centred and scaled to the clip.
 */
namespace EmbroideryApp.Views;

using System.ComponentModel;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using CraftingDocumentNS;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Graphics;
using Application = Microsoft.Maui.Controls.Application;

[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell", "S101:Types should be named in PascalCase form", Justification = "Used custom partial navigation. Partial class name is dependent on xaml file name")]
public partial class AdvancedShapesTab : ContentView
{
	private readonly int _sidePadding = 5;

	/// <summary>
	/// Incremented once per seam-margin change; each pending timer compares the value it captured
	/// against this field to learn whether a newer change arrived.
	/// </summary>
	private int _selectedSeamMarginChangedCounter = 0;
	private SKMatrix _canvasTranslateMatrix;

	public AdvancedShapesTab()
	{
		InitializeComponent();
	}

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();
		// _viewModel casts BindingContext, so the handler is attached only when the new context is
		// a CommonShapesViewModel.
		if (_viewModel != null)
		{
			_viewModel.PropertyChanged += OnViewModelPropertyChanged;
		}
	}

	[System.Obsolete]
	private async void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (_viewModel == null) // Nothing to do without ViewModel.
		{
			return;
		}

		if (e.PropertyName == "IsAdvancedTabVisible")
		{
			canvasViewImage?.InvalidateSurface();

			// Add SKPath as craftingDocument
			SKRect bounds = AddPathElementBounds(); // also adds element to craftingDocument.
			// With no selected shape the returned bounds are all zero, so both sizes and their
			// clones become 0.
			_viewModel.ElementHeight = bounds.Height;
			_viewModel.ElementWidth = bounds.Width;

			// Store initial math values for easier reset
			_viewModel.ElementHeightClone = bounds.Height;
			_viewModel.ElementWidthClone = bounds.Width;

			// Set initial rotation angle to zero
			_viewModel.ShapetransformRotation = 0;
			_viewModel.prevRotationValue = 0;
			_viewModel.SelectedPickerItem = _viewModel.PickerItemSource.FirstOrDefault();
			_viewModel.IsBorderAvailable = false;
			_viewModel.TransformLockProportions = true;
			_viewModel.ChangeToDefaultValues(false);

			ScrollToTop();
		}
		else if (e.PropertyName == "SelectedSvgElementCounter")
		{
			canvasViewImage?.InvalidateSurface();
		}
		else if (e.PropertyName == "ElementHeight" || e.PropertyName == "ElementWidth")
		{
			_viewModel.IsElementHeightWidthChanged = true;
			canvasViewImage?.InvalidateSurface();
		}
		else if (e.PropertyName == "MaterialColor" || e.PropertyName == "ExcludeHolesSwitch" || e.PropertyName == "IsAddborderGroupedToggled" || e.PropertyName == "IsRoundCornerSelected" || e.PropertyName == "AddBorderMarginInMm")
		{
			if (!_viewModel._isDefaultSet)
			{
				if (e.PropertyName == "MaterialColor")
				{
					Application? app = Application.Current;
					Shell? shell = app.MainPage as Shell;
					if (shell != null 
					&& shell.CurrentPage.Navigation.ModalStack.Any()
					)
					{
						// With a modal page on the shell's navigation stack, a material colour
						// change waits 250 ms before the border is rebuilt.
						await Task.Delay(250);
					}
				}

				// The worker only queues the flag change to the main thread, so the await finishes
				// once it is queued, not once IsInProgress is set.
				await Task.Run(() =>
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						_viewModel.IsInProgress = true;
					});
				});
				_viewModel.CreateBorder();
				canvasViewImage?.InvalidateSurface();
			}
		}
		else if (e.PropertyName == "AddSeamMarginInMm" && !_viewModel._isDefaultSet)
		{
			await Task.Run(() =>
			{
				MainThread.BeginInvokeOnMainThread(() =>
				{
					_viewModel.IsInProgress = true;
				});
			});
			// Debounce example: three changes within 300 ms capture 1, 2 and 3, and only the timer
			// holding 3 calls CreateSeamAllowance. All three timers still invalidate the canvas.
			int counter = System.Threading.Interlocked.Increment(ref _selectedSeamMarginChangedCounter);

			Microsoft.Maui.Controls.Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
			{
				// Only calculate when no newer change has been queued.
				if (counter == _selectedSeamMarginChangedCounter)
				{
					_viewModel.CreateSeamAllowance();
				}
				canvasViewImage?.InvalidateSurface();

				// Returning false stops the timer, so each change fires exactly once.
				return false;
			});
		}
	}

	/// <summary>
	/// Returns zero bounds unless a shape is selected and marked ItemSelected. Otherwise it also
	/// stores the scaled cut path, its bounds and a new document on the view model.
	/// </summary>
	private SKRect AddPathElementBounds()
	{
		if (_viewModel.SelectedShape != null && _viewModel.SelectedShape.ItemSelected)
		{
			string pathData = _viewModel.SelectedShape.SamplesPathData.FirstOrDefault();

			List<ICraftingDocumentElement> _elements = new();

			// Add element to elements
			ICraftingDocumentElement craftPath = ElementFactory.CreateCutPathWithSvgPathData(pathData, new CraftingDocumentRGB() { r = 170, g = 129, b = 172 });
			_elements.Add(craftPath);

			// Empty bounds fall back to a zero rectangle, which skips the scaling step below.
			SKRect bounds = _elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);

			// Scale the element to fit 8 x 8 inches based on its original size
			if (bounds.Width > 0 && bounds.Height > 0)
			{
				float desiredWidth = 8;
				float desiredHeight = 8;
				// Example: a 100 x 50 mm path gives scaleX 2.032 and scaleY 4.064. The smaller
				// one, 2.032, is applied to both axes, giving 203.2 x 101.6 mm.
				double scaleX = (desiredWidth * 25.4) / bounds.Width; // Inches to mm conversion
				double scaleY = (desiredHeight * 25.4) / bounds.Height; // Inches to mm conversion

				// Make sure aspect ratio is kept
				float scale = (float)Math.Min(scaleX, scaleY);

				craftPath!.TransformElement(SKMatrix.CreateScale(scale, scale));
				bounds = _elements.CalculateTotalTransformedBounds() ?? new SKRect(0, 0, 0, 0);
			}

			_viewModel.bounds = bounds;

			// Set element to document
			ICraftingDocument document = CraftingDocument.Create();
			// The document receives the same path data plus the cut path's scale transform, so it
			// draws at the scaled size.
			document.AddPath(pathData,
								new CraftingDocumentRGB() { r = 170, g = 129, b = 172 }, 
								fillRule: FillRule.NonZero, 
								fillColorRGB: new CraftingDocumentRGB() { r = 170, g = 129, b = 172 },
								weight: 1.0f,
								infill: null,
								transform: craftPath.Transform,
								penColorRGB: new CraftingDocumentRGB() { r = 170, g = 129, b = 172 }
								);
			_viewModel.pathElementToCanvas = craftPath;
			_viewModel.craftingDocument = document;
			// Both fields refer to the same document instance.
			_viewModel.craftingDocumentClone = document;


			return bounds;
		}
		return new SKRect(0f, 0f, 0f, 0f);
	}

	/// <summary>
	/// Yields null for any other binding context type, which is why every handler checks it first.
	/// </summary>
	private CommonShapesViewModel _viewModel => BindingContext as CommonShapesViewModel;

	private int SquareSizeInDips => 10;

	private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs e)
	{
		if (_viewModel == null)
		{
			return;
		}

		SKCanvas canvas = e.Surface.Canvas;
		canvas.Clear(SKColor.Parse("#e1f3e9"));

		float height;
		float width;

		// FIGMA values
		if (_viewModel.ElementHeight == _viewModel.ElementWidth)
		{
			height = 10 * (_viewModel.ElementHeight / 203.2f);
			width = 10 * (_viewModel.ElementHeight / 203.2f);
		}
		else if (_viewModel.ElementHeight > _viewModel.ElementWidth)
		{
			height = 10 * (_viewModel.ElementHeight / 203.2f);
			width = 10 * (_viewModel.ElementHeight / 203.2f);
		}
		else
		{
			height = 10 * (_viewModel.ElementWidth / 203.2f);
			width = 10 * (_viewModel.ElementWidth / 203.2f);
		}

		// guideline squares
		float guidelineX = e.Info.Width / width;
		float guidelineY = e.Info.Height / height;

		// DRAW SQUARES AROUND THE CANVAS
		using (var paint = new SKPaint())
		{
			paint.Color = SKColor.Parse("#91afca");
			paint.StrokeWidth = 1;

			// Draw vertical lines
			for (int i = 0; i <= width; i++)
			{
				float x = i * guidelineX;
				canvas.DrawLine(x, 0, x, e.Info.Height, paint);
			}

			// Draw horizontal lines
			for (int i = 0; i <= height; i++)
			{
				float y = i * guidelineY;
				canvas.DrawLine(0, y, e.Info.Width, y, paint);
			}
		}

		if (_viewModel.SelectedShape != null)
		{
			var normalPaint = new SKPaint() { IsAntialias = true, Color = new SKColor(170, 129, 172, 127) };

			// Draw the document
			if (_viewModel.SelectedShape.ItemName != null && _viewModel.pathElementToCanvas != null)
			{
				float tempVariableX = canvas.LocalClipBounds.Width;
				float tempVariableY = canvas.LocalClipBounds.Height;
				// The result of CalculateMatrix depends only on the canvas device clip centre, not
				// on these sizes.
				float viewWidth = e.Info.Width * (float)DeviceDisplay.MainDisplayInfo.Density;
				float viewHeight = e.Info.Height * (float)DeviceDisplay.MainDisplayInfo.Density;
				SKMatrix mtx = CalculateMatrix(viewWidth, viewHeight, tempVariableX, tempVariableY, SKMatrix.Identity, canvas);

				CanvasDrawParams canvasDrawParams = new()
				{ 
					IsAntialiased = true, 
					RemoveFillForCutPaths = false 
				};

				// Points from the canvas view are mapped back through the inverse of the centring
				// matrix.
				canvasDrawParams.SetupUnitConversion(ptCanvasViewDraw => mtx.Invert().MapPoint(ptCanvasViewDraw), (float)DeviceDisplay.MainDisplayInfo.Density);

				using (new SKAutoCanvasRestore(canvas, true))
				{
					// SetMatrix replaces the current matrix with the centring translation, and
					// DrawImageFitToCanvas then scales on top of it, so the document origin sits
					// at the clip centre. The auto-restore undoes both after drawing.
					canvas.SetMatrix(mtx);
					
					// Scale the canvas to fit the element
					DrawImageFitToCanvas(canvas);

					_viewModel?.craftingDocument?.DrawElements(canvas, canvasDrawParams);
				}
			}
		}
	}

	private SKMatrix CalculateMatrix(double viewWidth, double viewHeight, double svgViewBoxWidth, double svgViewBoxHeight, SKMatrix drawMatrix, SKCanvas canvas)
	{
		int centerx = (int)(canvas.DeviceClipBounds.MidX);
		int centery = (int)(canvas.DeviceClipBounds.MidY);

		// Pre-concatenating with the identity matrix passed in simply gives a translation to the
		// device clip midpoint.
		return drawMatrix.PreConcat(SKMatrix.CreateTranslation((float)centerx, (float)centery)); // translate to canvas center.
	}

	private void canvasViewImage_Touch(object sender, SKTouchEventArgs e)
	{
		// Any touch event only triggers a repaint.
		canvasViewImage.InvalidateSurface();
	}

	private void OnShapeRotationChanged(object sender, EventArgs e)
	{
		// Rotation is handled by the view model; this handler triggers no redraw itself.
		_viewModel?.OnTransformRotationChangedOnTimer();
	}

	private void DrawImageFitToCanvas(SKCanvas canvas)
	{
		float pixelDensity = (float)DeviceDisplay.MainDisplayInfo.Density;

		float adder = 0;

		// Sides under 700 mm get 100 mm of padding and larger ones get 500 mm, so the uniform
		// scale below leaves room around the element.
		if (_viewModel.ElementWidthClone < 700)
		{
			// add 100 mm distance from the right (+ element size adjusting)
			adder = 100;
		}
		else
		{
			adder = 500;
		}

		int adderHeight;
		if (_viewModel.ElementHeightClone < 700)
		{
			adderHeight = 100;
		}
		else
		{
			adderHeight = 500;
		}
		
		// Adjust image to canvas size
		float graphicWidth = _viewModel.ElementWidthClone + adder;
		float graphicHeight = _viewModel.ElementHeightClone + adderHeight;

		float w1 = canvas.LocalClipBounds.Width;
		float h1 = canvas.LocalClipBounds.Height;

		// Each ratio divides the matching clip side. For 203.2 x 101.6 mm on a 600 x 600 clip, the graphic is
		// 303.2 x 201.6, the scales are 1.979 and 2.976, and 1.979 is applied.
		float scaleX =  w1 / (graphicWidth);
		float scaleY =  h1 / (graphicHeight);

		float minScale = Math.Min(scaleX, scaleY);

		// The scale is applied after the centring translation, so the element grows or shrinks
		// about the clip centre.
		canvas.Scale(minScale);
	}

	private void ScrollToTop()
	{
		// Scrolls only when the view is already scrolled, dispatching the animated scroll onto the
		// UI dispatcher.
		if (scrollViewAdvanced.ScrollY > 0)
		{
			Dispatcher.Dispatch(async () =>
			{
				await scrollViewAdvanced.ScrollToAsync(0, 0, animated: true);
			});
		}
	}

	// Keyboard focusing for desktop apps
	private void MainGridTapped(object sender, TappedEventArgs e)
	{
		// On other platforms a tap does nothing.
		if (DeviceInfo.Platform == DevicePlatform.WinUI)
		{
			if (!hiddenEntry.IsFocused)
			{
				hiddenEntry.Focus();
			}
		}
	}
}
