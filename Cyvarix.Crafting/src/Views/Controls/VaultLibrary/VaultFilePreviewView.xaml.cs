/*
 * A MAUI content view whose layout comes from its paired XAML markup.
 */
namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

public partial class VaultFilePreviewView : global::Microsoft.Maui.Controls.ContentView
{
    public VaultFilePreviewView()
    {
        // Builds the child elements declared in XAML; without this call the view stays empty.
        this.InitializeComponent();
    }
}
