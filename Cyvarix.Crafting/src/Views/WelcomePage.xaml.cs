/*
 * Runs the welcome screen, binding its view model and placing its tiles in a grid. Tile positions
 * are recomputed on every resize and whenever the view model reports an IsQRCodeVisible change.
 * Appearing initializes the view model, then records an introduction preference.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class WelcomePage : ContentPage
{
    WelcomePageViewModel _viewModel;

    public WelcomePage(WelcomePageViewModel vm)
    {
        InitializeComponent();

        this.BindingContext = vm;
    }

    /// <summary>
    /// Cancels a back navigation whose target ends in "dummyrootpage"; any non-pop navigation
    /// detaches this handler.
    /// </summary>
    private void Current_Navigating(object sender, ShellNavigatingEventArgs e)
    {
        try
        {
            var file = e.Target?.Location?.ToString();

            if (e.Source == ShellNavigationSource.Pop)
            {
                if (!string.IsNullOrEmpty(file) && file.ToLower().EndsWith("dummyrootpage"))
                    e.Cancel();
            }
            else
                Shell.Current.Navigating -= Current_Navigating;
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        _viewModel = BindingContext as WelcomePageViewModel;

        if (_viewModel != null)
        {
            // The handler captures only a weak reference, so the view model's event does not keep
            // this page alive.
            var weakRef = new WeakReference<WelcomePage>(this);
            _viewModel.PropertyChanged += (s, ev) =>
            {
                if (weakRef.TryGetTarget(out var self))
                {
                    if (ev.PropertyName?.Equals(nameof(WelcomePageViewModel.IsQRCodeVisible)) == true)
                        self.BumpTilesPositions();
                }
            };
        }
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        BumpTilesPositions();
    }

    private void BumpTilesPositions()
    {
        void SetRowCol(Element elem, int r, int a)
        {
            elem.SetValue(Grid.RowProperty, r);
            elem.SetValue(Grid.ColumnProperty, a);
        }

        try
        {
            // Hidden QR code: photo designer at row 1 column 0, embroidery beside it at column 1.
            if (!(_viewModel?.IsQRCodeVisible ?? false))
            {
                SetRowCol(photo_designer, 1, 0);
                SetRowCol(embroidery, 1, 1);
            }
            else
            {
                SetRowCol(qr_code, 1, 0);
                SetRowCol(photo_designer, 1, 1);
                // A visible QR code takes the first slot, so embroidery wraps to row 2, column 0.
                SetRowCol(embroidery, 2, 0);
            }
        }
        catch { }
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await _viewModel.InitializeAsync();
        Preferences.Set("IsIntroductionVisible", true);
    }
}
