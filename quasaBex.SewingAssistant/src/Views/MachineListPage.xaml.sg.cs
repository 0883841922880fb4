/*
 * Builds one card per list item, binding it to a Machine and routing taps to the grid's Select
 * command and the page's handler.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Views.Controls;

namespace quasaBex.SewingAssistant.Views
{
	public partial class MachineListPage : BasePage, IDisposable
	{
		private sealed partial class MachineItemTemplate
		{
		    /// <summary>
		    /// Must be set before LoadDataTemplate runs, since the binding source and Tapped
		    /// handler both come from it.
		    /// </summary>
		    internal MachineListPage root;
			internal object LoadDataTemplate()
			{
				MachineItemCard card = new MachineItemCard();
				NameScope.SetNameScope(card, new NameScope());

				card.SetBinding(MachineItemCard.ManufacturerProperty, new Binding(nameof(Machine.Manufacturer)));
				card.SetBinding(MachineItemCard.NameProperty, new Binding(nameof(Machine.Name)));
				card.SetBinding(MachineItemCard.ImgSourceProperty, new Binding(nameof(Machine.ImagePath)));
				// Sources the command from the element named machineGrid, not the item, so every
				// card shares its context's Select command.
				card.SetBinding(MachineItemCard.CardTappedCommandProperty, new Binding("BindingContext.Select", source: root.FindByName("machineGrid")));
				// "." passes the whole item as the command argument.
				card.SetBinding(MachineItemCard.CommandParameterProperty, new Binding("."));
				card.Tapped += root.MachineItemCard_Tapped;
				card.SetBinding(MachineItemCard.IsActiveProperty, new Binding(nameof(Machine.IsActive)));
				card.SetValue(Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new Thickness(0, 0, 0, 16));
				card.SetDynamicResource(MachineItemCard.CardStrokeProperty, "Stroke-Op-9");

				return card;
			}
		}
	}
}
