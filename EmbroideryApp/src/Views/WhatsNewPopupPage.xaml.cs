/*
 * Shows the What's New popup, with the injected view model as binding context; the view model is
 * initialized each time the page appears. The tap gesture and the button both end in the same
 * fade-out, whose target depends on viewport size.
 */
using EmbroideryApp.Models.WhatsNew;
using EmbroideryApp.ViewModels;
using EmbroideryApp.Views;
using quasaBex.App.Shared.Utility;

namespace EmbroideryApp.Views;

public partial class WhatsNewPopupPage : ContentPage
{
    #region Fields
    private readonly WhatsNewViewModel _whatsNewViewModel;
    #endregion

    #region Constructors
    public WhatsNewPopupPage(WhatsNewViewModel whatsNewViewModel)
    {
        InitializeComponent();
        _whatsNewViewModel = whatsNewViewModel;
        // The view model is also kept in a field so OnAppearing can call InitializeAsync on it.
        BindingContext = whatsNewViewModel;
    }
    #endregion

    #region Event Handler
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _whatsNewViewModel.InitializeAsync();
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        FadeOutPopup();
    }

    private void FadeOutPopup()
    {
        // Extra-small viewports fade the whole overlay; every other size fades only the popup
        // grid.
        if (DisplayUtility.ViewportSize != ViewportSize.ExtraSmall)
        {
            AnimationUtilities.FadeOut(popupgrid);
        }
        else
        {
            AnimationUtilities.FadeOut(overlay);
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        FadeOutPopup();
    }

    private void CollectionView_SizeChanged(object sender, EventArgs e)
    {
        var collectionView = sender as CollectionView;
        // On every resize, item index 0 is scrolled to with its end aligned, animated.
        collectionView.ScrollTo(0, position: ScrollToPosition.End, animate: true);
    }

    private async void CollectionView_Loaded(object sender, EventArgs e)
    {
        header.IsVisible = false;
        // The header is hidden once the list loads and shown again 100 ms later.
        await Task.Delay(100);
        header.IsVisible = true;
    }
    #endregion
}
