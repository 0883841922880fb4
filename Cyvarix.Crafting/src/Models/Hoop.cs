namespace Cyvarix.Crafting.Models;

/// <summary>
/// An embroidery hoop as the remote configuration lists it (HoopService reads the machine's hoop list).
/// Sizes are in millimetres.
/// </summary>
public class Hoop
{
	public string Identifier { get; set; }
	public string HoopId { get; set; }
	public string HoopType { get; set; }
	public string Size { get; set; }
	public bool IsAvailable { get; set; }
	public float Width { get; set; }
	public float Height { get; set; }
	public float WidthInMillimeter => Width;
	public float HeightInMillimeter => Height;
}

/// <summary>
/// A sewing machine of the remote configuration's "machines" list: which hoop list it uses and which
/// hoops of it it supports.
/// </summary>
public class Machine
{
	public string ProductIdentifier { get; set; }
	public string HoopList { get; set; }
	public string[] SupportedHoopIdentifiers { get; set; } = Array.Empty<string>();
}
