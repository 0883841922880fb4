/*
 * Markup extension that picks Compact, Medium or Extended according to the main display's size,
 * falling back to Default, and hands the result to the target as a one-way binding. String values
 * are converted to the target property's type when the service provider exposes a BindableProperty
 * target. If anything throws, a binding whose Source is the converted Default is returned instead.
 */
using System;
using System.ComponentModel;
using quasaBex.App.Shared.Utility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace quasaBex.App.Shared.Extensions
{
    [ContentProperty(nameof(Default))]
    public class OnViewportExtension : IMarkupExtension<BindingBase>
    {
        /// <summary>
        /// Gives the chosen value a property that a Binding path can point at.
        /// </summary>
        public class OnViewportSource
        {
            public object Value { get; set; }
        }
        public Type TypeConverter { get; set; }
        public object Compact { get; set; }
        public object Medium { get; set; }
        public object Extended { get; set; }
        public object Default { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            try
            {
                // get size from display
                var displayInfo = DeviceDisplay.Current.MainDisplayInfo;
                // Uses the width in portrait and the height in any other orientation, then passes
                // it through DisplayUtility.PixelsToDp.
                var size = DisplayUtility.PixelsToDp(displayInfo.Orientation == DisplayOrientation.Portrait ? displayInfo.Width : displayInfo.Height);

                //get needed value
                object viewportValue;
                // Sizes below 601 count as compact, 601 to 840 as medium, and 841 and up as
                // extended; for example, 700 selects Medium, or Default when Medium converts to
                // null.
                if (size < 601)
                    viewportValue = ConvertToTargetType(serviceProvider, Compact)
                                    ?? ConvertToTargetType(serviceProvider, Default);
                else if (size < 841)
                    viewportValue = ConvertToTargetType(serviceProvider, Medium)
                                    ?? ConvertToTargetType(serviceProvider, Default);
                else
                    viewportValue = ConvertToTargetType(serviceProvider, Extended)
                                    ?? ConvertToTargetType(serviceProvider, Default);

                var viewportSource = new OnViewportSource
                {
                    Value = viewportValue
                };

                // create binding
                var binding = new Binding
                {
                    Mode = BindingMode.OneWay,
                    Source = viewportSource,
                    Path = nameof(OnViewportSource.Value)
                };
                return binding;
            }
            catch (Exception)
            {
                // if exception is thrown, default value is returned
                var binding = new Binding
                {
                    Source = ConvertToTargetType(serviceProvider, Default)
                };
                // This binding has no Path, so the target binds to the Source object itself.
                return binding;
            }
        }

        private object ConvertToTargetType(IServiceProvider serviceProvider, object value)
        {
            var provideValueTarget = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Conversion is only possible when the target is a BindableProperty, because its
            // ReturnType tells which converter to use.
            var targetProperty = provideValueTarget?.TargetProperty as BindableProperty;
            if (targetProperty != null)
            {
                if (value is string text)
                {
                    var converter = TypeDescriptor.GetConverter(targetProperty.ReturnType);
                    // Uses the invariant culture, so a string such as "16" parses the same way in
                    // every locale; non-string values and types without a string converter are
                    // returned unchanged.
                    if (converter != null && converter.CanConvertFrom(typeof(string))) return converter.ConvertFromInvariantString(text);
                }
            }
            return value;
        }

        /// <summary>
        /// Lets callers of the non-generic interface reach the same binding.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
