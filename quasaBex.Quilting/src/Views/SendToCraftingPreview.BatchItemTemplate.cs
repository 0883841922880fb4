/*
 * Builds in code the view shown for each batch: an outer grid holds a themed border, and inside it
 * a two-row grid puts a header with the batch id and the material dimensions above a centred cut
 * preview canvas. Item-level bindings resolve against the batch set as the view's binding context.
 * Page-level values (help mode, help command, unit, mat, canvas size) are bound with this page as
 * source, through its BindingContext. Resources are looked up on the page first, then on the
 * application.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.Quilting.Localization;
using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.Views.Controls;

namespace quasaBex.Quilting.Views;

/// <summary>
/// Preview page for sending batches to the cutting machine.
/// Displays each batch with its material dimensions and a cut preview on the selected mat.
/// </summary>
public partial class SendToCraftingPreview : ContentPage
{
    #region Templates

    /// <summary>
    /// Builds the view shown for a single batch.
    /// </summary>
    private Grid CreateBatchItemView()
    {
        var root = new Grid
        {
            Padding = new Thickness(16, 0)
        };

        // Each call creates its own name scope, so every item's canvas can register under the same
        // "PreviewCanvas" name without clashing with other items.
        var nameScope = new NameScope();
        NameScope.SetNameScope(root, nameScope);

        // While the page's view model is in help mode, the item shows the help cursor; when the
        // value no longer matches, the trigger reverts the setter.
        var helpTrigger = new DataTrigger(typeof(Grid))
        {
            Binding = new Binding("BindingContext.IsInHelpMode", source: this),
            Value = "True"
        };
        helpTrigger.Setters.Add(new Setter
        {
            Property = CursorBehavior.CustomCursorProperty,
            Value = CustomCursorIcon.Help
        });
        root.Triggers.Add(helpTrigger);

        // A tap anywhere on the item runs the page's BatchHelpCommand; no CommandParameter is set,
        // so the command receives null.
        var helpTap = new TapGestureRecognizer();
        helpTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.BatchHelpCommand", source: this));
        root.GestureRecognizers.Add(helpTap);

        var border = new Border
        {
            Style = (Style)GetResource("CanvasGenericBorderFrameStyle"),
            Padding = new Thickness(16)
        };
        // GetResource returns null for a missing key, so a missing theme resource leaves no
        // background colour for that theme.
        border.SetAppTheme(VisualElement.BackgroundColorProperty, GetResource("QuiltCanvasLight"), GetResource("DarkWizardBackground"));

        // The star, auto, star columns centre the auto-width canvas in column 1 and give equal
        // space on both sides.
        var content = new Grid
        {
            VerticalOptions = LayoutOptions.Center,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            ColumnSpacing = 8,
            Margin = new Thickness(0, 0, 0, 8)
        };
        // Spanning columns 0 and 1 places the header across the left star column and the canvas
        // column.
        Grid.SetColumnSpan(header, 2);

        var batchIdLabel = new Label
        {
            Style = (Style)GetResource("LabelSmallHeading")
        };
        // The localized prefix resource is used as the format string, applied to BatchId.
        batchIdLabel.SetBinding(Label.TextProperty, new Binding("BatchId", stringFormat: AppResources.batch_id_prefix));
        header.Children.Add(batchIdLabel);

        var dimensionsLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = (Style)GetResource("LabelDefault")
        };
        Grid.SetColumn(dimensionsLabel, 1);
        // The extra line height is applied only on Android; other platforms keep the style's
        // default.
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            dimensionsLabel.LineHeight = 1.3;
        }

        // The converter receives its values in binding order, height first and then width, so
        // swapping these lines changes what it gets.
        var dimensionsBinding = new MultiBinding
        {
            Converter = (IMultiValueConverter)GetResource("CraftingMaterialConverter")
        };
        dimensionsBinding.Bindings.Add(new Binding("HeightInMm"));
        dimensionsBinding.Bindings.Add(new Binding("WidthInMm"));
        dimensionsLabel.SetBinding(Label.TextProperty, dimensionsBinding);
        header.Children.Add(dimensionsLabel);

        content.Children.Add(header);

        var previewCanvas = new CutPreviewCanvas
        {
            StyleId = "PreviewCanvas",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        ((INameScope)nameScope).RegisterName("PreviewCanvas", previewCanvas);
        Grid.SetColumn(previewCanvas, 1);
        Grid.SetRow(previewCanvas, 1);
        previewCanvas.SetBinding(CutPreviewCanvas.CurrentUnitProperty, new Binding("BindingContext.CurrentUnit", source: this));
        previewCanvas.SetBinding(CutPreviewCanvas.SelectedMatProperty, new Binding("BindingContext.SelectedMat", source: this));
        // "." passes the whole batch item to the canvas as its crafting document.
        previewCanvas.SetBinding(CutPreviewCanvas.CraftingDocumentProperty, new Binding("."));
        previewCanvas.SetAppTheme(CutPreviewCanvas.StrokeProperty, GetResource("LightPrimaryTextColor"), GetResource("LightBackgroundColor"));
        previewCanvas.SetBinding(CutPreviewCanvas.CanvasDimensionProperty, new Binding("BindingContext.CanvasDimension", source: this));
        content.Children.Add(previewCanvas);

        border.Content = content;
        root.Children.Add(border);

        return root;
    }

    /// <summary>
    /// Checks the page's resources first, then the application's, and returns null when neither has
    /// the key.
    /// </summary>
    private object GetResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        // If Application.Current is null, the comparison with true is false, so null is returned.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    #endregion
}
