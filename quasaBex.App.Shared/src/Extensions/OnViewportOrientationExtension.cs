using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using System;

namespace quasaBex.App.Shared.Extensions
{
    /// <summary>
    /// XAML markup extension that provides different values depending on viewport size
    /// </summary>
    [ContentProperty(nameof(Default))]
    public class OnViewportOrientationExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// Runs once, on first use of the type, so all instances share a single handler that is
        /// never removed. MainDisplayInfoChanged also fires for size or density changes, so the
        /// message can be sent without a rotation.
        /// </summary>
        static OnViewportOrientationExtension()
        {
            // observe device orientation change
            DeviceDisplay.Current.MainDisplayInfoChanged += static (_, _) =>
            {
                // notifies about device orientation change
                WeakReferenceMessenger.Default.Send(new OrientationChangedMessage());
            };
        }

        /// <summary>
        /// Default value
        /// </summary>
        public object? Default { get; set; }

        /// <summary>
        /// Value for compact viewport
        /// </summary>
        public object? Compact { get; set; }

        /// <summary>
        /// Value for medium viewport
        /// </summary>
        public object? Medium { get; set; }

        /// <summary>
        /// Value for extended viewport
        /// </summary>
        public object? Extended { get; set; }

        /// <summary>
        /// Value for compact viewport in portrait orientation
        /// </summary>
        public object? PortraitCompact { get; set; }

        /// <summary>
        /// Value for medium viewport in portrait orientation
        /// </summary>
        public object? PortraitMedium { get; set; }

        /// <summary>
        /// Value for extended viewport in portrait orientation
        /// </summary>
        public object? PortraitExtended { get; set; }

        /// <summary>
        /// Value for compact viewport in landscape orientation
        /// </summary>
        public object? LandscapeCompact { get; set; }

        /// <summary>
        /// Value for medium viewport in landscape orientation
        /// </summary>
        public object? LandscapeMedium { get; set; }

        /// <summary>
        /// Value for extended viewport in landscape orientation
        /// </summary>
        public object? LandscapeExtended { get; set; }
        /// <summary>
        /// Value for portrait orientation
        /// </summary>
        public object? Portrait { get; set; }
        public object? Landscape { get; set; }

        /// <summary>
        /// Provides binding for specified bindable property
        /// </summary>
        /// <param name="serviceProvider">Service provider</param>
        /// <returns>Value or binding</returns>

        public BindingBase? ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // Every XAML usage gets its own source object, so values never leak between
                // elements.
                var source = new OnViewportOrientationSource
                {
                    ServiceProvider = serviceProvider,
                    DefaultValue = Default,
                    CompactValue = Compact,
                    MediumValue = Medium,
                    ExtendedValue = Extended,
                    PortraitCompactValue = PortraitCompact,
                    PortraitMediumValue = PortraitMedium,
                    PortraitExtendedValue = PortraitExtended,
                    LandscapeCompactValue = LandscapeCompact,
                    LandscapeMediumValue = LandscapeMedium,
                    LandscapeExtendedValue = LandscapeExtended,
                    PortraitValue = Portrait,
                    LandscapeValue = Landscape
                };
                // Returning a binding rather than a plain value lets the target change after the
                // page has loaded.
                var binding = new Binding
                {
                    Mode = BindingMode.OneWay,
                    Path = nameof(OnViewportOrientationSource.Value),
                    Source = source
                };

                return binding;
            }
            catch (Exception)
            {
                // Fallback has no Path, so the target gets Default itself and no longer follows
                // orientation changes.
                return new Binding { Source = Default };
            }
        }
        /// <summary>
        /// Non-generic entry point forwards here, so both paths return the same binding.
        /// </summary>
        object? IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
        /// <summary>
        /// Carries no data, so recipients must read the current display info themselves.
        /// </summary>
        public class OrientationChangedMessage
        { }
    }
}
