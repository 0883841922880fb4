using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Views;

public partial class QuiltTemplatesPopup
{
    private QuiltTemplatesPopup QuiltLayoutPopup;
    private Border QuiltBorder;
    private FlexLayout QuiltItemsLayout;
    private Border PreviewBorder;

    /// <summary>One template tile: its image and name; a tap selects it.</summary>
    private object LoadDataTemplate()
    {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.SelectedQuiltAsyncCommand", source: QuiltLayoutPopup));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        var pointer = new PointerGestureRecognizer();
        pointer.PointerEntered += QuiltItem_PointerEntered;
        pointer.PointerExited += QuiltItem_PointerExited;
        var image = new Image { HeightRequest = 100, WidthRequest = 100, Aspect = Aspect.AspectFit };
        image.SetBinding(Image.SourceProperty, nameof(PresetQuiltModel.ImgSource));
        var name = new Label { HorizontalTextAlignment = TextAlignment.Center };
        name.SetBinding(Label.TextProperty, nameof(PresetQuiltModel.QuiltName));
        var tile = new Border { Margin = new Thickness(3), WidthRequest = 120, Content = new VerticalStackLayout { Children = { image, name } } };
        tile.GestureRecognizers.Add(tap);
        tile.GestureRecognizers.Add(pointer);
        return tile;
    }
}
