using Cyvarix.Crafting.Services;

namespace Cyvarix.Crafting.Extensions;

/// <summary>
/// Interface text for a language key, looked up through the II18n service when the XAML loads
/// (or when code calls ProvideValue, which passes no service provider).
/// </summary>
[ContentProperty(nameof(Name))]
public class I18n : IMarkupExtension<string>
{
    public LanguageKeys Name { get; set; }

    internal static string Translate(string key) =>
        Application.Current?.Handler?.MauiContext?.Services.GetService<II18n>()?.GetString(key) ?? key;

    public string ProvideValue(IServiceProvider serviceProvider) => Translate(Name.ToString());

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}

/// <summary>
/// As I18n, with the key named Key; Hint is the English text the key stands for, read by nobody at run time.
/// </summary>
public class I18n2 : IMarkupExtension<string>
{
    public LanguageKeys Key { get; set; }
    public string Hint { get; set; }

    public string ProvideValue(IServiceProvider serviceProvider) => I18n.Translate(Key.ToString());

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}

/// <summary>
/// Interface text for a key given as plain text, for keys that are not members of LanguageKeys.
/// </summary>
[ContentProperty(nameof(Key))]
public class Localize : IMarkupExtension<string>
{
    public string Key { get; set; }

    public string ProvideValue(IServiceProvider serviceProvider) => I18n.Translate(Key);

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}

/// <summary>
/// Picks a value by the kind of device: Android or iOS phones, else Default.
/// </summary>
public class OnDeviceResource : IMarkupExtension
{
    public object AndroidPhone { get; set; }
    public object iOSPhone { get; set; }
    public object Default { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        if (DeviceInfo.Current.Idiom == DeviceIdiom.Phone)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.Android && AndroidPhone != null)
                return AndroidPhone;
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS && iOSPhone != null)
                return iOSPhone;
        }
        return Default;
    }
}
