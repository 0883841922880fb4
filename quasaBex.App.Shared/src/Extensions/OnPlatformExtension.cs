using System.ComponentModel;

namespace quasaBex.App.Shared.Extensions;

/// <summary>
/// Picks the value for the running platform, or Default; a string is converted to the type of the
/// target property.
/// </summary>
[ContentProperty(nameof(Default))]
public class OnPlatformExtension : IMarkupExtension
{
    /// <summary>
    /// Default is used when the running platform's own property is null, and for any platform other
    /// than these four.
    /// </summary>
    public object Default { get; set; }
    public object Android { get; set; }
    public object iOS { get; set; }
    public object MacCatalyst { get; set; }
    public object WinUI { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        var platform = DeviceInfo.Current.Platform;
        var value = platform == DevicePlatform.Android ? Android
            : platform == DevicePlatform.iOS ? iOS
            : platform == DevicePlatform.MacCatalyst ? MacCatalyst
            : platform == DevicePlatform.WinUI ? WinUI
            : null;
        value ??= Default;

        var target = (serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetProperty as BindableProperty;
        // Only string values are converted. Without a BindableProperty target, or without a
        // converter that accepts strings, the string is returned unchanged.
        if (value is string text && target != null)
        {
            var converter = TypeDescriptor.GetConverter(target.ReturnType);
            if (converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(text);
        }
        // When no value is set at all, the target's own default value is used. Without a target,
        // the result is null.
        return value ?? target?.DefaultValue;
    }
}
