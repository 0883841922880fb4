using quasaBex.App.Shared.ViewModels;
using SkiaSharp;


namespace Cyvarix.Crafting.Views;

public partial class SewnetHomePage
{
    private sealed partial class HomePageHelper
    {

    }
}
