/*
 * XAML markup extensions that choose a value when the markup is loaded: a localized string, a
 * value picked by viewport size, or a binding that follows screen orientation. Both
 * localized-string extensions share one lazily fetched IStringLocalization. When that service is
 * missing or returns null, they show the enum member's name instead. The orientation extension
 * builds an OnOrientationSource and binds to its Value. A static handler on display changes sends
 * a message through the default weak-reference messenger, and each registered source then raises
 * PropertyChanged for Value so its bindings read it again. OnViewport resolves once and never
 * updates.
 */
using System.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.Utility;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.App.Shared.Extensions;

public abstract class LocalizedStringPRBase : IMarkupExtension
{
    private static object _lock = new object();
    /// <summary>
    /// Cached localization service, shared by every subclass; it stays null until a lookup returns
    /// a service.
    /// </summary>
    private static IStringLocalization _implementation = null;

    private static IStringLocalization Localization
    {
        get
        {
            // A null result is not cached, so each later access tries the service lookup again.
            if (_implementation != null)
                return _implementation;

            lock (_lock)
            {
                // This needs Application.Current, its Handler and its MauiContext to be set
                // already; a null anywhere in this chain throws instead of falling back.
                _implementation = Application.Current.Handler.MauiContext.Services.GetService<IStringLocalization>();

                return _implementation;
            }
        }
    }

    protected abstract string GetName();

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        // For example, if the service is absent or has no entry for the key, the member name
        // itself, such as the text of Name.ToString(), is returned.
        return Localization?.GetTranslatedStringFromKey(GetName()) ?? GetName();
    }
}

[ContentProperty(nameof(Name))]
public class LocalizedString_PR : LocalizedStringPRBase
{
    public LanguageKeys Name { get; set; }

    protected override string GetName()
    {
        return Name.ToString();
    }
}

[ContentProperty(nameof(Name))]
public class LocalizedString_EmbApp : LocalizedStringPRBase
{
    public LanguageKeys_EmbApp Name { get; set; }

    protected override string GetName()
    {
        return Name.ToString();
    }
}

[ContentProperty(nameof(Default))]
public class OnOrientationExtension : IMarkupExtension<BindingBase>
{
    public class OrientationChangedMessage
    {
    }

    static OnOrientationExtension()
    {
        // The static constructor runs once, before the type is first used, so only one
        // display-change handler is attached for all instances.
        DeviceDisplay.MainDisplayInfoChanged += (_, _) => WeakReferenceMessenger.Default.Send<OrientationChangedMessage>(new());
    }
    public Type? TypeConverter
    {
        get; set;
    }
    public object Default
    {
        get; set;
    }

    public object? Landscape
    {
        get; set;
    }
    public object? Portrait
    {
        get; set;
    }
    public BindingBase ProvideValue(IServiceProvider serviceProvider)
    {
        // TypeConverter must name a type derived from TypeConverter that has a parameterless
        // constructor; otherwise the creation or the cast throws.
        var typeConverter = TypeConverter is not null ? (TypeConverter)Activator.CreateInstance(TypeConverter) : null;
        var source = new OnOrientationSource
        {
            DefaultValue = typeConverter?.ConvertFromInvariantString((string)Default) ?? Default, // In contrast to XAML, markup extensions are not converted automatically
        };
        // When a converter is set, each given value must be a string, because of the cast. For
        // example, Default "20" is passed to ConvertFromInvariantString. A missing Portrait or
        // Landscape reuses the already converted DefaultValue.
        source.PortraitValue = Portrait is not null ? typeConverter?.ConvertFromInvariantString((string)Portrait) ?? Portrait : source.DefaultValue;
        source.LandscapeValue = Landscape is not null ? typeConverter?.ConvertFromInvariantString((string)Landscape) ?? Landscape : source.DefaultValue;
        // A one-way binding to Value lets the PropertyChanged events raised by the source update
        // the target after an orientation change.
        return new Binding
        {
            Mode = BindingMode.OneWay,
            Path = nameof(OnOrientationSource.Value),
            Source = source,
        };
    }

    /// <summary>
    /// The non-generic interface call goes to the generic ProvideValue, so both return the same
    /// binding.
    /// </summary>
    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
    {
        return (this as IMarkupExtension<BindingBase>).ProvideValue(serviceProvider);
    }
}

public class OnOrientationSource : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    public OnOrientationSource()
    {
        // The weak-reference messenger holds this recipient weakly, and each orientation message
        // calls OnOrientationChanged.
        WeakReferenceMessenger.Default.Register<OnOrientationSource, OnOrientationExtension.OrientationChangedMessage>(this, OnOrientationChanged);
    }

    #region Properties
    private object? _defaultValue;
    public object? DefaultValue
    {
        get => _defaultValue;
        set
        {
            _defaultValue = value;
            // Each setter raises a change for Value, not for its own name, because Value is the
            // only property that is bound.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    private object? _portraitValue;
    public object? PortraitValue
    {
        get => _portraitValue;
        set
        {
            _portraitValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    private object? _landscapeValue;
    public object? LandscapeValue
    {
        get => _landscapeValue;
        set
        {
            _landscapeValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    public object? Value
    {
        get
        {
            // Orientation is read on every get. Any orientation other than Portrait or Landscape,
            // such as an unknown one, gives DefaultValue.
            return DeviceDisplay.MainDisplayInfo.Orientation switch
            {
                DisplayOrientation.Portrait => PortraitValue ?? DefaultValue,
                DisplayOrientation.Landscape => LandscapeValue ?? DefaultValue,
                _ => DefaultValue,
            };
        }
    }
    #endregion

    private void OnOrientationChanged(OnOrientationSource r, OnOrientationExtension.OrientationChangedMessage m)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }
}

[ContentProperty(nameof(Default))]
public class OnViewport : IMarkupExtension
{
    public object? Compact
    {
        get; set;
    }
    public object? Medium
    {
        get; set;
    }
    public object? Extended
    {
        get; set;
    }
    public object Default
    {
        get; set;
    }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        // The viewport size is read only here, so a later change in size does not update values
        // that were already provided.
        return DisplayUtility.ViewportSize switch
        {
            Utility.ViewportSize.Compact => Compact ?? Default,
            Utility.ViewportSize.Medium => Medium ?? this.Default,
            _ => Extended ?? this.Default,
        };
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
    {
        return ProvideValue(serviceProvider);
    }
}
