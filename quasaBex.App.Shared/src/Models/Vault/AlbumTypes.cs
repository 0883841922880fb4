/*
 * Names seven vault listing categories, numbered 0 (Recent) to 6 (WithoutAlbums) by declaration
 * order.
 */
namespace quasaBex.App.Shared.Models.Vault
{
    public enum AlbumTypes
    {
        Recent,
        Starred,
        Locked,
        Trash,
        AllDesigns,
        Album,
        WithoutAlbums
    }
}
