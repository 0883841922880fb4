/*
 * Chooses ascending or descending order for vault file sorting.
 */
namespace Cyvarix.Crafting.Models.Vault;

public enum SortDirection
{
    Ascending,
    Descending
}
