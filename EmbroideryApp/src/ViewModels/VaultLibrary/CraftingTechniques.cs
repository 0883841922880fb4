/*
 * Holds the icon string for one crafting technique as a single settable property.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using EmbroideryApp.Cutter;
using EmbroideryApp.Extensions;
using quasaBex.Crafting.Document;
using Microsoft.Maui.Platform;
using Microsoft.Maui;

namespace EmbroideryApp.ViewModels.VaultLibrary;

public class CraftingTechniques
{
    public string Icon { get; set; }
}
