/*
 * Page that takes its view model in the constructor and keeps a typed reference to its current
 * binding context.
 */
using quasaBex.QR.ViewModels;

namespace quasaBex.QR.Views;

public partial class QRGenerateEmbroideryPage : ContentPage
{
    private QRGenerateEmbroideryPageViewModel? _viewModel { get; set; }
    public QRGenerateEmbroideryPage(QRGenerateEmbroideryPageViewModel vm)
    {
        InitializeComponent();
        // Setting this raises OnBindingContextChanged, which fills _viewModel.
        BindingContext = vm;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Null when the context is another type.
        _viewModel = BindingContext as QRGenerateEmbroideryPageViewModel;
    }

}
