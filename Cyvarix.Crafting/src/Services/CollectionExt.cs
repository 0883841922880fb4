/*
 * Adds a linear lookup over (key, value) pair collections: Find returns (true, value) for the
 * first matching key, else (false, null), also for a null collection.
 */
using System.Collections.Generic;

namespace Cyvarix.Crafting.Services;

internal static class CollectionExt
{
    internal static (bool, string?) Find(this ICollection<(string, string)> collection, string needle)
    {
        if (collection == null)
        {
            return (false, null);
        }

        foreach (var item in collection)
        {
            var (key, value) = item;
            if (key == needle)
            {
                return (true, value);
            }
        }

        return (false, null);
    }

}
