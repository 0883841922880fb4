using EmbroideryApp.Services;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Layouts;
using quasaBex.Crafting.Document;

namespace EmbroideryApp.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingMultiSelectionView : ContentView
{
}
