/*
 * An empty type with no members; only its type carries meaning.
 */
namespace Cyvarix.Crafting.Services
{
    public class IsConnectedEvent
    {
    }
}
