/*
 * Hosts the mat guide control, which exposes a bindable project name and passes each opacity value
 * change to the canvas page view model.
 */
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.Modals;

namespace Cyvarix.Crafting.Views.Controls;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingCaptureMatGuide : ContentView
{
    /// <summary>
    /// One-way bindable property with a null default.
    /// </summary>
    public static readonly BindableProperty ProjectNameProperty =
       BindableProperty.Create(nameof(ProjectName), typeof(string), typeof(CraftingCaptureMatGuide), default(string), BindingMode.OneWay);

    public string ProjectName
    {
        get => (string)GetValue(ProjectNameProperty);
        set => SetValue(ProjectNameProperty, value);
    }

    /// <summary>
    /// Null when the binding context is not the canvas page view model.
    /// </summary>
    CraftingMachineCanvasPageViewModel ViewModel => BindingContext as CraftingMachineCanvasPageViewModel;
    public CraftingCaptureMatGuide()
    {
        InitializeComponent();
    }

    void CaptureMatGuideOpacityChanged(object sender, ValueChangedEventArgs e)
    {
        // The null-conditional call skips the handler while no matching view model is bound.
        ViewModel?.OnCraftingCapturedMatGuideOpacityDebounced();
    }
}
