namespace Cyvarix.FabricStash.Views;

/// <summary>One composition row of a fabric: its material and percentage.</summary>
public partial class EditFabricStashPage : BasePage
{
    public EditFabricStashPage() => InitializeComponent();
}
