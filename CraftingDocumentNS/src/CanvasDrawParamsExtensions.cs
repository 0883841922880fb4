/*
 * Converts stroke widths between drawing units and device-independent pixels (dips) for a
 * CanvasDrawParams value, so that a stroke can be widened to a minimum on-screen thickness.
 * SetupUnitConversion stores a pair of conversion functions on the struct. Until it has run, both
 * conversions use a fixed ratio of 8 dips per draw unit.
 */
using System;
using SkiaSharp;


namespace CraftingDocumentNS
{
	public static class CanvasDrawParamsExtensions
	{
		public static float DefaultDipsPerDrawUnit	=>	8f;

		public static float AdjustStrokeWidthForMinimumDips(this CanvasDrawParams dp, float strokeWidthInDrawUnits)
		{
			if ( dp.MinimumStrokeWidthInDips == null )
			{
				return strokeWidthInDrawUnits;
			}

			var	wInDips	=	DrawUnitsToDips(dp, strokeWidthInDrawUnits);
			var	wMin	=	dp.MinimumStrokeWidthInDips.Value;

			// Clamping happens in dips, then converts back. With the default ratio, a 0.1-unit
			// stroke is 0.8 dips, and a 2-dip minimum raises it to 2 / 8 = 0.25 units.
			wInDips	=	Math.Max(wInDips, wMin);
			strokeWidthInDrawUnits	=	DipsToDrawUnits(dp, wInDips);
			return strokeWidthInDrawUnits;
		}

		public static float		DrawUnitsToDips(this CanvasDrawParams dp, float x)
		{
			return dp.UnitConversion switch
			{
				var unitConversion when unitConversion != null => 
					unitConversion.Value.dipsMultiplier(x),

				_ =>
					x * DefaultDipsPerDrawUnit,
			};
		}

		public static float		DipsToDrawUnits(this CanvasDrawParams dp, float x)
		{
			return dp.UnitConversion switch
			{
				var unitConversion when unitConversion != null => 
					unitConversion.Value.unitsMultiplier(x),

				_ =>
					x / DefaultDipsPerDrawUnit,
			};
		}

		/// <summary>
		/// The ref receiver makes the stored conversion land on the caller's variable, not on a
		/// copy. Only the horizontal span of one view pixel is measured.
		/// </summary>
		public static void	SetupUnitConversion(this ref CanvasDrawParams dp, Func<SKPoint, SKPoint> canvasViewCoordToDocFn, float displayDensity)
		{
			var	docPt0	=	canvasViewCoordToDocFn(new SKPoint(0, 0));
			var	docPt1	=	canvasViewCoordToDocFn(new SKPoint(1,1));

			var	size		=	(docPt1.X - docPt0.X);

			var	multiplier		=	1/(size * displayDensity);

			dp.UnitConversion = (
									x => x * multiplier, 
									x => x / multiplier
			                    );
		}
    }
}
