/*
 * Creates the crafting panel view, whose only setup is loading its layout from the paired markup.
 */
using CommunityToolkit.Mvvm.Input;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views.Controls.VisualElements;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.PlatformConfiguration;
using quasaBexCrafting.Common.Helpers;

namespace EmbroideryApp.Views.Controls.Crafting;
public partial class CraftingViewPanel : ContentView
{

    public CraftingViewPanel()
	{
		// Builds the child elements from the paired XAML; named elements are unset until this call
		// runs.
		InitializeComponent();
    }
}
