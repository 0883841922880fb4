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

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // The constructor builds the controls and sets the flag, so a binding context change
        // does not rebuild them (a rebuild would drop the bindings set on the first ones).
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
