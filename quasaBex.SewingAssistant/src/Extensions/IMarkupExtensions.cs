/*
 * XAML markup extensions that return localised strings. Each one gets the SAII18n service from the
 * current application's services when it is evaluated and calls GetString with its key.
 */
using quasaBex.SewingAssistant.Services;
using System;
using System.Text;
using quasaBex.App.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace quasaBex.SewingAssistant.Extensions
{
    [ContentProperty(nameof(Name))]
    public class SAI18S : IMarkupExtension
    {
        public string Name { get; set; }

        /// <summary>
        /// Any null in the Application.Current.Handler.MauiContext chain throws
        /// NullReferenceException, so the handler must exist before this runs.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider) =>
            Application.Current.Handler.MauiContext.Services.GetService<SAII18n>().GetString(Name);
    }

    [ContentProperty(nameof(Name))]
    public class SAI18n : IMarkupExtension
    {
        /// <summary>
        /// The enum member name, taken with ToString, is the lookup key.
        /// </summary>
        public LanguageKeys Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) =>
            Application.Current.Handler.MauiContext.Services.GetService<SAII18n>().GetString(Name.ToString());

    }

    /// <summary>
    /// It has no ContentProperty, so Key must be set as a named attribute.
    /// </summary>
    public class SAI18n2 : IMarkupExtension
    {
        public LanguageKeys Key { get; set; }
        public string Hint { get; set; }
        public object ProvideValue(IServiceProvider serviceProvider) =>
            Application.Current.Handler.MauiContext.Services.GetService<SAII18n>().GetString(Key.ToString());
    }
}
