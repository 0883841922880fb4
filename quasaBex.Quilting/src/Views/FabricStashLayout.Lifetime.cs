/*
 * Popup page that builds its markup-defined UI and, on Dispose, clears its binding context.
 */
using Mopups.Pages;

namespace quasaBex.Quilting.Views;

public partial class FabricStashLayout : PopupPage, IDisposable
{
    public FabricStashLayout()
    {
        InitializeComponent();
    }

    public void Dispose()
    {
        // Clearing BindingContext detaches every binding from the bound data object.
        BindingContext = null;
    }
}
