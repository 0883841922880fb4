using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;

namespace EmbroideryApp.Views.InsertImageWizard;

public partial class InsertPDFWizard : ContentPage
{
    InsertImagePageViewModel _insertImagePageViewModel => (InsertImagePageViewModel)BindingContext;
    public InsertPDFWizard(InsertImagePageViewModel insertImagePageViewModel)
	{

        this.InitializeComponent();
        this.BindingContext = insertImagePageViewModel;
#if WINDOWS
        
        WebViewHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
        {
        });
#endif
        ClearNavigationStack("appearing");
    }

    private void Current_Navigating(object? sender, ShellNavigatingEventArgs e)
    {
        try
        {
            string? target = e.Target?.Location?.ToString();

            if (e.Source == ShellNavigationSource.Pop)
            {
                if (!string.IsNullOrEmpty(target) && target.ToLower().EndsWith(nameof(CraftingMachineCanvasPage).ToLower()))
                    e.Cancel();
                return;
            }

            Shell.Current.Navigating -= Current_Navigating;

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
            return;
        _insertImagePageViewModel.InitializeProperties();
    }

    private void ClearNavigationStack(string param)
    {
    }

    void OnWebViewNavigated(object sender, WebNavigatedEventArgs e)
    {
        var webView = sender as WebView;
        if (webView != null)
        {
            // Disable scrolling
            var disableScrollingScript = "document.body.style.overflow = 'hidden';";
            webView.EvaluateJavaScriptAsync(disableScrollingScript);
        }
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        if (_insertImagePageViewModel != null)
        {
            if (_insertImagePageViewModel.IsClosingWizard)
                this.ClearNavigationStack("disappearing");
        }
    }
    private async void LoadPdfPage()
    {
        canvasViewImage.Source = $"{_insertImagePageViewModel.FilePath}#page={_insertImagePageViewModel.CurrentPage}";
    }
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        if(_insertImagePageViewModel != null)
        {
            _insertImagePageViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
        
    }
    private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Refresh the WebView when a specific property changes
        if (e.PropertyName == "LoadPdfPage" || e.PropertyName == "CurrentPage")
        {
            LoadPdfPage();
        }
    }

}
