/*
 * Static helpers take a canvas page view model and return its flip-up-down command with an active
 * flag, or the view model itself as an object.
 */
#nullable disable
using CommunityToolkit.Mvvm.ComponentModel;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Models;
using EmbroideryApp.Services;
using System.Windows.Input;
namespace EmbroideryApp.Views.Controls.Crafting;
public partial class CraftingTransformView : ContentView
{
    /// <summary>
    /// A null view model yields the default tuple (null command, false), so callers can test
    /// isActive instead of checking for null.
    /// </summary>
    static (ICommand command, bool isActive) GetCommand(CraftingMachineCanvasPageViewModel viewModel)
        => viewModel != null ? (viewModel.FlipUpDown, true) : default;
    static object GetModelB(CraftingMachineCanvasPageViewModel viewModel)
        => viewModel;
}
