using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary
{
    public partial class RecentFilesPreview : ContentView
    {
        /// <summary>
        /// Code-behind for the XAML view; all layout comes from the paired markup.
        /// </summary>
        public RecentFilesPreview()
        {
            // Must run first so named XAML elements exist before use.
            InitializeComponent();
        }
    }
}
