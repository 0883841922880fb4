/*
 * Shows a full-page media player for a URI or an embedded resource, with bindable flags that
 * control the close button and the playback controls. The page binds to itself. Showing it resets
 * the device orientation, and leaving it locks portrait. The back button and the close button both
 * stop playback, go up one navigation level through Shell, and then raise MediaViewExited.
 */
using CommunityToolkit.Maui.Views;
using quasaBex.SewingAssistant.Services;

namespace quasaBex.SewingAssistant.Views;

public partial class MediaView : ContentPage
{
    #region BindableProperties

    /// <summary>
    /// Set once from the constructor's isCloseVisible argument and read by the markup's bindings.
    /// </summary>
    public static readonly BindableProperty IsButtonVisibleProperty =
           BindableProperty.Create(nameof(IsButtonVisible), typeof(bool), typeof(MediaView), null, BindingMode.OneWay);

    public static readonly BindableProperty ShouldShowPlayBackControlsProperty =
         BindableProperty.Create(nameof(ShouldShowPlayBack), typeof(bool), typeof(MediaView), null, BindingMode.OneWay);
    #endregion
    #region Properties

    public bool IsButtonVisible
    {
        get => (bool)GetValue(IsButtonVisibleProperty);
        set => SetValue(IsButtonVisibleProperty, value);
    }

    public bool ShouldShowPlayBack
    {
        get => (bool)GetValue(ShouldShowPlayBackControlsProperty);
        set => SetValue(ShouldShowPlayBackControlsProperty, value);
    }

    public event EventHandler<EventArgs> MediaViewExited;
    #endregion
    #region Ctor
    public MediaView(string source, bool isUrl, bool isCloseVisible, bool shouldShowPlay = true)
    {
        InitializeComponent();
        IsButtonVisible = isCloseVisible;
        ShouldShowPlayBack = shouldShowPlay;

        // When isUrl is true, source is treated as a URI; when false, as an embedded resource
        // name.
        mediaElement.Source = isUrl ? MediaSource.FromUri(source) : MediaSource.FromResource(source);

        // When shouldShowPlay is true, the element keeps its own controls setting.
        if (!shouldShowPlay)
        {
            mediaElement.ShouldShowPlaybackControls = false;
        }

        // Makes the page its own binding source, so bindings resolve to IsButtonVisible and
        // ShouldShowPlayBack.
        BindingContext = this;
    }
    #endregion
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Each handler creates a new orientation service instead of keeping one on the page.
        var service = new MauiDeviceOrientationService();
        service.ResetOrientation();
        Loaded += MediaView_Loaded;
    }
    private void MediaView_Loaded(object sender, EventArgs e) { }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        var service = new MauiDeviceOrientationService();
        service.SetOrientationPortrait();
        Loaded -= MediaView_Loaded;
    }
    protected override bool OnBackButtonPressed()
    {
        var service = new MauiDeviceOrientationService();
        service.SetOrientationPortrait();
        mediaElement.Stop();
        Shell.Current.GoToAsync("..");
        this.MediaViewExited?.Invoke(this, EventArgs.Empty);
        // Returning true marks the back press as handled, so this exit path replaces the default
        // back navigation.
        return true;
    }
    async void ImageButton_Clicked(object sender, EventArgs e)
    {
        var service = new MauiDeviceOrientationService();
        service.SetOrientationPortrait();
        mediaElement.Stop();

        // Waits half a second after stopping playback before navigating away.
        await Task.Delay(500);
        await Shell.Current.GoToAsync("..");
        this.MediaViewExited?.Invoke(this, EventArgs.Empty);
    }
}
