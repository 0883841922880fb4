/*
 * Builds the vault side panel in code as two views stacked in one grid cell: a narrow collapsed
 * strip and a wider expanded panel. Both views set their visibility from the BindingContext's
 * IsMenuExpanded, and the strip goes through the application's InvertBool converter. Every
 * tappable part binds a command by path name on the inherited BindingContext, so expanding,
 * collapsing, going back and browsing are all handled there. Sizes, margins and column layouts
 * vary by device platform and are chosen by ForPlatform. Shared helpers build the back icon, the
 * rounded command buttons, the tap recognizers and the translated labels.
 */
using System.Linq;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using quasaBex.App.Shared.Behaviors;
using quasaBex.App.Shared.Enums;
using quasaBex.App.Shared.Models;
using I18n = Cyvarix.Crafting.Extensions.I18n;

namespace Cyvarix.Crafting.Views.Controls.Vault_Library;

public partial class CraftingMachineVaultLeftPanel : Grid
{
    /// <summary>
    /// Appended to every AutomationId set in this panel, giving each id the same panel-specific
    /// ending.
    /// </summary>
    private const string AutomationSuffix = "_craftingmachinevaultleftpanel";

    /// <summary>
    /// The collapsed strip is added first and the expanded panel second. Both are placed in row 0,
    /// so they overlap in the same cell, and their IsMenuExpanded bindings decide which one shows.
    /// Center alignment centres whichever one is visible.
    /// </summary>
    private void InitializeComponent()
    {
        HorizontalOptions = LayoutOptions.Center;

        Children.Add(CreateCollapsedPanel());
        Children.Add(CreateExpandedPanel());
    }

    /// <summary>
    /// Lays out the strip in rows of 76, star and Auto. A right chevron at the top runs
    /// ExpandFlyoutCommand, and a square back button at the bottom runs NavigateBackCommand.
    /// </summary>
    private Frame CreateCollapsedPanel()
    {
        var chevronRight = new Label
        {
            VerticalOptions = LayoutOptions.Start,
            Text = FontIcons.Chevron_right,
            StyleClass = new[] { "LabelPanelIconT1" },
            AutomationId = "automation_Chevron_right_Label" + AutomationSuffix
        };
        chevronRight.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        chevronRight.SetDynamicResource(Label.TextColorProperty, "EmbroideryHighlightColor");

        var expandGrid = new Grid { VerticalOptions = LayoutOptions.Start };
        // The tap is attached to the grid around the chevron rather than to the label itself, so
        // the whole grid area responds.
        expandGrid.GestureRecognizers.Add(CreateTap("ExpandFlyoutCommand"));
        expandGrid.Children.Add(chevronRight);

        var expandStack = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Start,
            Orientation = StackOrientation.Horizontal
        };
        Grid.SetRow(expandStack, 0);
        expandStack.Children.Add(expandGrid);

        // Empty filler in the star row; it takes up the leftover height, which pushes the back
        // button in the Auto row to the bottom of the strip.
        var spacer = new Grid();
        Grid.SetRow(spacer, 1);

        var backGrid = new Grid
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            ColumnDefinitions = ForPlatform(Columns(44d), (DevicePlatform.MacCatalyst, Columns(58d))),
            RowSpacing = 32,
            ColumnSpacing = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        backGrid.Children.Add(CreateBackIcon());

        var backButton = CreatePanelButton("NavigateBackCommand");
        // The width equals the button height, so the collapsed back button is square, for example
        // 50 x 50 on Android.
        backButton.WidthRequest = PanelButtonHeight();
        backButton.Content = backGrid;
        Grid.SetRow(backButton, 2);

