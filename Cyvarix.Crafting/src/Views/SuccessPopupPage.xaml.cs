using Cyvarix.Crafting.ViewModels;
using Mopups.Interfaces;
using Mopups.PreBaked.Interfaces;

namespace Cyvarix.Crafting.Views;

/// <summary>
/// A custom popup page displaying a success message with navigation options.
/// </summary>
public partial class SuccessPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<SuccessPopupPageViewModel>
{
    /// <summary>
    /// Gets or sets the view model bound to this page.
    /// </summary>
    public SuccessPopupPageViewModel ViewModel
    {
        // The "as" cast yields null when the BindingContext is unset or is another type, so
        // callers must handle a null view model.
        get => BindingContext as SuccessPopupPageViewModel;
        // Assigning BindingContext is what feeds the XAML bindings for Title, Message, Name and
        // GoBackCommand.
        set => BindingContext = value;
    }

    /// <summary>
    /// Sets the view model for this page.
    /// </summary>
    /// <param name="viewModel">The view model to set.</param>
    public void SetViewModel(SuccessPopupPageViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    /// <summary>
    /// Gets the current view model.
    /// </summary>
    /// <returns>The view model.</returns>
    public SuccessPopupPageViewModel GetViewModel()
    {
        return ViewModel;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SuccessPopupPage"/> class.
    /// </summary>
    public SuccessPopupPage()
    {
        // Must run before any binding or control access, since it builds the controls declared in
        // the XAML.
        InitializeComponent();
    }
}
