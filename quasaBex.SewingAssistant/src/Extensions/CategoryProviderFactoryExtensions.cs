/*
 * Adds a machine-ID-only overload that asks the app's registered IProjectReaderMachines whether
 * fabric choices should be empty for that machine.
 */
using quasaBex.ProjectReader.Interfaces;
using quasaBex.App.Shared;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace quasaBex.SewingAssistant.Extensions
{
    internal static class CategoryProviderFactoryExtensions
    {
        internal static ICategoryProvider CreateProvider(this ICategoryProviderFactory factory, string machineID)
        {
            var projectReader = Application.Current?.Handler?.MauiContext?.Services?.GetService<IProjectReaderMachines>();
            // If the app, handler, context, services or reader is unavailable, the flag falls back
            // to false and fabrics are included.
            var dontIncludeFabricsForMachine = projectReader?.FabricChoiceShouldBeEmptyForMachine(machineID) ?? false;
            return factory.CreateProvider(machineID, dontIncludeFabricsForMachine);
        }
    }
}
