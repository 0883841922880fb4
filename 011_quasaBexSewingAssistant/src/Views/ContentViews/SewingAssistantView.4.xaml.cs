using quasaBex.SewingAssistant.ViewModels;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingAssistantView
{
    public SewingAssistantView()
    {
        InitializeComponent();
    }
}
