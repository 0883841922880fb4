/*
 * Defers loading the view's XAML until a binding context first arrives, then forwards
 * guide-opacity changes and image-name edits to the canvas page view model. The dispose methods
 * only set a flag and hold no other state.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingImageView : ContentView, IDisposable
{
    private bool disposed = false;
    private bool _isInitialized = false;

    /// <summary>
    /// Null whenever the binding context is not the canvas page view model, so every handler below
    /// then does nothing.
    /// </summary>
    private CraftingMachineCanvasPageViewModel? ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;

    public CraftingImageView()
    {
        Dispose(false);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Initialize the XAML when the BindingContext is set - this is necessary to avoid a construction during startup which costs time
        if (!_isInitialized)
        {
            // Runs on the first binding-context change only; later changes keep the already-built
            // tree.
            this.InitializeComponent();
            _isInitialized = true;
        }
    }

    private void GuideOpacityChanged(object sender, ValueChangedEventArgs e)
    {
        ViewModel?.OnCraftingImageGuideOpacityDebounced();
    }

    private void ImageNameCompleted(object sender, EventArgs e)
    {
        ViewModel?.OnCraftingImageNameChanged();
    }

    private void ImageNameUnfocused(object sender, FocusEventArgs e)
    {
        // Finishing with Enter and leaving the field both commit the name through this same
        // view-model call.
        ViewModel?.OnCraftingImageNameChanged();

        // Reset the focus state of the input
        ImageNameInput.IsEnabled = false;
        ImageNameInput.IsEnabled = true;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // Only records disposal once; neither the disposing nor the finalizer path releases
            // anything.
            disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
