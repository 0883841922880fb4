using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary
{
    public partial class VaultFilePreviewView : ContentView
    {
        public VaultFilePreviewView()
        {
            // Loads layout and bindings from markup; named elements exist only after this.
            InitializeComponent();
        }
    }
}
