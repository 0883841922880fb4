namespace EmbroideryApp.Views.Controls.Crafting
{
    using CommunityToolkit.Maui.Views;
    using EmbroideryApp.Controllers;
    using EmbroideryApp.Helpers;
    using EmbroideryApp.Models;
    using EmbroideryApp.Services;
    using EmbroideryApp.Services.Crafting;
    using EmbroideryApp.ViewModels;
    using EmbroideryApp.Views.SplashDialogs;
    using quasaBex.Collections.Generic;

    /// <summary>
    /// The multiply panel that allows the user to multiply the crafting project design.
    /// </summary>
    public partial class CraftingMultiplyPanel : ContentView
    {
    }
}
