using System;
using EmbroideryApp.CustomControls;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingImageView : ContentView, IDisposable
{
    private bool disposed;
    private bool _isInitialized;

    /// <summary>
    /// This is null when BindingContext is not the canvas page view model, so the handlers do
    /// nothing then.
    /// </summary>
    private CraftingMachineCanvasPageViewModel ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;

    public CraftingImageView()
    {
        Dispose(false);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // InitializeComponent runs only on the first binding context change, so named elements
        // like ImageNameInput are null before that, and later context changes don't rebuild the
        // controls.
        if (!_isInitialized)
        {
            InitializeComponent();
            _isInitialized = true;
        }
    }

    void GuideOpacityChanged(object sender, ValueChangedEventArgs e)
    {
        ViewModel?.OnCraftingImageGuideOpacityDebounced();
    }

    void ImageNameCompleted(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingImageNameChanged();
    }

    void ImageNameUnfocused(object sender, FocusEventArgs e)
    {
        // Completed followed by unfocus can save the name twice.
        ViewModel?.OnCraftingImageNameChanged();
        ImageNameInput.IsEnabled = false;
        ImageNameInput.IsEnabled = true;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
