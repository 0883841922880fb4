/*
 * A MAUI Grid panel whose layout is defined in compiled XAML, with no logic of its own.
 */
namespace EmbroideryApp.Views.Controls.Vault_Library
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class CraftingMachineLibraryLeftPanel : global::Microsoft.Maui.Controls.Grid
    {
        public CraftingMachineLibraryLeftPanel()
        {
            // Builds the children declared in the paired XAML, so skipping it leaves the grid
            // empty.
            InitializeComponent();
        }
    }
}
