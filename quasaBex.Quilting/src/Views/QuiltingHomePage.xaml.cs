/*
 * Builds in code the visual tree for one recent-quilt tile and returns it as the root of a data
 * template. LoadDataTemplate puts a three-row Grid inside a rounded Border: row 0 holds the image,
 * row 1 a thin strip, and row 2 the file name. It hooks tap and pointer gestures to the page's
 * handlers and recolors parts through DataTriggers on IsSelected and IsHovered. Every
 * theme-dependent color comes from CreateThemeBinding, which reads two resource keys through
 * GetTemplateResource and turns them into an AppThemeBinding via the small ThemeValueTarget
 * service provider.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;

namespace quasaBex.Quilting.Views;

public partial class QuiltingHomePage : ContentPage
{
    /// <summary>
    /// Builds a fresh tile tree on each call, and the tile picks up its data from the
    /// BindingContext it is given. Sizes, margins and line heights depend on the platform, and all
    /// resource lookups happen here, so the keys must already resolve when a tile is built.
    /// </summary>
    private object LoadDataTemplate()
    {
        // Read once and reused by every per-platform choice below.
        var platform = DeviceInfo.Platform;

        var tapGesture = new TapGestureRecognizer();
        tapGesture.Tapped += RecentItemTapped;
        // The "." path binds to the tile's whole BindingContext, so RecentItemTapped receives the
        // item itself as its command parameter.
        tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

        var pointerGesture = new PointerGestureRecognizer();
        pointerGesture.PointerEntered += RecentItem_PointerEntered;
        pointerGesture.PointerExited += RecentItem_PointerExited;

        var backgroundBox = new BoxView();
        // This box and imageGrid have no row set, so both sit in row 0, and because it is added
        // first this box draws behind the image.
        backgroundBox.SetBinding(VisualElement.BackgroundColorProperty,
            CreateThemeBinding(VisualElement.BackgroundColorProperty, "LightBackgroundColor", "QuiltDarkPageBackground"));

        var quiltImage = new Image
        {
            Aspect = Aspect.AspectFit,
            AutomationId = "AutomationId_RecentQuilt_Image",
        };
        // The bound ImageSource value goes through the converter stored under this resource key
        // before it reaches the Image.
        quiltImage.SetBinding(Image.SourceProperty,
            new Binding("ImageSource", converter: (IValueConverter)GetTemplateResource("Base64ToImageSourceConverter")));

        var imageGrid = new Grid
        {
            Padding = new Thickness(8),
            Style = (Style)GetTemplateResource("ThemeGrid"),
            Children =
            {
                quiltImage
            }
        };

        // Sits in the fixed 2-unit row 1 as a divider strip that changes color when the item is
        // selected or hovered.
        var selectionBox = new BoxView
        {
            AutomationId = "AutomationId_RecentQuilt_Selected",
            VerticalOptions = LayoutOptions.FillAndExpand,
            Triggers =
            {
                new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = BoxView.ColorProperty,
                            Value = CreateThemeBinding(BoxView.ColorProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
                        }
                    }
                },
                new DataTrigger(typeof(BoxView))
                {
                    Binding = new Binding("IsHovered"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = BoxView.ColorProperty,
                            Value = CreateThemeBinding(BoxView.ColorProperty, "HoverLightTileColor", "HoverDarkTileColor")
                        }
                    }
                }
            }
        };
        // Row 1 is the fixed 2-unit row defined on contentGrid.
        Grid.SetRow(selectionBox, 1);

        // Each platform gets its own margin, and any platform not listed falls through to a zero
        // Thickness.
        var nameLabel = new Label
        {
            Margin = platform == DevicePlatform.MacCatalyst ? new Thickness(5, 0)
                : platform == DevicePlatform.Android ? new Thickness(5, 0, 5, 3)
                : platform == DevicePlatform.iOS ? new Thickness(5, 3, 5, 0)
                : platform == DevicePlatform.WinUI ? new Thickness(5, 5, 5, 0)
                : new Thickness(),
            AutomationId = "AutomationId_RecentQuilt_Label",
            HorizontalTextAlignment = TextAlignment.Center,
            LineHeight = platform == DevicePlatform.iOS ? 0.8
                : platform == DevicePlatform.Android ? 1.3
                : platform == DevicePlatform.WinUI ? 1.5
                : (double)Label.LineHeightProperty.DefaultValue,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 2,
            Style = (Style)GetTemplateResource("QuiltingLabelCaptionLight"),
            VerticalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            Triggers =
            {
                new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = Label.TextColorProperty,
                            Value = CreateThemeBinding(Label.TextColorProperty, "White", "LightPrimaryTextColor")
                        }
                    }
                }
            }
        };
        // The label sits inside nameLayout, and that StackLayout is what contentGrid places in row
        // 2.
        Grid.SetRow(nameLabel, 2);
        // A string path binding, so the text follows QuiltFileName on the item.
        nameLabel.SetBinding(Label.TextProperty, "QuiltFileName");

        // The fixed height of 60 is a request only, and the final height is decided by row 2 of
        // contentGrid.
        var nameLayout = new StackLayout
        {
            HeightRequest = 60,
            VerticalOptions = LayoutOptions.Center,
            Children =
            {
                nameLabel
            }
        };
        Grid.SetRow(nameLayout, 2);

        // Rows split the height after the fixed 2-unit strip in a 70:30 ratio. For example, if the
        // grid receives 162 units, 160 remain, giving 112 to the image row and 48 to the name row.
        var contentGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(new GridLength(70, GridUnitType.Star)),
                new RowDefinition(new GridLength(2)),
                new RowDefinition(new GridLength(30, GridUnitType.Star)),
            },
            Triggers =
            {
                new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = CreateThemeBinding(VisualElement.BackgroundColorProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
                        }
                    }
                },
                new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsHovered"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = CreateThemeBinding(VisualElement.BackgroundColorProperty, "HoverLightTileColor", "HoverDarkTileColor")
                        }
                    }
                }
            },
            Children =
            {
                backgroundBox,
                imageGrid,
                selectionBox,
                nameLayout
            }
        };
        // Sets the resting background as a theme binding, and the triggers above override it only
        // while IsSelected or IsHovered is true.
        contentGrid.SetBinding(VisualElement.BackgroundColorProperty,
            CreateThemeBinding(VisualElement.BackgroundColorProperty, "BackgroundGrayColor", "QuiltDarkPageSecondaryBackground"));

        // WinUI tiles are 152 by 212 and Mac Catalyst tiles are 200 by 280. Every other platform
        // gets 122 by 170.
        var recentQuiltItem = new Border
        {
            Margin = new Thickness(4, 0, 4, 10),
            HeightRequest = platform == DevicePlatform.WinUI ? 212
                : platform == DevicePlatform.MacCatalyst ? 280
                : 170,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = new CornerRadius(8, 8, 8, 8)
            },
            StrokeThickness = 2,
            WidthRequest = platform == DevicePlatform.WinUI ? 152
                : platform == DevicePlatform.MacCatalyst ? 200
                : 122,
            Triggers =
            {
                new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = CreateThemeBinding(VisualElement.BackgroundColorProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
                        },
                        new Setter
                        {
                            Property = Border.StrokeProperty,
                            Value = CreateThemeBinding(Border.StrokeProperty, "QuiltLightPrimary", "QuiltDarkPrimary")
                        }
                    }
                },
                new DataTrigger(typeof(Border))
                {
                    Binding = new Binding("IsHovered"),
                    Value = "True",
                    Setters =
                    {
                        new Setter
                        {
                            Property = VisualElement.BackgroundColorProperty,
                            Value = CreateThemeBinding(VisualElement.BackgroundColorProperty, "HoverLightTileColor", "HoverDarkTileColor")
                        },
                        new Setter
                        {
                            Property = Border.StrokeProperty,
                            Value = CreateThemeBinding(Border.StrokeProperty, "HoverLightTileColor", "HoverDarkTileColor")
                        }
                    }
                }
            }
        };

        // Gives the tile its own name scope and registers the Border in it as "RecentQuiltItem",
        // so each built tile carries its own copy of that name.
        var nameScope = new NameScope();
        NameScope.SetNameScope(recentQuiltItem, nameScope);
        ((INameScope)nameScope).RegisterName("RecentQuiltItem", recentQuiltItem);
        // Assigns StyleId only when nothing has set one yet, so an existing value is kept.
        if (recentQuiltItem.StyleId == null)
        {
            recentQuiltItem.StyleId = "RecentQuiltItem";
        }

        // Default border color from the theme, and the selected and hover triggers replace it
        // while their condition holds.
        recentQuiltItem.SetBinding(Border.StrokeProperty,
            CreateThemeBinding(Border.StrokeProperty, "GrayBorderColor", "QuiltDarkResource"));
        // Both recognizers go on the Border, so taps and pointer movement anywhere over the tile
        // reach the handlers.
        recentQuiltItem.GestureRecognizers.Add(tapGesture);
        recentQuiltItem.GestureRecognizers.Add(pointerGesture);
        recentQuiltItem.Content = contentGrid;

        return recentQuiltItem;
    }

    /// <summary>
    /// Looks in the page's own resources first and otherwise falls back to the application's
    /// resources. When Application.Current is null the result is null.
    /// </summary>
    private object GetTemplateResource(string key) =>
        Resources.TryGetValue(key, out var value) ? value : Application.Current?.Resources[key];

    /// <summary>
    /// Both keys are resolved right away, so the binding holds the values found at build time and
    /// then chooses between them by the current app theme.
    /// </summary>
    private BindingBase CreateThemeBinding(BindableProperty property, string lightKey, string darkKey)
    {
        // Cast to the generic interface so ProvideValue returns a BindingBase directly, which
        // SetBinding and Setter.Value can take.
        IMarkupExtension<BindingBase> extension = new AppThemeBindingExtension
        {
            Light = GetTemplateResource(lightKey),
            Dark = GetTemplateResource(darkKey),
        };
        // The extension reads the target property through the service provider, and
        // ThemeValueTarget supplies the one property the binding is meant for.
        return extension.ProvideValue(new ThemeValueTarget(property));
    }

    /// <summary>
    /// Minimal service provider that lets the markup extension run outside XAML parsing and exposes
    /// only the target property.
    /// </summary>
    private sealed class ThemeValueTarget : IServiceProvider, IProvideValueTarget
    {
        public ThemeValueTarget(BindableProperty property) => TargetProperty = property;

        /// <summary>
        /// No target object exists when the binding is made in code, so only the property is given.
        /// </summary>
        public object TargetObject => null;

        public object TargetProperty { get; }

        /// <summary>
        /// Answers only requests for IProvideValueTarget, and every other service type gets null.
        /// </summary>
        public object GetService(Type serviceType) =>
            serviceType == typeof(IProvideValueTarget) ? this : null;
    }
}
