/*
 * Markup extension that turns the key set in XAML into a translated string, using a localization
 * service looked up from the running app's services and cached in a static field.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.ProjectReader.Interfaces;

namespace quasaBex.App.Shared.Extensions
{
    [ContentProperty(nameof(Name))]
    public class LocalizedStringPR : IMarkupExtension
    {
        /// <summary>
        /// Shared by every instance of the extension; guards the service lookup.
        /// </summary>
        private static object _lock = new();
        static IStringLocalization _implementation = null;
        static IStringLocalization Localization
        {
            get
            {
                // Once a service has been found, later calls skip the lock and the lookup.
                if (_implementation != null) return _implementation;

                lock (_lock)
                {
                    _implementation = Application.Current.Handler.MauiContext.Services.GetService<IStringLocalization>();
                    return _implementation;
                }
            }
        }

        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Passes null as the second argument; if there is no service, or it returns null, the
            // key itself is shown.
            string breakLinesReplaced = Localization?.GetTranslatedStringFromKey(Name,null);
            return breakLinesReplaced ?? Name;
        }
    }
}
