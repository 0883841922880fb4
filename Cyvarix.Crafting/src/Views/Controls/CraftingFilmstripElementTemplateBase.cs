/*
 * Draws a scaled thumbnail of a crafting element onto a filmstrip item's Skia canvas. The paint
 * handler takes the element from the canvas view's binding context and finds its bounds: tight
 * bounds for a drawable leaf, or the combined bounds of the enumerated children for a group. It
 * then fits those bounds, centered, inside the canvas with a 2-pixel margin. SetupDrawParams
 * passes the inverse of that fit matrix and the display density to the draw parameters before
 * drawing.
 */
using System;
using Cyvarix.Crafting.ViewModels;
using CraftingDocumentNS;
using Microsoft.Maui.Controls.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using System.Linq;
using SkiaSharp.Views.Maui.Controls;
namespace Cyvarix.Crafting.Views.Controls {
	class CraftingFilmstripElementTemplateBase {
		internal static void SKCanvasViewPaintSurfaceForFilmstripItem(object sender, SKPaintSurfaceEventArgs e)
		{
			// Nothing is drawn unless the binding context is a FilmStripCraftingElement; a leaf
			// without tight bounds or a group without total bounds also draws nothing.
			if ((sender as SKCanvasView).BindingContext is FilmStripCraftingElement fsce) {
				var canvasDrawParams=new CanvasDrawParams {IsAntialiased=true,MinimumStrokeWidthInDips=0.5f,DrawSingleOutline=true};
				if(fsce.CraftingElement is ICraftingElementDrawable && fsce.CraftingElement is ICraftingElementLeaf leaf) {
					if(leaf.TightTransformedBoundingRect() is SKRect rect){
						SKCanvas canvas=e.Surface.Canvas;
						SKRect canvasRect=new SKRect(0,0,e.Info.Width,e.Info.Height);
						canvasRect.Inflate(-2,-2);
						// A uniform scale makes the whole bounds fit: a 100x100 canvas shrinks to
						// 96x96, and bounds of 48x24 give min(2, 4) = 2, which fills the width.
						float scale = Math.Min(canvasRect.Width / rect.Width, canvasRect.Height / rect.Height);
						// Restores the canvas matrix when the block ends.
						using (var _ =new SKAutoCanvasRestore(canvas))
						{
							// Moves the bounds centre to the origin, scales it, then moves it to
							// the canvas centre.
							var matrixInSKCanvas=SKMatrix.CreateTranslation(-rect.MidX, -rect.MidY)
								.PostConcat(SKMatrix.CreateScale(scale,scale))
								.PostConcat(SKMatrix.CreateTranslation(canvasRect.MidX,canvasRect.MidY));
							canvas.SetMatrix(matrixInSKCanvas);
							canvas.Clear();
							SetupDrawParams(ref canvasDrawParams, matrixInSKCanvas);
							((ICraftingElementDrawable)fsce.CraftingElement).Draw(canvas, fsce.CraftingElement.GetTotalMatrix(),canvasDrawParams);
						
						}
					}

				}
				else if (fsce.CraftingElement.IsGroupType())
				{
					var bound=fsce.CraftingElement.Enumerate().CalculateTotalTransformedBounds();
					if (bound is SKRect rect) {
						SKCanvas canvas=e.Surface.Canvas;
						SKRect canvasRect=new SKRect(0,0,e.Info.Width,e.Info.Height);
						canvasRect.Inflate(-2,-2);
						float scale = Math.Min(canvasRect.Width / rect.Width, canvasRect.Height / rect.Height);
						using (SKAutoCanvasRestore _ = new SKAutoCanvasRestore(canvas))
						{
							var matrixInSKCanvas = SKMatrix.CreateTranslation(-rect.MidX, -rect.MidY)
								.PostConcat(SKMatrix.CreateScale(scale, scale))
								.PostConcat(SKMatrix.CreateTranslation(canvasRect.MidX, canvasRect.MidY));
							canvas.SetMatrix(matrixInSKCanvas);
							canvas.Clear();
							SetupDrawParams(ref canvasDrawParams, matrixInSKCanvas);
							// Only drawable children are drawn, each with its own total matrix.
							foreach(var drawable in fsce.CraftingElement.Enumerate().Where(x=> x is ICraftingElementDrawable).Select(x=>(Child:x,Drawable:x as ICraftingElementDrawable)))
							{
								drawable.Drawable.Draw(canvas, drawable.Child.GetTotalMatrix(), canvasDrawParams);
							}
						}
					}
				}
				
			}
		}
		static void SetupDrawParams (ref CanvasDrawParams drawParams, SKMatrix matrixInSKCanvas)
		{
			var mInv = SKMatrix.Identity;
			// Falls back to identity when the fit matrix cannot be inverted.
			Func<SKPoint, SKPoint> skCanvasToLocal = x => x;
			if (matrixInSKCanvas.TryInvert(out mInv)) {
				skCanvasToLocal = (SKPoint x) => mInv.MapPoint(x);
			}
			drawParams.SetupUnitConversion(skCanvasToLocal, (float)DeviceDisplay.MainDisplayInfo.Density);
		}
	}
}
