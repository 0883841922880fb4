/*
 * Gives the four keys that vault file listings can be sorted by.
 */
namespace Cyvarix.Crafting.Models.Vault;

public enum SortBy
{
    LastModified,
    Name,
    Type,
    Size
}
