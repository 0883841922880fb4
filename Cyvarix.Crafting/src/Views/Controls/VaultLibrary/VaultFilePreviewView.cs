/*
 * Builds a 16-point label that shows the bound item's Icon text in the icon font, colored from a
 * theme resource.
 */
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

public partial class VaultFilePreviewView
{
	private Label CreateOperationIconTemplate()
	{
		var operationIcon = new Label();
		operationIcon.AutomationId = "automation_OperationIcon_Label_vaultfilespreviewview";

		object fontFamily = null;
		// Looks up the icon font in the view's resources first, then the application's; if neither
		// has it, fontFamily stays null.
		if (!Resources.TryGetValue("FontIcons", out fontFamily))
			Application.Current?.Resources.TryGetValue("FontIcons", out fontFamily);
		operationIcon.SetValue(Label.FontFamilyProperty, fontFamily);

		operationIcon.SetBinding(Label.TextProperty, new Binding(nameof(CraftingTechniques.Icon)));
		// A dynamic resource lets the color follow theme changes at runtime.
		operationIcon.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
		operationIcon.FontSize = 16.0;
		return operationIcon;
	}
}
