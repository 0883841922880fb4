/*
 * Content view whose XAML bindings resolve against an injected project vault view model.
 */
namespace quasaBex.SewingAssistant.Views.ContentViews;

using quasaBex.SewingAssistant.ViewModels;

public partial class ProjectVaultView : ContentView
{
    public ProjectVaultView(ProjectVaultViewModel vm)
    {
        // Set before InitializeComponent, so XAML bindings find this context when created.
        BindingContext = vm;
        InitializeComponent();
    }
}
