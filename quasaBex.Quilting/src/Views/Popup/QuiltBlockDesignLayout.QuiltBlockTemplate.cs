/*
 * Builds in code the visual tree for one quilt block tile: a rounded Border holding a Grid with
 * the block image, a thin strip and the block name. Data triggers on the bound item's
 * IsItemSelected and IsHovered recolor the elements. Every themed color comes from ThemeBinding,
 * which resolves a light and a dark resource key through FindResource and turns them into a
 * binding with AppThemeBindingExtension and the small ThemeValueTarget provider. Taps go to the
 * page's SelectedQuiltItemCommand, and pointer enter and exit go to BlockDesign_PointerEntered and
 * BlockDesign_PointerExited.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Border = Microsoft.Maui.Controls.Border;

namespace quasaBex.Quilting.Views.Popup;

public partial class QuiltBlockDesignLayout 
{
    /// <summary>
    /// Creates a new element tree on every call, so each item gets its own Border, triggers and
    /// gesture recognizers, and no state is shared between calls.
    /// </summary>
    private object LoadQuiltBlockTemplate()
    {
        Border rootBorder = new Border();
        
        rootBorder.Margin = new Thickness(5);
        rootBorder.HorizontalOptions = LayoutOptions.Center;
        rootBorder.MaximumWidthRequest = 152;
        // If the key is in neither dictionary, FindResource returns null, the as cast yields null
        // and the border keeps the default style.
        rootBorder.Style = FindResource("AppThemeRoundedBorderStyle") as Style;
        rootBorder.VerticalOptions = LayoutOptions.Start;

        // While the item is selected, this changes both fill and stroke, so the whole tile edge
        // takes the primary theme color.
        var triggerLight = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("IsItemSelected"),
            Value = "True"
        };

        triggerLight.Setters.Add(new Setter()
        {
            Property = Border.BackgroundColorProperty,
            Value = ThemeBinding(Border.BackgroundColorProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
        });
        triggerLight.Setters.Add(new Setter()
        {
            Property = Border.StrokeProperty,
            Value = ThemeBinding(Border.StrokeProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
        });

        // Uses the same two properties as the selection trigger but with the hover colors.
        var triggerLightHover = new DataTrigger(typeof(Border))
        {
            Binding = new Binding("IsHovered"),
            Value = "True"
        };

        triggerLightHover.Setters.Add(new Setter()
        {
            Property = Border.BackgroundColorProperty,
            Value = ThemeBinding(Border.BackgroundColorProperty, "HoverLightTileColor", "HoverDarkTileColor")
        });

        triggerLightHover.Setters.Add(new Setter()
        {
            Property = Border.StrokeProperty,
            Value = ThemeBinding(Border.StrokeProperty, "HoverLightTileColor", "HoverDarkTileColor")
        });

        rootBorder.Triggers.Add(triggerLight);
        rootBorder.Triggers.Add(triggerLightHover);

        var tapGesture = new TapGestureRecognizer();
        // The command lives on the page's BindingContext rather than on the item, so the source
        // walks up to the nearest ancestor Page (level 1) and reads
        // BindingContext.SelectedQuiltItemCommand from there.
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
            new Binding("BindingContext.SelectedQuiltItemCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Page), 1)));
        // The "." path passes the tile's own bound item as the command parameter.
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        rootBorder.GestureRecognizers.Add(tapGesture);
            
        var pointerGesture = new PointerGestureRecognizer();
        pointerGesture.PointerEntered += BlockDesign_PointerEntered;
        pointerGesture.PointerExited += BlockDesign_PointerExited;
        rootBorder.GestureRecognizers.Add(pointerGesture);


        Grid rootGrid = new Grid();

        rootGrid.AutomationId = "AutomationId_QuiltBlock";
        // ThemeBinding returns a BindingBase rather than a color, so it is attached with
        // SetBinding instead of being assigned.
        rootGrid.SetBinding(VisualElement.BackgroundColorProperty,
            ThemeBinding(VisualElement.BackgroundColorProperty, "BackgroundGrayColor", "QuiltDarkPageSecondaryBackground"));

        // Sets three rows: the image (auto height), a strip fixed at 2 units for the selection
        // line, and the name (auto height).
        rootGrid.RowDefinitions =
        [
            new RowDefinition(GridLength.Auto),
            new RowDefinition(new GridLength(2)),
            new RowDefinition(GridLength.Auto)
        ];

        var trigger = new DataTrigger(typeof(Grid))
        {
            Binding = new Binding("IsItemSelected"),
            Value = "True"
        };

        trigger.Setters.Add(new Setter
        {
            Property = Grid.BackgroundColorProperty,
            Value = ThemeBinding(Grid.BackgroundColorProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
        });

        var triggerHover = new DataTrigger(typeof(Grid))
        {
            Binding = new Binding("IsHovered"),
            Value = "True"
        };

        triggerHover.Setters.Add(new Setter
        {
            Property = Grid.BackgroundColorProperty,
            Value = ThemeBinding(Grid.BackgroundColorProperty, "HoverLightTileColor", "HoverDarkTileColor")
        });

        rootGrid.Triggers.Add(trigger);
        rootGrid.Triggers.Add(triggerHover);

        // Has no row set, so it sits in row 0. imgLayout is added after it and draws on top.
        BoxView backgroundBox = new BoxView();
        backgroundBox.SetBinding(VisualElement.BackgroundColorProperty,
            ThemeBinding(VisualElement.BackgroundColorProperty, "LightBackgroundColor", "QuiltDarkPageBackground"));
        rootGrid.Children.Add(backgroundBox);

        #region [Row 0]

        #region [ImgSource]
        Grid imgLayout = new Grid
        {
            Padding = 8
        };
        imgLayout.Style = FindResource("ThemeGrid") as Style;

        // The size is fixed at 130 by 130. With the 8 padding on each side, the image area is 130
        // + 2 × 8 = 146 wide, which fits within the border's maximum width of 152.
        Border imgBorder = new Border()
        {
            HeightRequest = 130,
            WidthRequest = 130
        };

        // Fill stretches the picture to the full 130 by 130 and ignores its aspect ratio.
        Image image = new Image
        {
            Aspect = Aspect.Fill,
            AutomationId = "AutomationId_QuiltLayout_Image"
        };
            
        // BlockImg passes through the converter found under Base64ToImageSourceConverter. If that
        // resource is missing, the converter is null and the raw value is bound.
        image.SetBinding(Image.SourceProperty,
            binding: new Binding("BlockImg", converter: FindResource("Base64ToImageSourceConverter") as IValueConverter));

        imgBorder.Content = image;

        imgLayout.Children.Add(imgBorder);

        rootGrid.Children.Add(imgLayout);
        #endregion [ImgSource]

        #region [Select Border]
        // Fills the 2-unit row 1. It shows the gray border color by default, the primary color
        // when selected and the hover color when hovered.
        BoxView selectedBox = new BoxView();

        selectedBox.AutomationId = "AutomationId_QuiltLayout_Selected";
        selectedBox.SetValue(Grid.RowProperty, 1);
        
        selectedBox.SetBinding(BoxView.ColorProperty,
            ThemeBinding(BoxView.ColorProperty, "GrayBorderColor", "QuiltDarkResource"));

        selectedBox.Triggers.Add(new DataTrigger(typeof(BoxView))
                             {
                                 Binding = new Binding("IsItemSelected"),
                                 Value = "True",
                                 Setters =
                                 {
                                     new Setter
                                     {
                                         Property = BoxView.ColorProperty,
                                         Value = ThemeBinding(BoxView.ColorProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
                                     }
                                 }
                             });


        selectedBox.Triggers.Add(new DataTrigger(typeof(BoxView))
                             {
                                 Binding = new Binding("IsHovered"),
                                 Value = "True",
                                 Setters =
                                 {
                                     new Setter
                                     {
                                         Property = BoxView.ColorProperty,
                                         Value = ThemeBinding(BoxView.ColorProperty, "HoverLightTileColor", "HoverDarkTileColor")
                                     }
                                 }
                             });

        rootGrid.Children.Add(selectedBox);
        #endregion [Select Border]

        #endregion [Row 0]

        #region [Row 2]

        #region [Quilt Name]
        StackLayout nameLayout = new StackLayout();
        // The name row has a fixed height of 60, so every tile's name area is the same height
        // whatever the name's length.
        nameLayout.SetValue(Grid.RowProperty, 2);
        nameLayout.HeightRequest = 60;

        Label nameLabel = new Label();
        nameLabel.Margin = 5;
        nameLabel.AutomationId = "AutomationId_Quilt_Name";
        nameLabel.HorizontalOptions = LayoutOptions.Center;
        nameLabel.HorizontalTextAlignment = TextAlignment.Center;
        nameLabel.Style = FindResource("LabelDefault") as Style;
        // Reads the name through the item's QuiltBlock property, not from the item directly.
        nameLabel.SetBinding(Label.TextProperty, new Binding("QuiltBlock.Name"));
            
        nameLabel.Triggers.Add(new DataTrigger(typeof(Label))
                            { Binding = new Binding("IsItemSelected"),
                                Value = "True",
                                Setters =
                                {
                                    new Setter
                                    {
                                        // Only selection changes the text color. Hovering leaves
                                        // the label's color as set by its style.
                                        Property = Label.TextColorProperty,
                                        Value = ThemeBinding(Label.TextColorProperty, "White", "LightPrimaryTextColor")
                                    }
                                }
                            });

        nameLayout.Children.Add(nameLabel);
        rootGrid.Children.Add(nameLayout);
        #endregion [Quilt Name]

        #endregion [Row 2]

        rootBorder.Content = rootGrid;

        return rootBorder;
    }

    /// <summary>
    /// Checks this layout's own Resources first, then the application's, and returns null if
    /// neither holds the key.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources.TryGetValue(key, out value) == true)
            return value;
        return null;
    }

    /// <summary>
    /// Looks up both keys at the time of the call. A key that is not found gives null for that
    /// theme.
    /// </summary>
    private BindingBase ThemeBinding(BindableProperty property, string lightKey, string darkKey)
    {
        var extension = new AppThemeBindingExtension
        {
            Light = FindResource(lightKey),
            Dark = FindResource(darkKey)
        };
        // ProvideValue needs a service provider that supplies IProvideValueTarget.
        // ThemeValueTarget provides the target property and no target object.
        return ((IMarkupExtension<BindingBase>)extension).ProvideValue(new ThemeValueTarget(property));
    }

    /// <summary>
    /// Serves as a minimal service provider and value target that carries only the BindableProperty
    /// a theme binding is built for.
    /// </summary>
    private sealed class ThemeValueTarget : IServiceProvider, IProvideValueTarget
    {
        private readonly BindableProperty _property;

        public ThemeValueTarget(BindableProperty property)
        {
            _property = property;
        }

        public object TargetObject => null;

        public object TargetProperty => _property;

        public object GetService(Type serviceType)
        {
            // Returns itself only for IProvideValueTarget requests and null for any other service
            // type.
            return serviceType == typeof(IProvideValueTarget) ? this : null;
        }
    }
}