        var content = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(76)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 0,
            Padding = new Thickness(16, 16, 16, 16),
            Margin = new Thickness(0)
        };
        content.Children.Add(expandStack);
        content.Children.Add(spacer);
        content.Children.Add(backButton);

        var frame = new Frame
        {
            HasShadow = false,
            IsClippedToBounds = true,
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            WidthRequest = ForPlatform(76d, (DevicePlatform.MacCatalyst, 96d)),
            CornerRadius = 0,
            HorizontalOptions = LayoutOptions.Start,
            Content = content
        };
        Grid.SetRow(frame, 0);
        // Inverts IsMenuExpanded through the InvertBool converter taken from application
        // resources. The expanded panel binds the same property without a converter.
        frame.SetBinding(IsVisibleProperty, new Binding("IsMenuExpanded", BindingMode.TwoWay, GetApplicationConverter("InvertBool")));
        frame.SetDynamicResource(BackgroundColorProperty, "EmbroideryPanelColor");
        return frame;
    }

    /// <summary>
    /// Lays out the open panel in rows of 76, star and Auto, the same as the collapsed strip. The
    /// rows hold a header with the translated heading and a collapse chevron, then a scrollable
    /// node tree, then a footer with a divider, a browse button and a back button with text.
    /// </summary>
    private Border CreateExpandedPanel()
    {
        var heading = new Label
        {
            VerticalTextAlignment = TextAlignment.Center,
            StyleClass = new[] { "LabelPanelHeading" },
            HorizontalOptions = LayoutOptions.Fill,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(0),
            AutomationId = "automation_OpenFromVault_Label" + AutomationSuffix
        };
        Grid.SetColumn(heading, 0);
        heading.SetDynamicResource(Label.TextColorProperty, "EmbroideryHighlightColor");
        // The text is resolved once, here, and assigned as a plain value rather than through a
        // binding.
        SetTranslatedText(heading, LanguageKeys.common_btn_open_from_vault);

        var chevronLeft = new Label
        {
            VerticalOptions = LayoutOptions.Start,
            StyleClass = new[] { "LabelPanelIconT1" },
            Margin = ForPlatform(new Thickness(0), (DevicePlatform.iOS, new Thickness(-10, 0, 0, 0))),
            Text = FontIcons.Chevron_left,
            AutomationId = "automation_Chevron_left_Label" + AutomationSuffix
        };
        chevronLeft.SetDynamicResource(Label.TextColorProperty, "EmbroideryHighlightColor");
        chevronLeft.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        Grid.SetRow(chevronLeft, 0);
        Grid.SetColumn(chevronLeft, 0);

        // On WinUI the chevron grid fills its 3* column, and on iOS, Android and MacCatalyst it
        // sits at the end of its column. Any other platform gets default(LayoutOptions), which is
        // Start without expanding.
        var collapseGrid = new Grid
        {
            HorizontalOptions = ForPlatform(default(LayoutOptions),
                (DevicePlatform.WinUI, LayoutOptions.Fill),
                (DevicePlatform.iOS, LayoutOptions.End),
                (DevicePlatform.Android, LayoutOptions.End),
                (DevicePlatform.MacCatalyst, LayoutOptions.End))
        };
        Grid.SetColumn(collapseGrid, 1);
        collapseGrid.GestureRecognizers.Add(CreateTap("CollapseFlyoutCommand"));
        collapseGrid.Children.Add(chevronLeft);

        var headerGrid = new Grid
        {
            ColumnDefinitions = ForPlatform(Columns(GridLength.Star, GridLength.Auto),
                (DevicePlatform.Android, Columns(240d, GridLength.Auto)),
                (DevicePlatform.WinUI, Columns(new GridLength(7, GridUnitType.Star), new GridLength(3, GridUnitType.Star)))),
            WidthRequest = ForPlatform(304d, (DevicePlatform.MacCatalyst, 390d), (DevicePlatform.iOS, 260d)),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = ForPlatform(new Thickness(0), (DevicePlatform.Android, new Thickness(16, 0, 0, 0)))
        };
        headerGrid.Children.Add(heading);
        headerGrid.Children.Add(collapseGrid);

        var headerFrame = new Frame
        {
            CornerRadius = 12,
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            HasShadow = false,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            AutomationId = "automation_Frame_Frame" + AutomationSuffix,
            Content = headerGrid
        };
        Grid.SetRow(headerFrame, 0);
        Grid.SetColumn(headerFrame, 0);
        headerFrame.GestureRecognizers.Add(new TapGestureRecognizer());

        var headerRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Star)),
            VerticalOptions = LayoutOptions.Start
        };
        Grid.SetRow(headerRow, 0);
        headerRow.Children.Add(headerFrame);

        var nodeView = new VaultPanelNodeView();
        // The node tree takes its items from AlbumWithTagsList on the inherited BindingContext.
        nodeView.SetBinding(VaultPanelNodeView.DataSourceProperty, "AlbumWithTagsList");

        // Scrolls in both directions, so a tree wider than the panel can be scrolled sideways as
        // well as down.
        var scrollView = new ScrollView
        {
            Orientation = ScrollOrientation.Both,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            AutomationId = "automation_ScrollView_ScrollView" + AutomationSuffix,
            Content = nodeView
        };
        Grid.SetRow(scrollView, 1);

        // Sits in row 0 of the footer, the star row, with End alignment, so the line rests
        // directly above the browse button.
        var divider = new BoxView
        {
            HeightRequest = 2,
            VerticalOptions = LayoutOptions.End,
            StyleClass = new[] { "PanelDivider" },
            AutomationId = "automation_BoxView_BoxView" + AutomationSuffix
        };
        Grid.SetRow(divider, 0);

        // The width matches the first column of the browse grid (44, or 58 on MacCatalyst), and
        // the per-platform margins nudge the glyph within it.
        var browseIcon = new Label
        {
            Margin = ForPlatform(new Thickness(0, 0, 0, -1),
                (DevicePlatform.WinUI, new Thickness(-4, -2, 0, 0)),
                (DevicePlatform.Android, new Thickness(0, 0, 0, 0)),
                (DevicePlatform.iOS, new Thickness(-2, 0, 0, 0))),
            Padding = new Thickness(0),
            Text = FontIcons.Load_vault,
            VerticalOptions = LayoutOptions.Center,
            StyleClass = new[] { "LabelTitleT3" },
            WidthRequest = ForPlatform(44d, (DevicePlatform.MacCatalyst, 58d)),
            AutomationId = "automation_Load_vault_Label" + AutomationSuffix
        };
        Grid.SetColumn(browseIcon, 0);
        browseIcon.SetDynamicResource(BackgroundColorProperty, "PanelButtonBackground");
        browseIcon.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        browseIcon.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

        var browseText = new Label
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Start,
            StyleClass = new[] { "LabelBody2" },
            AutomationId = "automation_Browse_vault_Label" + AutomationSuffix
        };
        Grid.SetColumn(browseText, 1);
        SetTranslatedText(browseText, LanguageKeys.browse_vault);
        browseText.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        browseText.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

        var browseGrid = new Grid
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            ColumnSpacing = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            ColumnDefinitions = ForPlatform(Columns(44d, GridLength.Star), (DevicePlatform.MacCatalyst, Columns(58d, GridLength.Star)))
        };
        browseGrid.Children.Add(browseIcon);
        browseGrid.Children.Add(browseText);

        var browseButton = CreatePanelButton("BrowseToVaultCommand");
        browseButton.Content = browseGrid;
        Grid.SetRow(browseButton, 1);

        var backText = new Label
        {
            Margin = new Thickness(8, 0, 0, 0),
            VerticalTextAlignment = TextAlignment.Center,
            StyleClass = new[] { "LabelBody2" },
            AutomationId = "automation_TextForBack_Label" + AutomationSuffix
        };
        Grid.SetColumn(backText, 1);
        // The back label's text and the back icon's glyph come from TextForBack and IconForBack,
        // so the BindingContext decides how the back action appears.
        backText.SetBinding(Label.TextProperty, "TextForBack");
        backText.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        backText.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);

        var backGrid = new Grid
        {
            Margin = new Thickness(0),
            Padding = new Thickness(0),
            ColumnDefinitions = ForPlatform(Columns(44d, GridLength.Star), (DevicePlatform.MacCatalyst, Columns(58d, GridLength.Star))),
            RowSpacing = 32,
            ColumnSpacing = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        backGrid.Children.Add(CreateBackIcon());
        backGrid.Children.Add(backText);

        var backButton = CreatePanelButton("NavigateBackCommand");
        backButton.Content = backGrid;
        Grid.SetRow(backButton, 2);

        // Stacks the divider (star row), the browse button and the back button with 24 between
        // rows.
        var footer = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 24,
            Margin = new Thickness(0),
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(footer, 2);
        footer.Children.Add(divider);
        footer.Children.Add(browseButton);
        footer.Children.Add(backButton);

        var content = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(new GridLength(76)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            RowSpacing = 0,
            Padding = ForPlatform(new Thickness(12, 16, 16, 16),
                (DevicePlatform.WinUI, new Thickness(16, 16, 16, 16)),
                (DevicePlatform.MacCatalyst, new Thickness(18, 16, 16, 16)),
                (DevicePlatform.iOS, new Thickness(15, 16, 16, 16))),
            Margin = new Thickness(0),
            HorizontalOptions = LayoutOptions.StartAndExpand
        };
        content.Children.Add(headerRow);
        content.Children.Add(scrollView);
        content.Children.Add(footer);

        var panel = new Border
        {
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            WidthRequest = ForPlatform(292d, (DevicePlatform.MacCatalyst, 372d)),
            HorizontalOptions = LayoutOptions.Start,
            Content = content
        };
        Grid.SetRow(panel, 0);
        panel.SetBinding(IsVisibleProperty, new Binding("IsMenuExpanded", BindingMode.TwoWay));
        panel.SetDynamicResource(BackgroundColorProperty, "EmbroideryPanelColor");
        return panel;
    }

    /// <summary>
    /// Used by both back buttons. Each call builds a new label, because a view can have only one
    /// parent. The glyph comes from IconForBack on the BindingContext the label inherits.
    /// </summary>
    private static Label CreateBackIcon()
    {
        var icon = new Label
        {
            Margin = ForPlatform(new Thickness(1),
                (DevicePlatform.MacCatalyst, new Thickness(-3, 0, 0, 0)),
                (DevicePlatform.WinUI, new Thickness(-4, -2, 0, 0)),
                (DevicePlatform.Android, new Thickness(0, 0, 0, 0)),
                (DevicePlatform.iOS, new Thickness(-2, 0, 0, 0))),
            Padding = new Thickness(0),
            StyleClass = new[] { "LabelPanelIconT1" },
            WidthRequest = ForPlatform(44d, (DevicePlatform.MacCatalyst, 58d)),
            AutomationId = "automation_IconForBack_Label" + AutomationSuffix
        };
        Grid.SetColumn(icon, 0);
        icon.SetDynamicResource(BackgroundColorProperty, "PanelButtonBackground");
        icon.SetBinding(Label.TextProperty, "IconForBack");
        icon.SetValue(CursorBehavior.CursorProperty, CursorIcon.Hand);
        icon.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");
        return icon;
    }

    /// <summary>
    /// Builds a Border with rounded corners of 12 and a stroke of 2, whose tap runs the command
    /// found at commandPath. Callers set its Content and row afterwards.
    /// </summary>
    private static Border CreatePanelButton(string commandPath)
    {
        var button = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12, 12, 12, 12) },
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            HeightRequest = PanelButtonHeight(),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            StrokeThickness = 2,
            AutomationId = "automation_FrameWithBorderWidth_Frame" + AutomationSuffix
        };
        button.SetDynamicResource(BackgroundColorProperty, "PanelButtonBackground");
        button.SetDynamicResource(Border.StrokeProperty, "PanelButtonBorder");
        button.GestureRecognizers.Add(CreateTap(commandPath));
        return button;
    }

    /// <summary>
    /// Returns 44 by default, 58 on MacCatalyst and 50 on Android. It is also used as the width of
    /// the collapsed back button.
    /// </summary>
    private static double PanelButtonHeight() =>
        ForPlatform(44d, (DevicePlatform.MacCatalyst, 58d), (DevicePlatform.Android, 50d));

    /// <summary>
    /// The command is bound by path name rather than passed in as an object, so it resolves against
    /// whatever BindingContext the owning view passes down.
    /// </summary>
    private static TapGestureRecognizer CreateTap(string commandPath)
    {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        return tap;
    }

    private static void SetTranslatedText(Label label, LanguageKeys key)
    {
        // Calls the I18n markup extension directly, outside XAML, with no service provider.
        // Whatever it returns becomes the label's text.
        var text = ((IMarkupExtension)new I18n { Name = key }).ProvideValue(null);
        label.SetValue(Label.TextProperty, text);
    }

    /// <summary>
    /// Returns null when there is no current Application, when the key is missing, or when the
    /// resource is not an IValueConverter.
    /// </summary>
    private static IValueConverter GetApplicationConverter(string key)
    {
        object converter = null;
        Application.Current?.Resources.TryGetValue(key, out converter);
        return converter as IValueConverter;
    }

    /// <summary>
    /// Creates one column per width, in order. A double converts implicitly to an absolute
    /// GridLength, so Columns(44d, GridLength.Star) gives a 44-unit column followed by a star
    /// column that takes the rest.
    /// </summary>
    private static ColumnDefinitionCollection Columns(params GridLength[] widths) =>
        new ColumnDefinitionCollection(widths.Select(width => new ColumnDefinition(width)).ToArray());

    /// <summary>
    /// Checks the pairs in order and returns the value of the first one matching
    /// DeviceInfo.Platform. If nothing matches, or no pairs are given, it returns the default. For
    /// example, ForPlatform(76d, (MacCatalyst, 96d)) yields 96 on MacCatalyst and 76 on WinUI, iOS
    /// or Android.
    /// </summary>
    private static T ForPlatform<T>(T defaultValue, params (DevicePlatform Platform, T Value)[] platformValues)
    {
        foreach (var (platform, value) in platformValues)
        {
            if (DeviceInfo.Platform == platform)
            {
                return value;
            }
        }

        return defaultValue;
    }
}
