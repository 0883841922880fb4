/*
 * A Mopups popup page that keeps its view model in BindingContext, so XAML bindings and the
 * view-model accessors share one object.
 */
using Mopups.Pages;
using Mopups.PreBaked.Interfaces;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views;

public partial class SuccessPopupPage : PopupPage, IGenericViewModel<SuccessPopupPageViewModel>
{
    public SuccessPopupPageViewModel? ViewModel
    {
        // Returns null when BindingContext is unset or holds another type.
        get => BindingContext as SuccessPopupPageViewModel;
        set => BindingContext = value;
    }

    public void SetViewModel(SuccessPopupPageViewModel viewModel) => ViewModel = viewModel;
    public SuccessPopupPageViewModel? GetViewModel() => ViewModel;

    public SuccessPopupPage()
    {
        InitializeComponent();
    }
}
