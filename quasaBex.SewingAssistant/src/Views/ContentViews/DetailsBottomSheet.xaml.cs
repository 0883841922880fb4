/*
 * A bottom sheet whose content is defined in its XAML markup.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews
{
    public partial class DetailsBottomSheet : BaseBottomSheet
    {
        public DetailsBottomSheet()
        {
            // Builds the XAML-declared controls; must run before they are used.
            InitializeComponent();
        }
    }
}
