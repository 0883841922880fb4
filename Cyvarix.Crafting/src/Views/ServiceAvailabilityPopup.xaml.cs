/*
 * Page whose XAML components bind to the supplied view model; the second constructor also replaces
 * the page title.
 */
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views;

public partial class ServiceAvailabilityPopup : ContentPage
{
    public ServiceAvailabilityPopup(ServiceAvailabilityViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// Chains to the first constructor, so components and binding are set before the title.
    /// </summary>
    public ServiceAvailabilityPopup(ServiceAvailabilityViewModel vm, string message, string title) : this(vm)
    {
        Title = title;
    }
}
