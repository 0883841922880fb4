/*
 * Supplies a bindable value that depends on device idiom, viewport size and display orientation,
 * choosing among many optional candidate values with fallbacks down to DefaultValue. Every
 * candidate setter, every orientation-changed message from the messenger and every app theme
 * change raises PropertyChanged for Value, so a binding re-reads it and gets the value for the
 * current conditions. Before it is returned, the chosen value is converted from a string to the
 * target property's type when the service provider identifies a bindable target; otherwise a
 * DynamicResource is looked up in the application resources. ServiceProvider must be set before
 * Value is read.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Utility;
using System;
using System.ComponentModel;

namespace quasaBex.App.Shared.Extensions;

class OnViewportOrientationSource : INotifyPropertyChanged
{
    object _defaultValue;
    object _compactValue;
    object _mediumValue;
    object _extendedValue;
    object _portraitCompactValue;
    object _portraitMediumValue;
    object _portraitExtendedValue;
    object _landscapeCompactValue;
    object _landscapeMediumValue;
    object _landscapeExtendedValue;
    object _landscapeValue;
    object _portraitValue;
    /// <summary>
    /// Used only to find the property being set, which decides how string values are converted.
    /// </summary>
    public IServiceProvider ServiceProvider;
    /// <summary>
    /// Each setter notifies for Value rather than for itself, because Value is what bindings
    /// observe.
    /// </summary>
    public object DefaultValue
    {
        get=>_defaultValue;
        set
        {
            _defaultValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object CompactValue
    {
        get => _compactValue;
        set
        {
            _compactValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object MediumValue
    {
        get =>_mediumValue;
        set
        {
            _mediumValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object ExtendedValue
    {
        get => _extendedValue;
        set
        {
            _extendedValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    public object PortraitCompactValue
    {
        get => _portraitCompactValue;
        set
        {
            _portraitCompactValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object PortraitMediumValue
    {
        get => _portraitMediumValue;
        set
        {
            _portraitMediumValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object PortraitExtendedValue
    {
        get => _portraitExtendedValue;
        set
        {
            _portraitExtendedValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object LandscapeCompactValue
    {
        get => _landscapeCompactValue;
        set
        {
            _landscapeCompactValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object LandscapeMediumValue
    {
        get => _landscapeMediumValue;
        set
        {
            _landscapeMediumValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object LandscapeExtendedValue
    {
        get => _landscapeExtendedValue;
        set
        {
            _landscapeExtendedValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object PortraitValue
    {
        get => _portraitValue;
        set
        {
            _portraitValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
    public object LandscapeValue
    {
        get=>_landscapeValue;
        set
        {
            _landscapeValue = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    /// <summary>
    /// On desktop, orientation and compact entries are ignored: a Medium viewport uses the medium
    /// chain and any other size uses the extended chain, both falling back through landscape
    /// entries. Elsewhere the most specific non-null entry wins; for example, portrait Compact
    /// tries CompactValue, then PortraitCompactValue, then PortraitValue, then DefaultValue.
    /// Orientations other than portrait or landscape use DefaultValue only.
    /// </summary>
    public object Value => ConvertToTargetType(ServiceProvider, 
        DeviceInfo.Idiom == DeviceIdiom.Desktop ? 
        (DisplayUtility.ViewportSize == ViewportSize.Medium ? 
                MediumValue ?? LandscapeMediumValue ?? LandscapeValue ?? DefaultValue
                : ExtendedValue ?? LandscapeExtendedValue ?? LandscapeValue ?? DefaultValue) : 
        DeviceDisplay.MainDisplayInfo.Orientation switch
            {
                DisplayOrientation.Portrait => DisplayUtility.ViewportSize switch
                {
                    ViewportSize.Compact => CompactValue ?? PortraitCompactValue ?? PortraitValue ?? DefaultValue,
                    ViewportSize.Medium => MediumValue ?? PortraitMediumValue ?? PortraitValue ?? DefaultValue,
                    _ => ExtendedValue ?? PortraitExtendedValue ?? PortraitValue ?? DefaultValue,
                },
                DisplayOrientation.Landscape => DisplayUtility.ViewportSize switch
                {
                    ViewportSize.Compact => CompactValue ?? LandscapeCompactValue ?? LandscapeValue ?? DefaultValue,
                    ViewportSize.Medium => MediumValue ?? LandscapeMediumValue ?? LandscapeValue ?? DefaultValue,
                    _ => ExtendedValue ?? LandscapeExtendedValue ?? LandscapeValue ?? DefaultValue,
                },
                _ => DefaultValue,
            });
    object ConvertToTargetType(IServiceProvider serviceProvider, object value)
    {
        // Conversion applies only to strings, and only when the target is a BindableProperty whose
        // type has a converter that accepts strings; a converted value is returned without
        // resource resolution.
        if (serviceProvider.GetService(typeof(IProvideValueTarget)) is IProvideValueTarget targetProvider &&
            targetProvider.TargetProperty is BindableProperty targetProperty)
        {
            if (value is string stringValue)
            {
                var converter = System.ComponentModel.TypeDescriptor.GetConverter(targetProperty.ReturnType);
                if (converter != null && converter.CanConvertFrom(typeof(string)))
                {
                    // Uses the invariant culture, so text such as "1.5" parses the same way in
                    // every locale.
                    return converter.ConvertFromInvariantString(stringValue);
                }
            }
        }

        return ResolveDynamicOrStaticResource(value);
    }

    /// <summary>
    /// Replaces a DynamicResource with the current application resource under its key, so
    /// re-reading Value after a theme change picks up the themed entry.
    /// </summary>
    object ResolveDynamicOrStaticResource(object value)
    {
        if(value is Microsoft.Maui.Controls.Internals.DynamicResource resource)
            return Microsoft.Maui.Controls.Application.Current.Resources[resource.Key];
        return value;
    }
    /// <summary>
    /// Subscribes to orientation messages and theme changes so Value is re-evaluated when either
    /// one fires.
    /// </summary>
    public OnViewportOrientationSource()
    {
        WeakReferenceMessenger.Default.Register<OnViewportOrientationSource, OnViewportOrientationExtension.OrientationChangedMessage>(this, OnOrientationChanged);
        Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged += OnThemeChanged;
    }

    void OnThemeChanged(object? sender, Microsoft.Maui.Controls.AppThemeChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }
    void OnOrientationChanged(OnViewportOrientationSource r, OnViewportOrientationExtension.OrientationChangedMessage m)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Removes both subscriptions made in the constructor.
    /// </summary>
    ~OnViewportOrientationSource()
    {
        WeakReferenceMessenger.Default.Unregister<OnViewportOrientationExtension.OrientationChangedMessage>(this);
        Microsoft.Maui.Controls.Application.Current.RequestedThemeChanged -= OnThemeChanged;
    }
}
