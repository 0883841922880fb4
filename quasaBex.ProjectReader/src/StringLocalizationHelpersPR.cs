/*
 * Lets callers look up a translation by LanguageKeys value, turning the value into its name and
 * forwarding it with the hint.
 */
using quasaBex.App.Shared;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.Services;
using Microsoft.Extensions.DependencyInjection;

namespace quasaBex.ProjectReader;

internal static class StringLocalizationHelpersPR
{
    internal static string GetTranslatedStringFromKey(this IStringLocalization loc, LanguageKeys key, string hint)
    {
        return loc.GetTranslatedStringFromKey(key.ToString(), hint);
    }
}
