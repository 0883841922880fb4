/*
 * Declares an empty renderer class with no members, adding no behavior.
 */
namespace Cyvarix.Crafting.Platforms.MacCatalyst.Renderers;
public class RoundedEntryRenderer
{
}
