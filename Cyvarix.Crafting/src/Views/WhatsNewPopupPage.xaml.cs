#if ANDROID
using Android.Graphics.Drawables;
#endif
using Cyvarix.Crafting.ViewModels;
using quasaBex.App.Shared.Utility;
using Plugin.Maui.AppRating.Helpers;
using AnimationUtilities = quasaBex.App.Shared.Utility.AnimationUtilities;
using Color = Microsoft.Maui.Graphics.Color;
namespace Cyvarix.Crafting.Views;

public partial class WhatsNewPopupPage : ContentPage
{
    private readonly WhatsNewViewModel _whatsNewViewModel;

    public WhatsNewPopupPage(WhatsNewViewModel whatsNewViewModel)
    {
        InitializeComponent();
        _whatsNewViewModel = whatsNewViewModel;
        this.BindingContext = whatsNewViewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await _whatsNewViewModel.InitializeAsync();
    }

    private void SetScrollbarThumbColour()
    {
#if ANDROID
        var view = whatsNewScrollView?.Handler?.PlatformView as Android.Widget.ScrollView;

        if (view == null)
            return;

        var drawable = new ColorDrawable(Color.FromArgb(PickerColours.Orange.ToHex()).ToPlatform());

        view.VerticalScrollbarThumbDrawable = drawable;
#endif
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
    }

    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        FadeOutPopup();
    }

    private void FadeOutPopup()
    {
        if (DisplayUtility.ViewportSize != ViewportSize.Compact)
            AnimationUtilities.FadeOut(popupgrid);
        else
            AnimationUtilities.FadeOut(overlay);
    }

    private void Button_Clicked(object? sender, EventArgs e)
    {
        FadeOutPopup();
    }

    private void CollectionView_SizeChanged(object? sender, EventArgs e)
    {
        var collectionView = sender as CollectionView;
        collectionView!.ScrollTo(0, -1, ScrollToPosition.End, true);
    }

    private async void CollectionView_Loaded(object? sender, EventArgs e)
    {
        header.IsVisible = false;
        await Task.Delay(100);
        header.IsVisible = true;
    }

    private async void CollectionViewIosLoaded(object sender, EventArgs e)
    {
        iosHeader.IsVisible = false;
        await Task.Delay(100);
        iosHeader.IsVisible = true;
    }

    private void WhatsNewScrollViewLoaded(object? sender, EventArgs e)
    {
        SetScrollbarThumbColour();
    }
}
