using CommunityToolkit.Maui.Core.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Home page class.
/// </summary>
public partial class SewnetHomePage : ContentPage
{
}
