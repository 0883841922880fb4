namespace quasaBex.Quilting.Views.Quilt;

public partial class RecentQuiltPreview : ContentView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RecentQuiltPreview"/> class.
    /// </summary>
    public RecentQuiltPreview()
    {
        // Loads the XAML layout; the bindings resolve against the BindingContext set by the
        // hosting page.
        InitializeComponent();
    }

}
