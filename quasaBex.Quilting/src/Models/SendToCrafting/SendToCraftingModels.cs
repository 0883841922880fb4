using quasaBex.App.Shared.Models;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models.Quilt;
using SkiaSharp;

namespace quasaBex.Quilting.Models.SendToCrafting;

public class Instruction
{
	public string Title { get; set; }
}

/// <summary>How a block (or strip) is sewn: its title, its drawing (SVG) and its pieces.</summary>
public class StitchingInstruction
{
	public Instruction Instruction { get; set; } = new();
	public string Picture { get; set; }
}

/// <summary>The outline of one piece to cut, in quilt units.</summary>
public class PieceGeometry
{
	public QuiltAreaItemType QuiltAreaType { get; set; }
	public PatchShape Type { get; set; }
	public float Width { get; set; }
	public float Height { get; set; }
	public Fabric Fabric { get; set; }
	public List<SKPoint> Points { get; set; } = [];
}

public class FabricYardage
{
	public PieceGeometry Shape { get; set; }
}

/// <summary>Pieces of one shape and fabric, and how many of them the quilt needs.</summary>
public class QuiltPatches
{
	public FabricYardage FabricYardage { get; set; }
	public int Count { get; set; }
}

/// <summary>A cutting mat the pieces are laid on.</summary>
public class CuttingMat
{
	public string Name { get; set; }
	public float WidthInMm { get; set; }
	public float HeightInMm { get; set; }

	public override string ToString() => Name;
}
