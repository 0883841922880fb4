/*
 * Builds the template for each machine list entry: a MachineItemCard whose label, image and
 * active-state properties bind by path to the item's fields, with a 16-unit bottom padding to
 * space the cards.
 */
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Models;
using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.Views.Controls;
using quasaBex.App.Shared.Models;
using quasaBex.App.Shared;

namespace quasaBex.SewingAssistant.Views;

public partial class MachineListPage : BasePage, System.IDisposable
{
    private DataTemplate CreateMachineItemTemplate()
    {
        return new DataTemplate(() =>
        {
            var card = new MachineItemCard();

            card.SetBinding(MachineItemCard.ManufacturerProperty, new Binding(nameof(Machine.Manufacturer)));
            card.SetBinding(MachineItemCard.NameProperty, new Binding(nameof(Machine.Name)));
            card.SetBinding(MachineItemCard.ImgSourceProperty, new Binding(nameof(Machine.ImagePath), BindingMode.OneWay));
            // The path is resolved against machineGrid, so the card reads the Select command from
            // the grid's binding context rather than from its own item context.
            card.SetBinding(MachineItemCard.CardTappedCommandProperty, new Binding("BindingContext.Select", source: machineGrid));
            // The "." path passes the whole bound item as the command parameter.
            card.SetBinding(MachineItemCard.CommandParameterProperty, new Binding(".", BindingMode.OneWay));
            card.Tapped += MachineItemCard_Tapped;
            card.SetBinding(MachineItemCard.IsActiveProperty, new Binding(nameof(Machine.IsActive)));
            card.SetValue(Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new Thickness(0, 0, 0, 16));
            // A dynamic resource lets the card's stroke follow runtime changes to "Stroke-Op-9".
            card.SetDynamicResource(MachineItemCard.CardStrokeProperty, "Stroke-Op-9");

            return card;
        });
    }
}
