namespace quasaBex.App.Shared.Models;

/// <summary>
/// A fabric of the user's fabric stash, as the stash server sends it.
/// </summary>
public class Fabric
{
    public string ID { get; set; }
    public string Name { get; set; }
    public string Notes { get; set; }
    /// <summary>
    /// Hex colour, e.g. "#FF336699"; shown when there is no pattern image.
    /// </summary>
    public string Color { get; set; }
    public FabricPattern Pattern { get; set; }
    public FabricType FabricType { get; set; }
    public bool IsPrewashed { get; set; }
    public bool IsCustom { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime LastModified { get; set; }
    public DateTime? DeletedAt { get; set; }
}

public class FabricPattern
{
    /// <summary>
    /// Base64 image data.
    /// </summary>
    public string ImageSource { get; set; }
}

public class FabricType
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class FabricMaterial
{
    public string Id { get; set; }
    public string Name { get; set; }
}

public class FabricComposition
{
    public string MaterialId { get; set; }
    public string Name { get; set; }
}
