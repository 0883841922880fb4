/*
 * Shows a message in a styled modal page, animates it in, holds it, then animates it out and pops
 * itself from the main page's modal stack. The constructor sets the text and picks the icon and
 * styles, and OnAppearing runs the show-and-dismiss sequence. On WinUI, the string messages
 * "AppResumed" and "AppOnSleep" from the weak-reference messenger update the shared flags, so a
 * sleep or resume skips the timed dismissal and CloseToast closes the page instead. The messenger
 * registration lasts from OnAppearing to OnDisappearing.
 */
using CommunityToolkit.Mvvm.Messaging;
using quasaBex.App.Shared.Models;
namespace quasaBex.App.Shared.Views.Toast;

public partial class ToastMessage : ContentPage
{
	/// <summary>
	/// If IsPaused or IsResumed is true on WinUI, OnAppearing skips its timed pop. ToastClosed is
	/// set when a dismissal starts.
	/// </summary>
	public bool IsPaused = false, ToastClosed = false,IsResumed=false;
	private readonly object _toastMessageToken = new object();
    /// <summary>
    /// Set false on sleep and true on resume, on WinUI only. CloseToast pops the page only while
    /// this is true.
    /// </summary>
    public bool IsInForground = true;
    public ToastMessage(string message,ToastType type = ToastType.Info)
	{
		InitializeComponent();
		ToastLabel.Text = message;
		SetToastType(type);
    }
    
    private void RegisterAppForOnResumeOnpauseEvents()
    {
        try
        {
            // The handler receives every string message sent to this recipient. Messages other
            // than the two cases are ignored.
            WeakReferenceMessenger.Default.Register<string>(this, async (recipient, message) =>
            {
                switch (message)
                {
                    case "AppResumed":
                        await Task.Delay(500);
                        // Other platforms ignore both messages, so their toast always closes on
                        // the timer.
                        if (DeviceInfo.Platform == DevicePlatform.WinUI)
                        {
                            IsInForground = true;
                            IsResumed = true;
                            CloseToast();
                        }
                        break;
                    case "AppOnSleep":
                        if (DeviceInfo.Platform == DevicePlatform.WinUI)
                        {
                            IsInForground = false;
                            IsPaused = true;
                        }
                        break;
                }

            });
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// Any type not listed, including values outside these cases, gets the default icon and the
    /// success styles.
    /// </summary>
    private void SetToastType(ToastType type)
	{
		switch (type)
		{
			
			case ToastType.Error:
				Icon.Text = FontIcons.Stop_24;
				ToastBorder.Style=(Style)Application.Current.Resources["ToastErrorStyle"];
				ToastLabel.Style = (Style)Application.Current.Resources["ToastErrorLabelStyle"];
				Icon.Style = (Style)Application.Current.Resources["ToastErrorLabelStyle"];
				break;
			case ToastType.Info:
				Icon.Text = FontIcons.Info_32;
				ToastBorder.Style = (Style)Application.Current.Resources["ToastGeneralStyle"];
				ToastLabel.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
				Icon.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
				break;
			case ToastType.Copy:
				Icon.Text = FontIcons.Copy;
				ToastBorder.Style = (Style)Application.Current.Resources["ToastGeneralStyle"];
				ToastLabel.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
				Icon.Style = (Style)Application.Current.Resources["ToastNormalLabelStyle"];
				break;
			case ToastType.Warning:
				Icon.Text = FontIcons.Atention_alert_24;
				ToastBorder.Style = (Style)Application.Current.Resources["ToastWarningStyle"];
				ToastLabel.Style = (Style)Application.Current.Resources["ToastWarningLabelStyle"];
				Icon.Style = (Style)Application.Current.Resources["ToastWarningLabelStyle"];
				break;
			default:
				Icon.Text = FontIcons.Apply_64;
				ToastBorder.Style = (Style)Application.Current.Resources["ToastSuccessStyle"];
				ToastLabel.Style = (Style)Application.Current.Resources["ToastSuccessLabelStyle"];
				Icon.Style = (Style)Application.Current.Resources["ToastSuccessLabelStyle"];
				break;
		}
	}
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        RegisterAppForOnResumeOnpauseEvents();
        await ToastBorder.FadeTo(1, 250);
        await ToastBorder.TranslateTo(0.0, 0.0, 250, Easing.CubicOut);
        // With two 250 ms animations before it, the dismissal check runs about 2 seconds after the
        // page appears.
        await Task.Delay(1500);
        // On WinUI, a sleep or resume during the hold leaves closing to CloseToast.
        if(DeviceInfo.Platform != DevicePlatform.WinUI || (!IsPaused && !IsResumed))
        {
            await ToastBorder.FadeTo(0.0, 250);
            await ToastBorder.TranslateTo(0, 40, 250, Easing.CubicIn);
            ToastClosed = true;
            await MainThread.InvokeOnMainThreadAsync(async () => await Application.Current.MainPage.Navigation.PopModalAsync());
        }
    }
    protected override void OnSizeAllocated(double width, double height)
    {
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            // On phones this leaves 16 units on each side, so a width of 390 gives 358.
            ToastBorder.WidthRequest = width - 32;
        }
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Stops resume and sleep messages from reaching a page that has closed.
        WeakReferenceMessenger.Default.Unregister<string>(this);
    }
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
    }

    /// <summary>
    /// Sets IsPaused and ToastClosed before its own delay, so a timed check in OnAppearing that has
    /// not run yet skips its pop. From the resume message, the two 500 ms waits and the two
    /// animations add up to about 1.5 seconds before the pop.
    /// </summary>
    private async void CloseToast()
    {
        IsPaused = true;
        ToastClosed = true;
        await Task.Delay(500);
        await ToastBorder.FadeTo(0.0, 250);
        await ToastBorder.TranslateTo(0, 40, 250, Easing.CubicIn);
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (IsInForground) {
                    await Application.Current.MainPage.Navigation.PopModalAsync(); 
                }
                else
                {
                    // In the background the page stays on the modal stack, and ToastClosed returns
                    // to false.
                    ToastClosed = false;
                }
            });
    }
}
