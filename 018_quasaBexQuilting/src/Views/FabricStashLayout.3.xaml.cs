using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Views;

public partial class FabricStashLayout
{
    /// <summary>One fabric tile: its colour and name; a tap selects it.</summary>
    private object LoadFabricItemTemplate()
    {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedFabricCommand", source: FabricStash));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        var pointer = new PointerGestureRecognizer();
        pointer.PointerEntered += FabricItem_PointerEntered;
        pointer.PointerExited += FabricItem_PointerExited;
        var swatch = new BoxView { HeightRequest = 80, WidthRequest = 80 };
        swatch.SetBinding(VisualElement.BackgroundColorProperty, "Fabric.Color");
        var name = new Label { HorizontalTextAlignment = TextAlignment.Center };
        name.SetBinding(Label.TextProperty, "Fabric.Name");
        var tile = new Border { Margin = new Thickness(3), Content = new VerticalStackLayout { Children = { swatch, name } } };
        tile.GestureRecognizers.Add(tap);
        tile.GestureRecognizers.Add(pointer);
        return tile;
    }

    private void FabricItem_PointerEntered(object sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is FabricStashItem { IsSelected: false } item)
            item.IsHovered = true;
    }

    private void FabricItem_PointerExited(object sender, PointerEventArgs e)
    {
        if ((sender as BindableObject)?.BindingContext is FabricStashItem item)
            item.IsHovered = false;
    }
}
