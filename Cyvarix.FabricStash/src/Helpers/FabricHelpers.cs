namespace Cyvarix.FabricStash.Helpers;

/// <summary>The handle of the scale line being dragged.</summary>
public enum LineHandle { None, Left, Right, Center }

/// <summary>What a drag on the crop tool moves.</summary>
public enum DragMode { None, Move, TopLeft, TopRight, BottomLeft, BottomRight }

public static class FabricUnitHelper
{
	public const double MillimetersPerInch = 25.4;

	public static double MilliMetersToInches(double millimeters) => millimeters / MillimetersPerInch;

	public static double InchesToMilliMeters(double inches) => inches * MillimetersPerInch;
}
