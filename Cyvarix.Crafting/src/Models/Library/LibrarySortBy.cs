/*
 * Holds the sort key and the sort direction choices for library listings.
 */
namespace Cyvarix.Crafting.Models.Library;
public enum LibrarySortBy
{
    PublishedDate,
    Name
}

public enum LibrarySortDirection
{
    Ascending,
    Descending
}
