using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class PartsView : ContentView
{
    public PartsView()
    {
        // Builds the controls declared in the XAML file.
        InitializeComponent();
    }
}
