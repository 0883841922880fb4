/*
 * Declares the MAUI application class App with a private sealed nested helper class that has only
 * an empty constructor.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.Services;
using Microsoft.Extensions.Logging;
using System;
using Debug = System.Diagnostics.Debug;
using Environment = System.Environment;

namespace quaviZo
{
    public partial class App : Application
    {
        private sealed partial class NestedHelper
        {
            /// <summary>
            /// The constructor does nothing, and because the class is private, only code inside App
            /// can create it.
            /// </summary>
            public NestedHelper()
            {
            }
        }
    }
}
