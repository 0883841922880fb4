using quasaBex.Quilting.Localization;
using quasaBex.Quilting.Views.Controls;
using SkiaSharp.Views.Maui.Controls;

namespace quasaBex.Quilting.Views;

public partial class SendToCraftingOverview
{
    /// <summary>One piece (block, sashing or border): pick box, drawing, title, count and size; it unfolds into its shapes.</summary>
    private object LoadPieceTemplate()
    {
        var check = new CustomCheckBox();
        check.SetBinding(CustomCheckBox.IsCheckedProperty, "IsChecked");
        check.SetBinding(CustomCheckBox.CommandProperty, new Binding("BindingContext.BlockSelectedCommand", source: SendToCraftingOverviewPage));
        check.SetBinding(CustomCheckBox.CommandParameterProperty, ".");
        check.SetBinding(CustomCheckBox.DisableCheckProperty, "IsNotFitOnMat");
        check.SetBinding(CustomCheckBox.IsHelpEnableProperty, new Binding("BindingContext.IsInHelpMode", source: SendToCraftingOverviewPage));
        var picture = new SVGCanvas { HeightRequest = 64, WidthRequest = 64 };
        picture.SetBinding(SVGCanvas.SvgElementsProperty, "StitchingInstruction.Picture");
        var title = new Label();
        title.SetBinding(Label.TextProperty, new Binding("StitchingInstruction.Instruction.Title"));
        var count = new Label();
        count.SetBinding(Label.TextProperty, new Binding("BlockInstace", stringFormat: "x{0}"));
        var size = new Label();
        size.SetBinding(Label.TextProperty, new MultiBinding { Converter = new Converters.FormatUnitConverter(), Bindings = { new Binding("BlockHeight"), new Binding("BlockWidth") } });
        var notFit = new Label { Text = AppResources.no_pieces_fit_on_mat_02 };
        notFit.SetBinding(VisualElement.IsVisibleProperty, "IsNotFitOnMat");
        var expand = new Button { Text = "▾" };
        expand.SetBinding(Button.CommandProperty, new Binding("BindingContext.ToggleSubSectionCommand", source: SendToCraftingOverviewPage));
        expand.SetBinding(Button.CommandParameterProperty, ".");
        var shapes = new HorizontalStackLayout { Spacing = 8 };
        shapes.SetBinding(VisualElement.IsVisibleProperty, "IsSubSectionVisible");
        shapes.SetBinding(BindableLayout.ItemsSourceProperty, "Patches");
        BindableLayout.SetItemTemplate(shapes, new DataTemplate(() =>
        {
            var shape = new SKCanvasView { HeightRequest = 48, WidthRequest = 48 };
            shape.PaintSurface += SKCanvasView_PaintSurface;
            return shape;
        }));
        var header = new HorizontalStackLayout { Spacing = 16, Children = { check, picture, new VerticalStackLayout { Children = { title, count, size, notFit } }, expand } };
        return new Border { Margin = new Thickness(0, 0, 0, 16), Padding = 16, Content = new VerticalStackLayout { Children = { header, shapes } } };
    }
}
