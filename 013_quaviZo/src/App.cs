/*
 * Contributes to the MAUI application class a private nested, sealed, partial helper type that can
 * be created with no arguments.
 */
using EmbroideryApp.Converters;
using quasaBex.App.Shared.Resxloc;


using Microsoft.Extensions.DependencyInjection;

using Microsoft.Maui.Controls;
using quasaBex.App.Shared.Service;
using quasaBex.Monitor.Service;
using quasaBex.ProjectReader.Interfaces.Models;
using quasaBex.ProjectReader.Interfaces.Service;
using Microsoft.Maui.Platform;
using quasaBex.App.Shared.DependencyInjection;
using quasaBex.App.Shared.Views;
using IContainer = DryIoc.IContainer;



namespace quaviZo;

public partial class App : Microsoft.Maui.Controls.Application
{
    private sealed partial class ClosureState
    {
        /// <summary>
        /// Takes no arguments and runs no statements, so a new instance holds only default values
        /// or values set by field initializers.
        /// </summary>
        public ClosureState()
        {
        }
    }
}
