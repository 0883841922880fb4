/*
 * A bottom sheet whose content comes from its paired XAML markup.
 */
using CommunityToolkit.Maui.Views;
using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views.ContentViews
{
    public partial class BaseBottomSheet : BottomSheet
    {
        public BaseBottomSheet()
        {
            // Builds the XAML-declared content; without this call the sheet would show nothing.
            InitializeComponent();
        }
    }
}
