namespace quasaBex.App.Shared.Models;

/// <summary>
/// Keys for LocalizedString_EmbApp; the member names are the translation keys. No XAML uses one yet.
/// </summary>
public enum LanguageKeys_EmbApp
{
}
