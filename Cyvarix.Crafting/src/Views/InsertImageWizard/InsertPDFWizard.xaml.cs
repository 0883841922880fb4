/*
 * Displays a PDF page in a WebView bound to an InsertImagePageViewModel. The page subscribes to
 * the view model's PropertyChanged when its binding context is set, and it reloads the WebView
 * source on "LoadPdfPage" or CurrentPage changes. It reinitializes view model properties on each
 * appearance. A Shell navigation handler cancels pops back to the crafting machine canvas page.
 */
using Microsoft.Maui.Handlers;
using System.ComponentModel;

namespace Cyvarix.Crafting.Views.InsertImageWizard;

public partial class InsertPDFWizard : ContentPage
{
    /// <summary>
    /// Cast runs on every access; a null context yields null, which OnAppearing and OnDisappearing
    /// check.
    /// </summary>
    private ViewModels.InsertImagePageViewModel _insertImagePageViewModel =>
        (ViewModels.InsertImagePageViewModel)BindingContext;

    public InsertPDFWizard(ViewModels.InsertImagePageViewModel insertImagePageViewModel)
    {
        InitializeComponent();
        // Assigning BindingContext runs OnBindingContextChanged, which wires up PropertyChanged.
        BindingContext = insertImagePageViewModel;

        WebViewHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
        });

        ClearNavigationStack("appearing");
    }

    private void Current_Navigating(object? sender, ShellNavigatingEventArgs e)
    {
        try
        {
            string? targetLocation = e.Target?.Location?.ToString();

            if (e.Source == ShellNavigationSource.Pop)
            {
                // The suffix match ignores case, so a target ending in "CraftingMachineCanvasPage"
                // matches too.
                if (!String.IsNullOrEmpty(targetLocation) && targetLocation.ToLower().EndsWith("craftingmachinecanvaspage"))
                {
                    e.Cancel();
                }
            }
            else
            {
                // Any non-pop navigation detaches the handler, so pops are blocked only until the
                // next other navigation.
                Shell.Current.Navigating -= Current_Navigating;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception in Current_Navigating Method " + ex.Message);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_insertImagePageViewModel == null)
        {
            return;
        }

        _insertImagePageViewModel.InitializeProperties();
    }

    private void ClearNavigationStack(string param)
    {
    }

    private void OnWebViewNavigated(object? sender, WebNavigatedEventArgs e)
    {
        if (sender is WebView webView)
        {
            //Prevent overflow:
            string hideScrollbars = "document.body.style.overflow = 'hidden';";
            webView.EvaluateJavaScriptAsync(hideScrollbars);
        }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        if (_insertImagePageViewModel is not null)
        {
            if (_insertImagePageViewModel.IsClosingWizard == true)
            {
                ClearNavigationStack("disappearing");
            }
        }
    }

    private async void LoadPdfPage()
    {
        // The "#page=" fragment selects the page, e.g. FilePath "a.pdf" and CurrentPage 3 give
        // "a.pdf#page=3".
        canvasViewImage.Source = _insertImagePageViewModel.FilePath + "#page=" + _insertImagePageViewModel.CurrentPage;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if (_insertImagePageViewModel is not null)
        {
            _insertImagePageViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The "LoadPdfPage" name lets the view model force a reload without changing CurrentPage.
        if (e.PropertyName == "LoadPdfPage" || e.PropertyName == nameof(_insertImagePageViewModel.CurrentPage))
        {
            LoadPdfPage();
        }
    }
}
