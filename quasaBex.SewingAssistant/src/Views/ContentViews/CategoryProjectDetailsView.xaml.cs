/*
 * Grid-based view that reports taps on its gesture recognizer to its host by raising SetupClosed.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews
{
    public partial class CategoryProjectDetailsView : Grid
    {
        public event EventHandler<EventArgs>? SetupClosed;
        public CategoryProjectDetailsView()
        {
            InitializeComponent();
        }

        private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
        {
            // The null-conditional call means a tap with no subscribers is ignored.
            SetupClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
