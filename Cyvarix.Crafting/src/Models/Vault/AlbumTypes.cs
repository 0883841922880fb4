/*
 * Lists the vault album views, from Recent and Starred through Trash to WithoutAlbums.
 */
namespace Cyvarix.Crafting.Models.Vault;

public enum AlbumTypes : int
{
    Recent,
    Starred,
    Locked,
    Trash,
    AllDesigns,
    Album,
    WithoutAlbums
}
