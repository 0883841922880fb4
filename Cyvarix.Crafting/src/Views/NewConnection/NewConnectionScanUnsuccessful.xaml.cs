/*
 * XAML code-behind whose constructor only builds the controls declared in markup.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.NewConnection;

public partial class NewConnectionScanUnsuccessful
{
    public NewConnectionScanUnsuccessful()
    {
        InitializeComponent();
    }
}
