/*
 * Code-behind for a Frame-based control whose layout is defined in XAML.
 */
namespace Cyvarix.Crafting.Views.Controls;

public partial class TopRightBarView : Frame
{
    public TopRightBarView()
    {
        // Loads the XAML-declared content; without this call the frame stays empty.
        InitializeComponent();
    }
}
