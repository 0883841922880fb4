using quasaBex.App.Shared.Models;

namespace Cyvarix.FabricStash.ModelsBase;

/// <summary>The real size of a fabric piece.</summary>
public class FabricDimensions
{
	public double WidthInMm { get; set; }
	public double HeightInMm { get; set; }
}

/// <summary>A fabric of the stash as shown and edited: the server's fabric with its real size and deletion date.</summary>
public class FabricDataModel : Fabric
{
	/// <summary>Deleted fabrics are kept this many days before they are gone.</summary>
	public const int KeepDeletedDays = 30;

	public string Id => ID;
	public FabricDimensions Dimensions { get; set; } = new();
	public List<FabricComposition> Compositions { get; set; } = [];
	public int DaysRemainsForDelete => DeletedAt is { } deleted ? Math.Max(0, KeepDeletedDays - (int)(DateTime.UtcNow - deleted).TotalDays) : KeepDeletedDays;

	public static FabricDataModel From(Fabric fabric) => new()
	{
		ID = fabric.ID, Name = fabric.Name, Notes = fabric.Notes, Color = fabric.Color, Pattern = fabric.Pattern, FabricType = fabric.FabricType,
		IsPrewashed = fabric.IsPrewashed, IsCustom = fabric.IsCustom, CreatedAt = fabric.CreatedAt, LastModified = fabric.LastModified, DeletedAt = fabric.DeletedAt,
	};
}
