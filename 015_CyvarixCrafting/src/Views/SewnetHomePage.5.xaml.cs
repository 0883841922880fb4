using CommunityToolkit.Maui.Core.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Resources.Languages.Modals;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.Views.Controls;
using quasaBex.App.Shared.Extensions;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared.ThemeManagers;
using quasaBex.App.Shared.Views.Modals;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// Home page class.
/// </summary>
public partial class SewnetHomePage : ContentPage
{
}
