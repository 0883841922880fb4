/*
 * Backs a MAUI content view whose layout and behavior come entirely from its XAML markup.
 */
using MemoryToolkit.Maui;
using quasaBex.App.Shared.Behaviors;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Models;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionDesktopStart : ContentView
{
    public NewConnectionDesktopStart()
    {
        // Builds the child elements from the XAML; named elements stay null until this runs.
        InitializeComponent();
    }
}
