/*
 * A page that binds to a fabric view model, reloads its data whenever it appears and holds a stash
 * page reference that disposal clears.
 */
using Cyvarix.FabricStash.ModelsBase;
using Cyvarix.FabricStash.Helpers;
using Cyvarix.FabricStash.Localization;
using Cyvarix.FabricStash.ViewModels;
using Microsoft.Maui.Controls.Platform;
using static Cyvarix.FabricStash.ViewModels.FabricViewModel;

namespace Cyvarix.FabricStash.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FabricListPage : BasePage, IDisposable
{
    public FabricListPage(StashPage stashPage, FabricViewModel viewModel)
    {
        InitializeComponent();
        stashPageRef = stashPage;
        // Bindings and code share one view model instance.
        BindingContext = ViewModel = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The page can show before loading finishes.
        await ViewModel.LoadAsync();
    }

    ~FabricListPage() => Dispose(false);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private bool isDisposed;

    protected override void Dispose(bool disposing)
    {
        // Repeat disposal, including from the finalizer, does nothing.
        if (!isDisposed)
        {
            stashPageRef = null;

            isDisposed = true;
        }
    }
}
