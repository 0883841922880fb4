namespace Cyvarix.Crafting.Services;

/// <summary>
/// Marker of the platform utility class (Cyvarix.Crafting.Utility.Utility).
/// </summary>
public interface IUtility
{
}
