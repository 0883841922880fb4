namespace quasaBex.App.Shared.Views.Controls.BottomSheet;

/// <summary>
/// A sheet that slides up from the bottom over a dimmed modal page (BottomSheetOverlay). Tapping
/// the dimmed area or the back button dismisses it.
/// </summary>
public class CustomBottomSheet : ContentView
{
    /// <summary>
    /// Body replaces Content, so any Content set elsewhere is overwritten by the next Body change.
    /// </summary>
    public static readonly BindableProperty BodyProperty = BindableProperty.Create(nameof(Body), typeof(View), typeof(CustomBottomSheet),
        propertyChanged: (b, o, n) => ((CustomBottomSheet)b).Content = (View)n);

    private BottomSheetOverlay _overlay;

    public CustomBottomSheet()
    {
        VerticalOptions = LayoutOptions.End;
    }

    public View Body { get => (View)GetValue(BodyProperty); set => SetValue(BodyProperty, value); }

    public async Task ShowWithOverlayAsync()
    {
        _overlay = new BottomSheetOverlay(this);
        _overlay.OnOverlayTapped += async (s, e) => await DismissAndHideOverlayAsync();
        // Both children share the Grid's single cell, and the sheet, added last, draws over the
        // dimmed content.
        _overlay.Content = new Grid { _overlay.Content, this };
        await Application.Current.MainPage.Navigation.PushModalAsync(_overlay, false);
        // Before the first layout, Height is not yet positive, so the slide starts 600 below its
        // place. It then moves up over 250 ms.
        TranslationY = Height > 0 ? Height : 600;
        await this.TranslateTo(0, 0, 250, Easing.CubicOut);
    }

    public async Task DismissAsync(bool animated)
    {
        if (_overlay == null)
            return;
        // _overlay is cleared before any await, so a second dismiss, such as a tap during the
        // slide-out, returns early instead of popping twice.
        var overlay = _overlay;
        _overlay = null;
        if (animated)
            await this.TranslateTo(0, Height > 0 ? Height : 600, 200, Easing.CubicIn);
        await overlay.Navigation.PopModalAsync(false);
    }

    public Task DismissAndHideOverlayAsync() => DismissAsync(true);
}
