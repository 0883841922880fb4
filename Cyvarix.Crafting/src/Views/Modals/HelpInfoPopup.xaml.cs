/*
 * A Mopups popup page that keeps its HelpInfoPopupViewModel in BindingContext, so the setter,
 * SetViewModel and GetViewModel all read or write the same object that the page's XAML bindings
 * use.
 */
#nullable disable
namespace Cyvarix.Crafting.Views.Modals {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class HelpInfoPopup : global::Mopups.Pages.PopupPage, global::Mopups.PreBaked.Interfaces.IGenericViewModel<global::Cyvarix.Crafting.ViewModels.Modals.HelpInfoPopupViewModel> {
        public HelpInfoPopup() {
            // Loads the compiled XAML layout for this page.
            InitializeComponent();
        }

        public global::Cyvarix.Crafting.ViewModels.Modals.HelpInfoPopupViewModel ViewModel {
            get {
                // The as cast yields null when no context is set or it holds another type.
                return BindingContext as global::Cyvarix.Crafting.ViewModels.Modals.HelpInfoPopupViewModel;
            }
            set {
                BindingContext = value;
            }
        }

        public void SetViewModel(global::Cyvarix.Crafting.ViewModels.Modals.HelpInfoPopupViewModel viewModel) {
            ViewModel = viewModel;
        }

        public global::Cyvarix.Crafting.ViewModels.Modals.HelpInfoPopupViewModel GetViewModel() {
            return ViewModel;
        }
    }
}
