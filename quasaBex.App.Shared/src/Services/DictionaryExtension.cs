using System.Collections.Generic;

namespace quasaBex.App.Shared.Services;
/// <summary>
/// Provides extension methods for the <see cref="IDictionary{TKey, TValue}"/> interface.
/// </summary>
public static class DictionaryExtension
{
    /// <summary>
    /// Tries to get the value associated with the specified key and casts it to the specified type.
    /// </summary>
    /// <typeparam name="TVal">The type of the value to return.</typeparam>
    /// <param name="d">The dictionary to get the value from (this dictionary must not be null).</param>
    /// <param name="key">The key to look up.</param>
    /// <param name="value">When this method returns, contains the value associated with the specified key, cast to the specified type if found; otherwise, the default value for the type.</param>
    /// <returns>true if the dictionary contains an element with the specified key; otherwise, false.</returns>
    public static bool TryGetValue<TVal>(this IDictionary<string, object> d, string key, out TVal value)
    {
        // The key must exist and the stored object must be a TVal; a value of the wrong type
        // counts as not found.
        if (d.TryGetValue(key, out var obj) && obj is TVal val)
        {
            value = val;
            return true;
        }

        // With no match, value is default(TVal), e.g. 0 for int or null for a reference type.
        value = default;
        return false;
    }

    /// <summary>
    /// Gets the value associated with the specified key and casts it to the specified type.
    /// </summary>
    /// <typeparam name="TVal">The type of the value to return.</typeparam>
    /// <param name="d">The dictionary to get the value from (this dictionary must not be null).</param>
    /// <param name="key">The key to look up.</param>
    /// <returns>The value associated with the specified key, cast to the specified type. If the key is not found or the value is not of the specified type, the default value for the type is returned.</returns>
    public static TVal GetValue<TVal>(this IDictionary<string, object> d, string key)
    {
        // A missing key and a value of the wrong type both give default(TVal), so a stored 0 or
        // null cannot be told apart from absence; use TryGetValue when that matters.
        if (d.TryGetValue(key, out var obj) && obj is TVal val)
        {
            return val;
        }

        return default;
    }
}
