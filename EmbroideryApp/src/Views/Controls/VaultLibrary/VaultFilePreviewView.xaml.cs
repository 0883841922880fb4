/*
 * Code-behind for a content view that only loads its XAML layout.
 */
namespace EmbroideryApp.Views.Controls.VaultLibrary {
    public partial class VaultFilePreviewView : ContentView
    {
        public VaultFilePreviewView()
        {
            // Must run before any named XAML elements are used.
            InitializeComponent();
        }
    }
}
