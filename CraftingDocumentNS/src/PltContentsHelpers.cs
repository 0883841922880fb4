/*
 * Holds the cutter command text and the settings used to produce it, plus a
 * millimetre-to-plotter-unit conversion.
 */
using System.Drawing;

namespace CraftingDocumentNS
{
	internal static class MesurementExtensions
	{
		/// <summary>
		/// Uses 40 units per millimetre, so 2.5 mm becomes 100.
		/// </summary>
		public static float MMToPLt(this float mm)
		{
		  return mm * 40.0f;
		}
	}
	
	/// <summary>
	/// What PltGenerator.CreatePlt produces: the command text for the cutter.
	/// </summary>
	public class PltContents
	{
	  public PltContents(string pltCommands) { PltCommands = pltCommands; }
	  public string PltCommands { get; }
	}

	public class PltParameters
	{
	  public int Velocity;
	  public int Head;
	  public int HeadToolType;
	  public float BladeTipOffsetInMM;
	  public RectangleF? PrintAndCutMarkerRectF;
	  public float MaterialSizeWidthInMm;
	  public bool IsMatMarginAdjustmentRequired;
	  public bool IsCommandAdjustmentRequired;
	  private int _force = 100;
	  public int Force
	  {
	  	// Reads clamp to the static MaxForce while the stored value is kept: setting 2000 reads
	  	// back 1400, and changing MaxForce affects every instance.
	  	get{ return _force > MaxForce ? MaxForce : _force;	}
	  	set{ _force = value;}
	  } 
	  public static int MaxForce = 1400;
	  public (float X,float Y) PrintCutPathOffsetInMM = (0,0);
	}	
}
