/*
 * A MAUI content page holding a private sealed nested state class whose constructor does nothing.
 */
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views;

public partial class SewnetHomePage : ContentPage
{
    private sealed partial class PageState
    {
        public PageState()
        {
        }
    }
}
