using Cyvarix.Crafting.Common;
using Cyvarix.Crafting.Controllers;
using Cyvarix.Crafting.Localization;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Pages;
using Cyvarix.Crafting.PartialGarmentTemplate;
using Cyvarix.Crafting.References;
using Cyvarix.Crafting.Utilities;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views;
using Cyvarix.SewingAssistant;
using quasaBex.App.Core;
using quasaBex.App.Core.Controllers;
using quasaBex.App.Core.Utils;
using quasaBex.Crafting.Document;
using quasaBex.Crafting.Messages;
using quasaBex.Crafting.Share;
using Plugin.Maui.AppRating;
using SkiaSharp.Views.Maui;

namespace Cyvarix.Crafting.Views;

public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
