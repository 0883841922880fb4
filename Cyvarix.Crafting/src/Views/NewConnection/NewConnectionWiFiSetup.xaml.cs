/*
 * Code-behind for a XAML view compiled at build time; construction only loads its markup.
 */
namespace Cyvarix.Crafting.Views.NewConnection;

using Cyvarix.Crafting.ViewModels;
using Microsoft.Maui.Controls.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class NewConnectionWiFiSetup
{
    public NewConnectionWiFiSetup() => this.InitializeComponent();
}
