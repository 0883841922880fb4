using System.Collections.Generic;

namespace Cyvarix.Crafting.Models.WhatsNew;

/// <summary>
/// The content of WhatsNew/whatsnew_{language}.json: one entry per app version, newest last.
/// </summary>
public class WhatsNewModel
{
    public List<WhatsNewItem> WhatsNew { get; set; } = new();
}

public class WhatsNewItem
{
    public string AppVersionMajorMinor { get; set; }
    public string Description { get; set; }
    public List<FeatureCategory> Features { get; set; } = new();
}

/// <summary>
/// The new features of one module ("crafting", "quilting", ...).
/// </summary>
public class FeatureCategory
{
    public string CategoryId { get; set; }
    public string Category { get; set; }
    public string Icon { get; set; }
    public Color IconColorLight { get; set; }
    public Color IconColorDark { get; set; }
    public Brush IconBackgroundLight { get; set; }
    public List<FeatureItem> Items { get; set; } = new();
}

/// <summary>
/// One new feature of a category; Index 0 is the first of its list (no rule above it).
/// </summary>
public class FeatureItem
{
    public int Index { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
}
