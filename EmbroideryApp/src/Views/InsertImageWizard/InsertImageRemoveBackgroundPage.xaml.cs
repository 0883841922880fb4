/*
 * Builds the view's XAML-defined content, then subscribes a handler with an empty body to its
 * Loaded event.
 */
namespace EmbroideryApp.Views.InsertImageWizard;

public partial class InsertImageRemoveBackgroundPage : ContentView
{
    public InsertImageRemoveBackgroundPage()
    {
        InitializeComponent();

        Loaded += InsertImageRemoveBackgroundPage_Loaded;
    }

    private void InsertImageRemoveBackgroundPage_Loaded(object sender, EventArgs e)
    {
    }
}
