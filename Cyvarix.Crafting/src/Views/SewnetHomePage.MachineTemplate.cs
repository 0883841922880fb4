/*
 * Builds in code the item template for a machine card on the Sewnet home page. Each item becomes a
 * hand-cursor grid holding a styled card whose tap runs the page view model's GoToMachineDetails
 * command with the item as parameter. Inside the card, a row shows a thumbnail or, for the item
 * whose ID is "AddNew", a plus icon, next to the machine name. Styles come from FindResource,
 * which checks page resources before application resources.
 */
using Cyvarix.Crafting.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using quasaBex.SewingAssistant;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.ViewModels;
using quasaBex.SewingAssistant.Views;

namespace Cyvarix.Crafting.Views;

public partial class SewnetHomePage : ContentPage
{
    /// <summary>
    /// The factory lambda runs once per realized item, so every element, trigger and binding is new
    /// per item and binds to that item as its context.
    /// </summary>
    private DataTemplate CreateMachineTemplate()
    {
        return new DataTemplate(() =>
        {
            var root = new Grid
            {
                Padding = new Thickness(0, 12, 0, 0)
            };
            root.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

            var card = new Border
            {
                Padding = new Thickness(4)
            };
            // AutomationIds are built from the item ID, so ID "AddNew" gives
            // "MachineBorderSewnetHomePageAddNew"; each element uses its own prefix so ids stay
            // distinct per item.
            card.SetBinding(AutomationIdProperty, new Binding("ID", stringFormat: "MachineBorderSewnetHomePage{0}"));
            card.SetValue(StyleProperty, FindResource("Card-8-Universal"));

            var tap = new TapGestureRecognizer();
            // The card's context is the item, so the command is looked up on the nearest ancestor
            // whose binding context is a SewnetHomePageViewModel; the "." binding passes the item
            // itself as parameter.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(
                "GoToMachineDetails",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SewnetHomePageViewModel))));
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            card.GestureRecognizers.Add(tap);

            // A fixed 44-unit column holds the image and the star column gives the name all
            // remaining width.
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(44)),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 8
            };
            row.SetBinding(AutomationIdProperty, new Binding("ID", stringFormat: "MachineHorizontalStackLayoutSewnetHomePage{0}"));

            var imageBorder = new Border();
            imageBorder.SetBinding(AutomationIdProperty, new Binding("ID", stringFormat: "MachineImageBorderSewnetHomePage{0}"));
            imageBorder.SetValue(StyleProperty, FindResource("Img-Card-ExtraSmall-Universal"));

            var imageGrid = new Grid();

            var image = new Image
            {
                Aspect = Aspect.AspectFit
            };
            image.SetBinding(AutomationIdProperty, new Binding("ID", stringFormat: "MachineImageSewnetHomePage{0}"));
            image.SetBinding(Image.SourceProperty, new Binding("ThumbnailPath"));
            // Hides the thumbnail when ID equals "AddNew"; the add icon's trigger does the
            // reverse, so the two swap places in the same grid cell.
            var imageTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("ID"),
                Value = "AddNew"
            };
            imageTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = false });
            image.Triggers.Add(imageTrigger);
            imageGrid.Children.Add(image);

            var addIcon = new Label
            {
                Background = Brush.Transparent,
                Text = FontIcons.Plus_square_24
            };
            addIcon.SetValue(StyleProperty, FindResource("Icon-20-Universal"));
            // Black text in the light theme and near-white in the dark theme.
            addIcon.SetAppThemeColor(Label.TextColorProperty, Color.FromArgb("#000"), Color.FromArgb("#F4F4FA"));
            addIcon.IsVisible = false;
            var addIconTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("ID"),
                Value = "AddNew"
            };
            addIconTrigger.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
            addIcon.Triggers.Add(addIconTrigger);
            imageGrid.Children.Add(addIcon);

            imageBorder.Content = imageGrid;
            row.Children.Add(imageBorder);

            var nameLabel = new Label
            {
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                VerticalTextAlignment = TextAlignment.Center
            };
            nameLabel.SetBinding(AutomationIdProperty, new Binding("ID", stringFormat: "MachineNameLabelSewnetHomePage{0}"));
            Grid.SetColumn(nameLabel, 1);
            // Line height is 0 on WinUI, 1 on iOS and 1.35 on every other platform.
            nameLabel.LineHeight = DeviceInfo.Platform == DevicePlatform.WinUI
                ? 0
                : DeviceInfo.Platform == DevicePlatform.iOS ? 1 : 1.35;
            nameLabel.SetValue(StyleProperty, FindResource("Heading-Micro-Universal"));
            // The right margin of 8 keeps the name off the card edge; only MacCatalyst adds 8 at
            // the bottom.
            nameLabel.Margin = new Thickness(
                0,
                0,
                8,
                DeviceInfo.Platform == DevicePlatform.MacCatalyst ? 8 : 0);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            row.Children.Add(nameLabel);

            card.Content = row;
            root.Children.Add(card);

            return root;
        });
    }

    /// <summary>
    /// Page keys shadow application keys; a key found in neither throws KeyNotFoundException naming
    /// it, so a missing style fails while the template builds an item.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
