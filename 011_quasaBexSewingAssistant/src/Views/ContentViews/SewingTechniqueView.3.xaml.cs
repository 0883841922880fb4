using The49.Maui.BottomSheet;

namespace quasaBex.SewingAssistant.Views.ContentViews;

public partial class SewingTechniqueView : ContentView
{
    public SewingTechniqueView()
    {
        InitializeComponent();
        // Each instance gets a new ProjectBinding, so binding state is not shared between views.
        this.BindingContext = new ProjectBinding();
    }



}
