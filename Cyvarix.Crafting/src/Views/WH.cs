namespace Cyvarix.Crafting;

/// <summary>
/// Which side of the selection a size typed into the panel sets.
/// </summary>
public enum WH { width, height }
