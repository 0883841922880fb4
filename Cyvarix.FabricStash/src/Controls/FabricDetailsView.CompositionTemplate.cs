/*
 * Supplies a template that shows each bound item as an ItemView with its name and percentage.
 */
using Cyvarix.FabricStash.Localization;
using quasaBex.App.Shared.Views.Controls;

namespace Cyvarix.FabricStash.Views.Controls;
/// <summary>
/// This view represents a fabric details template.
/// </summary>
public partial class FabricDetailsView : Grid
{
	private DataTemplate? LoadDataTemplate()
		=> new(() =>
		{
			var itemView = new ItemView();
			itemView.SetBinding(ItemView.FieldProperty, new Binding("Name"));
			// A Percentage of 40 is shown as "40%".
			itemView.SetBinding(ItemView.FieldValueProperty, new Binding("Percentage", stringFormat: "{0}%"));
			return itemView;
		});
}
