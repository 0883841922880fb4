using Microsoft.Maui.Controls;

namespace quasaBex.Quilting.Views;

public partial class SendToCraftingOverview : ContentPage
{
    /// <summary>
    /// Page for reviewing the quilt's blocks before sending them to the cutting machine.
    /// </summary>
    public SendToCraftingOverview()
    {
        // Builds the XAML tree; named elements referenced by bindings exist only after this.
        InitializeComponent();
    }
}
