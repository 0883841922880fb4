/*
 * Looks up the first pair whose key equals the needle in a key/value list, giving (false, null)
 * when none matches or the list is null.
 */
using System.Collections.Generic;

namespace EmbroideryApp.Services;

static class CollectionExt {
    internal static (bool got, string gotValue) Find(this ICollection<(string Key, string Value)> collection, string needle) {
        if (collection != null) {
            foreach (var (key, value) in collection) {
                if (key == needle) return (true, value);
            }
        }
        return (false, null);
    }
}
