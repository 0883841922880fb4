/*
 * Builds a colour picker popup entirely in code: a palette list, a row of recent colours, an apply
 * button and an optional cancel glyph, styled from local and then application resources and
 * re-keyed when the app theme changes. ShowAsync places the view inside a Mopups popup page and
 * awaits the first ColorPickerResult message. Cancel sends such a message with Cancel mode and
 * pops the page. Apply runs the view model's command and then raises DismissColorPickerEvent.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Microsoft.Maui.Controls.Shapes;
using quasaBex.App.Shared.ViewModels.ColorPicker;
using quasaBex.App.Shared.Models;

namespace quasaBex.App.Shared.Views.Controls;

using CommunityToolkit.Mvvm.Messaging;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ColorPickerLayout : ContentView
{
    /// <summary>
    /// Set by ShowAsync and cleared when it finishes; OnColorPicked calls it only while
    /// ShowCancelButton is true.
    /// </summary>
    private Action<ColorPickerResult>? _onColorPicked;

    /// <summary>
    /// Points at this control so the cancel glyph's visibility can bind to ShowCancelButton
    /// regardless of BindingContext.
    /// </summary>
    private ColorPickerLayout Root;

    /// <summary>
    /// Defaults to true, so the cancel glyph shows and picks go to the callback unless a host turns
    /// it off.
    /// </summary>
    public static readonly BindableProperty ShowCancelButtonProperty =
        BindableProperty.Create(nameof(ShowCancelButton), typeof(bool), typeof(ColorPickerLayout), true);

    public bool ShowCancelButton
    {
        get => (bool)GetValue(ShowCancelButtonProperty);
        set => SetValue(ShowCancelButtonProperty, value);
    }

    /// <summary>
    /// Raised after Apply; the hosting dialog or bottom sheet closes itself.
    /// </summary>
    public event EventHandler DismissColorPickerEvent;

    private ColorPickerViewModel ViewModel => BindingContext as ColorPickerViewModel;

    private object CreateColorPatchRowTemplate() => new PatchRowTemplate().LoadDataTemplate();

    private object CreateRecentColorTemplate() => new PatchItemTemplate().LoadDataTemplate();
    private CollectionView CollectionView;

    public ColorPickerLayout()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Grid rows 0 to 6 hold the cancel glyph, title, palette, a one-unit separator row, recents
    /// label, recent colours and apply button.
    /// </summary>
    [MemberNotNull(nameof(Root), nameof(CollectionView))]
    private void InitializeComponent()
    {
        Root = this;

        var resources = new ResourceDictionary();
        Resources = resources;

        var pickerTitleTextStyle = new Style(typeof(Label));
        pickerTitleTextStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "PoppinsLatinSemiBold" });
        pickerTitleTextStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = FindStaticResource("XS") });
        resources.Add("PickerTitleTextStyle", pickerTitleTextStyle);

        var labelStyle = new Style(typeof(Label));
        labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
        resources.Add(labelStyle);

        var applyButtonStyle = new Style(typeof(Button));
        applyButtonStyle.Setters.Add(new Setter { Property = Button.CornerRadiusProperty, Value = 8 });
        applyButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 48d });
        applyButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "PoppinsSemiBold" });
        applyButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = FindStaticResource("XS") });
        applyButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindStaticResource("LightBackgroundColor") });
        resources.Add("ApplyButtonStyle", applyButtonStyle);

        var isPhone = DeviceInfo.Idiom == DeviceIdiom.Phone;

        var popupBorder = new Border
        {
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(isPhone ? 0 : 8) },
            WidthRequest = 360,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Shadow = new Shadow
            {
                Brush = Brush.Black,
                Opacity = isPhone ? 0.0f : 0.3f,
                Radius = 8,
                Offset = new Point(0, 5)
            }
        };
        SetAppThemeDynamicResource(popupBorder, VisualElement.BackgroundColorProperty, "LightGreyPopupBackgroundColor", "DarkPageBackgroundColor");

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(new GridLength(1)),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };

        var cancelBorder = new Border
        {
            WidthRequest = 20,
            HeightRequest = 20,
            HorizontalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 20, 20, 0),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) }
        };
        cancelBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowCancelButton", source: Root));
        SetAppThemeDynamicResource(cancelBorder, VisualElement.BackgroundColorProperty, "LightGreyBackgroundColor", "DarkGreyBackgroundColor");

        var cancelLabel = new Label
        {
            FontSize = (double)FindStaticResource("XS")!,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            FontFamily = (string)FindStaticResource("FontIcons")!,
            Text = FontIcons.Cancel_32
        };
        SetAppThemeDynamicResource(cancelLabel, Label.TextColorProperty, "LightAccentTextColor", "DarkGreyButtonColor");

        var cancelTapGesture = new TapGestureRecognizer();
        cancelTapGesture.Tapped += CancelButton_Tapped;
        cancelLabel.GestureRecognizers.Add(cancelTapGesture);

        cancelBorder.Content = cancelLabel;
        grid.Children.Add(cancelBorder);

        var titleLabel = new Label
        {
            Margin = new Thickness(36, 0, 0, 0),
            Style = pickerTitleTextStyle
        };
        Grid.SetRow(titleLabel, 1);
        titleLabel.SetBinding(Label.TextProperty, nameof(ColorPickerViewModel.TitleText));
        titleLabel.SetAppThemeColor(Label.TextColorProperty, (Color)FindStaticResource("TextColorLight")!, (Color)FindStaticResource("TextColorDark")!);
        grid.Children.Add(titleLabel);

        var paletteBorder = new Border
        {
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(4) },
            Margin = new Thickness(36, 24, 36, 24)
        };
        Grid.SetRow(paletteBorder, 2);

        var colorPaletteView = new CollectionView
        {
            ItemsLayout = LinearItemsLayout.Vertical,
            HeightRequest = 240,
            WidthRequest = 288,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
            ItemTemplate = new DataTemplate(CreateColorPatchRowTemplate)
        };
        colorPaletteView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ColorPickerViewModel.ColorPalette));
        CollectionView = colorPaletteView;

        paletteBorder.Content = colorPaletteView;
        grid.Children.Add(paletteBorder);

        var separator = new BoxView
        {
            HorizontalOptions = LayoutOptions.Fill,
            HeightRequest = 1,
            Margin = new Thickness(20, 0, 20, 0)
        };
        Grid.SetRow(separator, 3);
        SetAppThemeDynamicResource(separator, BoxView.ColorProperty, "Gray100", "DarkGreySeparatorColor");
        grid.Children.Add(separator);

        var recentsLabel = new Label
        {
            Margin = new Thickness(36, 20, 0, 16),
            Style = (Style)FindStaticResource("LabelXSSemiBoldStyle")!,
            FontSize = (double)FindStaticResource("XXS")!
        };
        Grid.SetRow(recentsLabel, 4);
        recentsLabel.SetBinding(Label.TextProperty, nameof(ColorPickerViewModel.RecentsText));
        grid.Children.Add(recentsLabel);

        var recentColorsLayout = new HorizontalStackLayout
        {
            Margin = new Thickness(36, 8, 36, 0),
            HorizontalOptions = LayoutOptions.Center,
            Spacing = 9,
            HeightRequest = 24,
            WidthRequest = 288
        };
        Grid.SetRow(recentColorsLayout, 5);
        recentColorsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(ColorPickerViewModel.RecentColors));
        BindableLayout.SetItemTemplate(recentColorsLayout, new DataTemplate(CreateRecentColorTemplate));
        grid.Children.Add(recentColorsLayout);

        var applyButton = new Button
        {
            Margin = new Thickness(36),
            Style = applyButtonStyle
        };
        Grid.SetRow(applyButton, 6);
        applyButton.SetBinding(Button.TextProperty, nameof(ColorPickerViewModel.ApplyButtonText));
        applyButton.SetAppThemeColor(VisualElement.BackgroundColorProperty, (Color)FindStaticResource("LightAccentColor")!, (Color)FindStaticResource("LightPrimaryColor")!);
        applyButton.Clicked += ApplyButton_Clicked;
        grid.Children.Add(applyButton);

        popupBorder.Content = grid;
        Content = popupBorder;
    }

    /// <summary>
    /// Looks in this control's own dictionary first, then the application's, and returns null if
    /// neither has the key; callers cast the result directly, so the key must exist.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Uses a dynamic resource rather than a fixed colour, so edits to the chosen resource also
    /// reach the target; the key is picked again on every theme change.
    /// </summary>
    private static void SetAppThemeDynamicResource(Element target, BindableProperty property, string lightKey, string darkKey)
    {
        void Apply()
        {
            // With no current Application, the light key is used.
            var key = Application.Current?.RequestedTheme == AppTheme.Dark ? darkKey : lightKey;
            target.SetDynamicResource(property, key);
        }

        Apply();

        if (Application.Current != null)
        {
            Application.Current.RequestedThemeChanged += (sender, e) => Apply();
        }
    }

    /// <summary>
    /// Handles the picking of a color. When the cancel button is shown, the result is passed to the registered callback.
    /// Otherwise, the picked color is applied directly.
    /// </summary>
    /// <param name="colorPatch">The color patch that was picked.</param>
    private void OnColorPicked(ColorPatch colorPatch)
    {
        // A patch without a PickMode is treated as Normal.
        var mode = colorPatch.PickMode ?? ColorPickMode.Normal;

        // In this mode the view model is not updated; the result goes only to the ShowAsync
        // callback.
        if (ShowCancelButton)
        {
            var result = new ColorPickerResult
            {
                ColorPatch = colorPatch,
                Mode = mode
            };

            _onColorPicked?.Invoke(result);
            return;
        }

        ApplyColorPatch(colorPatch, mode);
    }

    private void ApplyColorPatch(ColorPatch colorPatch, ColorPickMode mode)
    {
        // Fully transparent black (all channels zero) marks an empty recent cell and is not
        // selected. The chosen patch is handed to the caller by Apply.
        Color color = colorPatch.Color;
        if (color is not { Red: 0, Green: 0, Blue: 0, Alpha: 0 })
        {
            // The second argument tells the view model whether the patch is already among the
            // recent colours.
            ViewModel?.ColorPatchSelected(colorPatch, ViewModel.RecentColors.Contains(colorPatch));
        }
    }

    /// <summary>
    /// Cancels the color picker dialog, popping the current page from the Mopups navigation stack.
    /// </summary>
    public void CancelButton_Tapped(object sender, EventArgs e)
    {
        // The message is sent before the pop, so a pending ShowAsync completes with a Cancel
        // result whose ColorPatch is unset.
        Dispatcher.Dispatch(() =>
        {
            WeakReferenceMessenger.Default.Send(new ColorPickerResult { Mode = ColorPickMode.Cancel });
            Mopups.Services.MopupService.Instance.PopAsync();
        });
    }

    /// <summary>
    /// Hands the selected colour to the caller through the view model, then asks the host to close.
    /// </summary>
    public void ApplyButton_Clicked(object sender, EventArgs e)
    {
        ViewModel?.ApplyCommand.Execute(null);
        DismissColorPickerEvent?.Invoke(this, EventArgs.Empty);
    }

    public async Task<ColorPickerResult?> ShowAsync(Action<ColorPickerResult>? onColorPicked = null)
    {
        // Continuations run asynchronously, so the awaiting caller does not resume inline inside
        // the messenger's Send.
        var tcs = new TaskCompletionSource<ColorPickerResult?>(TaskCreationOptions.RunContinuationsAsynchronously);

        MessageHandler<object, ColorPickerResult> handler = (recipient, args) =>
        {
            tcs.TrySetResult(args);
        };

        // The messenger allows one registration per message type for each recipient, so this
        // instance supports one ShowAsync at a time.
        WeakReferenceMessenger.Default.Register<ColorPickerResult>(this, handler);

        _onColorPicked = onColorPicked;
        // PushAsync is not awaited; completion comes only from the message handler.
        Mopups.Services.MopupService.Instance.PushAsync(new Mopups.Pages.PopupPage { Content = this });

        try
        {
            return await tcs.Task;
        }
        finally
        {
            // Unregistering ends delivery to the completed source, and the callback is dropped so
            // later picks do not reach it.
            WeakReferenceMessenger.Default.Unregister<ColorPickerResult>(this);
            _onColorPicked = null;
        }
    }
}
