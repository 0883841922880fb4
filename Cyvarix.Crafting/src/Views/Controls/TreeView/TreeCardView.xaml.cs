/*
 * A MAUI content view whose visual tree is declared in build-time compiled XAML.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.Controls.TreeView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreeCardView : ContentView
    {
        public TreeCardView()
        {
            // Builds the XAML-declared content; without this call the view stays empty.
            InitializeComponent();
        }
    }
}
