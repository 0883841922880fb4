/*
 * Builds the welcome page in code: a gradient header, a greeting or title switched by bound flags,
 * and square tiles whose taps run bound commands.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Microsoft.Maui.Controls.Xaml;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Views;

public partial class WelcomePage : ContentPage
{
    private AspectRatio qr_code;
    private AspectRatio photo_designer;
    private AspectRatio embroidery;

    private void InitializeComponent()
    {
        this.SetDynamicResource(BackgroundColorProperty, "GradientColorDark");
        Shell.SetNavBarIsVisible(this, false);

        var welcomeLineHeight = new OnPlatform<double>();
        welcomeLineHeight.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = 0.8 });
        welcomeLineHeight.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = 1.2 });
        Resources.Add("WelcomeLineHeight", welcomeLineHeight);

        var layout = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowSpacing = 0
        };
        layout.RowDefinitions.Add(new RowDefinition(new GridLength(56)));
        layout.RowDefinitions.Add(new RowDefinition(new GridLength(120)));
        layout.RowDefinitions.Add(new RowDefinition(GridLength.Star));

        // Header background
        var gradientStart = new GradientStop { Offset = 0f };
        gradientStart.SetDynamicResource(GradientStop.ColorProperty, "GradientColorDark");
        var gradientEnd = new GradientStop { Offset = 1f };
        gradientEnd.SetDynamicResource(GradientStop.ColorProperty, "GradientColorLight");
        var headerBackground = new BoxView
        {
            HeightRequest = 220,
            VerticalOptions = LayoutOptions.Start,
            Background = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, 1),
                GradientStops = { gradientStart, gradientEnd }
            }
        };
        Grid.SetRow(headerBackground, 0);
        Grid.SetRowSpan(headerBackground, 3);
        layout.Children.Add(headerBackground);

        // Back button
        var backButton = new Button
        {
            AutomationId = "automation_Left_btn_welcomepage",
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(4, 4),
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            FontAttributes = FontAttributes.Bold,
            FontSize = 48,
            Text = FontIcons.Chevron_left
        };
        Grid.SetRow(backButton, 0);
        backButton.SetDynamicResource(Button.TextColorProperty, "AccentTextColor");
        backButton.SetBinding(VisualElement.IsVisibleProperty, "IsWelcomePageNonFirstPage");
        backButton.SetValue(Button.FontFamilyProperty, StaticResource("FontIcons"));
        backButton.SetBinding(Button.CommandProperty, "BackButtonCmd");
        layout.Children.Add(backButton);

        // Settings button
        var settingsIcon = new FontImageSource
        {
            Glyph = "\uF013",
            Size = 56
        };
        settingsIcon.SetValue(FontImageSource.FontFamilyProperty, StaticResource("FontAwesome"));
        settingsIcon.SetDynamicResource(FontImageSource.ColorProperty, "AccentTextColor");
        var settingsButton = new ImageButton
        {
            BackgroundColor = Colors.Transparent,
            HeightRequest = 24,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(18, 4),
            Padding = new Thickness(0),
            AutomationId = "Automation_Settings",
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 24,
            Source = settingsIcon
        };
        Grid.SetRow(settingsButton, 0);
        settingsButton.SetBinding(ImageButton.CommandProperty, "Settings");
        layout.Children.Add(settingsButton);

        // Greeting on the first page
        var greetingStack = new StackLayout
        {
            Padding = new Thickness(16),
            Spacing = 0,
            VerticalOptions = LayoutOptions.End
        };
        Grid.SetRow(greetingStack, 1);
        greetingStack.SetBinding(VisualElement.IsVisibleProperty, "IsWelcomePageFirstPage");

        var helloSpan = new Span { FontAttributes = FontAttributes.Bold };
        SetTranslation(helloSpan, Span.TextProperty, LanguageKeys.welcome_hello);
        var firstNameSpan = new Span { FontAttributes = FontAttributes.Bold };
        firstNameSpan.SetBinding(Span.TextProperty, "User.FirstName");
        var lastNameSpan = new Span { FontAttributes = FontAttributes.Bold };
        lastNameSpan.SetBinding(Span.TextProperty, "User.LastName");

        var nameLabel = new Label
        {
            AutomationId = "automation_Name_lbl_welcomepage",
            StyleClass = new List<string> { "LabelHeading1" },
            FormattedText = new FormattedString
            {
                Spans = { helloSpan, firstNameSpan, new Span { Text = " " }, lastNameSpan }
            }
        };
        nameLabel.SetDynamicResource(Label.TextColorProperty, "AccentTextColor");
        greetingStack.Children.Add(nameLabel);

        var introLabel = new Label();
        SetTranslation(introLabel, Label.TextProperty, LanguageKeys.welcome_intro);
        introLabel.SetDynamicResource(Label.TextColorProperty, "AccentTextColor");
        greetingStack.Children.Add(introLabel);
        layout.Children.Add(greetingStack);

        // Title on the other pages
        var titleStack = new StackLayout
        {
            Padding = new Thickness(16),
            Spacing = 0,
            VerticalOptions = LayoutOptions.End
        };
        Grid.SetRow(titleStack, 1);
        titleStack.SetBinding(VisualElement.IsVisibleProperty, "IsWelcomePageNonFirstPage");

        var titleLabel = new Label
        {
            AutomationId = "automation_Name1_lbl_welcomepage",
            StyleClass = new List<string> { "LabelHeading1" }
        };
        titleLabel.SetDynamicResource(Label.TextColorProperty, "AccentTextColor");
        titleLabel.SetBinding(Label.TextProperty, "Embroidery");
        titleStack.Children.Add(titleLabel);
        layout.Children.Add(titleStack);

        // Tiles
        var tiles = new Grid
        {
            ColumnSpacing = 16,
            HorizontalOptions = LayoutOptions.Center,
            Padding = new Thickness(16, 0),
            RowSpacing = 16,
            WidthRequest = 380
        };
        Grid.SetRow(tiles, 2);
        tiles.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        tiles.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        tiles.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        tiles.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        tiles.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        tiles.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // Design placement tile
        var designPlacementIcon = new FontImageSource
        {
            Glyph = FontIcons.Design_aligner_app_48,
            Size = 40
        };
        designPlacementIcon.SetValue(FontImageSource.FontFamilyProperty, StaticResource("FontIcons"));
        designPlacementIcon.SetDynamicResource(FontImageSource.ColorProperty, "PrimaryTextColor");
        var designPlacementLabel = new Label
        {
            AutomationId = "automation_DesignPlacementTitle_lbl_welcomepage",
            StyleClass = new List<string> { "LabelHeading2" },
            LineHeight = welcomeLineHeight,
            HeightRequest = 56,
            HorizontalTextAlignment = TextAlignment.Center
        };
        SetTranslation(designPlacementLabel, Label.TextProperty, LanguageKeys.design_placement_final_preview_title);
        var designPlacementTap = new TapGestureRecognizer { CommandParameter = "DesignPlacementMachineListPage" };
        designPlacementTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateTo");
        var designPlacementFrame = new Frame
        {
            CornerRadius = 16,
            Padding = new Thickness(8, 0),
            AutomationId = "Automation_DesignPlacementMachineListPage",
            Content = new StackLayout
            {
                Spacing = 12,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image
                    {
                        AutomationId = "automation_Icon1_image_welcomepage",
                        HeightRequest = 40,
                        WidthRequest = 40,
                        Source = designPlacementIcon
                    },
                    designPlacementLabel
                }
            }
        };
        designPlacementFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
        designPlacementFrame.GestureRecognizers.Add(designPlacementTap);
        var designPlacementTile = new AspectRatio { Content = designPlacementFrame };
        designPlacementTile.SetValue(AspectRatio.RatioProperty, (float?)1f);
        Grid.SetColumn(designPlacementTile, 0);
        Grid.SetRow(designPlacementTile, 0);
        tiles.Children.Add(designPlacementTile);

        // Monitor tile
        var monitorIcon = new FontImageSource
        {
            Glyph = FontIcons.Monitor_app_48,
            Size = 40
        };
        monitorIcon.SetValue(FontImageSource.FontFamilyProperty, StaticResource("FontIcons"));
        monitorIcon.SetDynamicResource(FontImageSource.ColorProperty, "PrimaryTextColor");
        var monitorLabel = new Label
        {
            AutomationId = "automation_WelcomeMonitor_lbl_welcomepage",
            StyleClass = new List<string> { "LabelHeading2" },
            LineHeight = welcomeLineHeight,
            HeightRequest = 56,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(8, 0)
        };
        SetTranslation(monitorLabel, Label.TextProperty, LanguageKeys.monitor_title);
        var monitorTap = new TapGestureRecognizer { CommandParameter = "MonitorPage" };
        monitorTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateTo");
        var monitorFrame = new Frame
        {
            CornerRadius = 16,
            Padding = new Thickness(8, 0),
            AutomationId = "Automation_MonitorPage",
            Content = new StackLayout
            {
                Spacing = 12,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image
                    {
                        AutomationId = "automation_MonitorAppicon_image_welcomepage",
                        HeightRequest = 40,
                        WidthRequest = 40,
                        Source = monitorIcon
                    },
                    monitorLabel
                }
            }
        };
        monitorFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
        monitorFrame.GestureRecognizers.Add(monitorTap);
        var monitorTile = new AspectRatio { Content = monitorFrame };
        monitorTile.SetValue(AspectRatio.RatioProperty, (float?)1f);
        Grid.SetColumn(monitorTile, 1);
        Grid.SetRow(monitorTile, 0);
        tiles.Children.Add(monitorTile);

        // QR code tile
        var qrCodeIcon = new FontImageSource
        {
            Glyph = FontIcons.Qr_app_48,
            Size = 40
        };
        qrCodeIcon.SetValue(FontImageSource.FontFamilyProperty, StaticResource("FontIcons"));
        qrCodeIcon.SetDynamicResource(FontImageSource.ColorProperty, "PrimaryTextColor");
        var qrCodeLabel = new Label
        {
            AutomationId = "automation_QrCodeCreator_lbl_welcomepage",
            StyleClass = new List<string> { "LabelHeading2" },
            LineHeight = welcomeLineHeight,
            HeightRequest = 56,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(8, 0)
        };
        SetTranslation(qrCodeLabel, Label.TextProperty, LanguageKeys.welcome_qr_code_creator);

        var upgradeLabel = new Label
        {
            AutomationId = "automation_Upgrade_lbl_welcomepage",
            HeightRequest = 24,
            HorizontalTextAlignment = TextAlignment.Center,
            FontSize = 14,
            VerticalOptions = LayoutOptions.End,
            VerticalTextAlignment = TextAlignment.Center
        };
        upgradeLabel.SetValue(VisualElement.BackgroundColorProperty, StaticResource("AccentColor"));
        upgradeLabel.SetBinding(VisualElement.IsVisibleProperty, "MustShowQRSubscriptionBanner");
        SetTranslation(upgradeLabel, Label.TextProperty, LanguageKeys.require_upgrade);
        upgradeLabel.SetValue(Label.TextColorProperty, StaticResource("AccentTextColor"));

        var upgradeArrowIcon = new FontImageSource
        {
            FontFamily = "FontAwesome",
            Glyph = "\uF102",
            Size = 16
        };
        upgradeArrowIcon.SetValue(FontImageSource.ColorProperty, StaticResource("AccentTextColor"));
        var upgradeArrow = new Image
        {
            AutomationId = "automation_AngleDoubleUp_image_welcomepage",
            HeightRequest = 16,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(8, 4),
            VerticalOptions = LayoutOptions.End,
            WidthRequest = 16,
            Source = upgradeArrowIcon
        };
        upgradeArrow.SetBinding(VisualElement.IsVisibleProperty, "MustShowQRSubscriptionBanner");

        var qrCodeContent = new Grid
        {
            Children =
            {
                new StackLayout
                {
                    Padding = new Thickness(4, 0),
                    Spacing = 12,
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        new Image
                        {
                            AutomationId = "automation_QrCode_image_welcomepage",
                            HeightRequest = 40,
                            WidthRequest = 40,
                            Source = qrCodeIcon
                        },
                        qrCodeLabel
                    }
                },
                upgradeLabel,
                upgradeArrow
            }
        };
        var qrCodeTap = new TapGestureRecognizer();
        qrCodeTap.SetBinding(TapGestureRecognizer.CommandProperty, "QRCodeClickCommand");
        var qrCodeFrame = new Frame
        {
            CornerRadius = 16,
            IsClippedToBounds = true,
            Padding = new Thickness(0),
            AutomationId = "Automation_QRPage",
            Content = qrCodeContent
        };
        qrCodeFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
        qrCodeFrame.GestureRecognizers.Add(qrCodeTap);
        qr_code = new AspectRatio { Content = qrCodeFrame };
        qr_code.SetBinding(VisualElement.IsVisibleProperty, "IsQRCodeVisible");
        qr_code.SetValue(AspectRatio.RatioProperty, (float?)1f);
        Grid.SetColumn(qr_code, 0);
        Grid.SetRow(qr_code, 1);
        tiles.Children.Add(qr_code);

        // Photo designer tile
        var photoDesignerIcon = new FontImageSource
        {
            Glyph = FontIcons.Photo_design_app_48,
            Size = 40
        };
        photoDesignerIcon.SetValue(FontImageSource.FontFamilyProperty, StaticResource("FontIcons"));
        photoDesignerIcon.SetDynamicResource(FontImageSource.ColorProperty, "PrimaryTextColor");
        var photoDesignerLabel = new Label
        {
            StyleClass = new List<string> { "LabelHeading2" },
            LineHeight = welcomeLineHeight,
            HeightRequest = 56,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(8, 0)
        };
        SetTranslation(photoDesignerLabel, Label.TextProperty, LanguageKeys.photo_designer_title);
        var photoDesignerTap = new TapGestureRecognizer { CommandParameter = "PhotoDesignerPreviewPage" };
        photoDesignerTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateTo");
        var photoDesignerFrame = new Frame
        {
            CornerRadius = 16,
            Padding = new Thickness(8, 0),
            AutomationId = "Automation_PhotoDesignerPreviewPage",
            Content = new StackLayout
            {
                Spacing = 12,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image
                    {
                        AutomationId = "automation_DesignApp_image_welcomepage",
                        HeightRequest = 40,
                        WidthRequest = 40,
                        Source = photoDesignerIcon
                    },
                    photoDesignerLabel
                }
            }
        };
        photoDesignerFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
        photoDesignerFrame.GestureRecognizers.Add(photoDesignerTap);
        photo_designer = new AspectRatio { Content = photoDesignerFrame };
        photo_designer.SetValue(AspectRatio.RatioProperty, (float?)1f);
        Grid.SetColumn(photo_designer, 1);
        Grid.SetRow(photo_designer, 1);
        tiles.Children.Add(photo_designer);

        // Embroidery tile
        var embroideryIcon = new FontImageSource
        {
            Glyph = FontIcons.Embroidery_app_48,
            Size = 40
        };
        embroideryIcon.SetValue(FontImageSource.FontFamilyProperty, StaticResource("FontIcons"));
        embroideryIcon.SetDynamicResource(FontImageSource.ColorProperty, "SecondaryTextColor");
        var embroideryTap = new TapGestureRecognizer { CommandParameter = "EmbroideryPage" };
        embroideryTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateTo");
        var embroideryFrame = new Frame
        {
            CornerRadius = 16,
            IsEnabled = false,
            AutomationId = "Automation_Embroidery",
            Content = new StackLayout
            {
                Spacing = 8,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Image
                    {
                        AutomationId = "automation_DesignApp1_image_welcomepage",
                        HeightRequest = 40,
                        WidthRequest = 40,
                        Source = embroideryIcon
                    }
                }
            }
        };
        embroideryFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "BackgroundColor");
        embroideryFrame.GestureRecognizers.Add(embroideryTap);
        embroidery = new AspectRatio
        {
            IsVisible = false,
            Content = embroideryFrame
        };
        embroidery.SetValue(AspectRatio.RatioProperty, (float?)1f);
        Grid.SetRow(embroidery, 2);
        Grid.SetColumn(embroidery, 1);
        tiles.Children.Add(embroidery);

        layout.Children.Add(tiles);

        Content = new ScrollView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Content = layout
        };
    }

    private object StaticResource(string key)
    {
        // Page resources shadow application ones; a key found in neither yields null.
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }

    private static void SetTranslation(BindableObject target, BindableProperty property, LanguageKeys key)
    {
        var value = ((IMarkupExtension)new I18n { Name = key }).ProvideValue(null);
        // A binding is attached so the text can change later; any other value is set once.
        if (value is BindingBase binding)
            target.SetBinding(property, binding);
        else
            target.SetValue(property, value);
    }
}
