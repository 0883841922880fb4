/*
 * Builds a XAML-backed view whose content is defined in its markup.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views
{
    public partial class DeleteAccountMessage
    {
        public DeleteAccountMessage()
        {
            // Loads the markup so its elements exist before use.
            InitializeComponent();
        }
    }
}
