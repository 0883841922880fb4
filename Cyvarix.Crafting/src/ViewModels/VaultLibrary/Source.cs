/*
 * Whether a vault library item comes from a local or remote source.
 */
namespace Cyvarix.Crafting.ViewModels.VaultLibrary
{
    public enum Source
    {
        Local,
        Remote
    }
}
