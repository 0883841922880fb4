using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Utility
{
    public partial class Utility :IUtility
    {
    }
}
