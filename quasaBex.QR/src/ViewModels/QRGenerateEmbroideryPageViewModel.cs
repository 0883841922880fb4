using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using quasaBex.EmbSupport.Interfaces;
using quasaBex.QR.Models;
using quasaBex.QR.Services;

namespace quasaBex.QR.ViewModels;

/// <summary>
/// Turns the text received under "QRCode" into a QR module matrix and that into a stitched design
/// (VP4 and VP3) with a preview; the colour option and block size regenerate it. The design is saved
/// to the vault or sent to a machine through the save and send popups, whose answers come back
/// under "name" and "Machine".
/// </summary>
public partial class QRGenerateEmbroideryPageViewModel : ObservableObject, INavigationParameterReceiver
{
    private readonly INavigationService _navigation;
    private readonly IQRStitch _qrStitch;
    private readonly IVaultAPIService _vault;
    private string _qrCodeValue, _dimension;
    private object _selectedColour = "0";
    private double _sizeStepperValue = 30;
    private bool _isRunning, _regenerate;
    private ImageSource _stitchoutImage;

    public QRGenerateEmbroideryPageViewModel(INavigationService navigation, IQRStitch qrStitch, IVaultAPIService vault)
    {
        _navigation = navigation;
        _qrStitch = qrStitch;
        _vault = vault;
        GoBackCommand = new AsyncRelayCommand(() => _navigation.GoBackAsync());
        GoHomeCommand = new AsyncRelayCommand(() => _navigation.NavigateAsync("../../", new Dictionary<string, object>()));
        SaveDesignCommand = new AsyncRelayCommand(() => _navigation.NavigateAsync("SaveDesignPopupPage", new Dictionary<string, object>()));
        SendDesignCommand = new AsyncRelayCommand(() => _navigation.NavigateAsync("SendDesignPopupPage", new Dictionary<string, object>()));
    }

    public string QRCodeValue { get => _qrCodeValue; private set => SetProperty(ref _qrCodeValue, value); }
    /// <summary>"0": black stitches on white, "1": white stitches on black.</summary>
    public object SelectedColour { get => _selectedColour; set { if (SetProperty(ref _selectedColour, value)) _ = GenerateAsync(); } }
    /// <summary>Block (module) size in tenths of a millimetre.</summary>
    public double SizeStepperValue
    {
        get => _sizeStepperValue;
        set { if (SetProperty(ref _sizeStepperValue, value)) { OnPropertyChanged(nameof(SizeLabelValue)); _ = GenerateAsync(); } }
    }
    public string SizeLabelValue => $"{Math.Round(SizeStepperValue) / 10:0.0} mm";
    /// <summary>Side of the stitched design.</summary>
    public string Dimension { get => _dimension; private set => SetProperty(ref _dimension, value); }
    public bool IsRunning { get => _isRunning; private set => SetProperty(ref _isRunning, value); }
    public ImageSource StitchoutImage { get => _stitchoutImage; private set => SetProperty(ref _stitchoutImage, value); }
    public string Vp3BytesInBase64 { get; private set; }
    public string Vp4BytesInBase64 { get; private set; }

    public ICommand GoBackCommand { get; }
    public ICommand GoHomeCommand { get; }
    public ICommand SaveDesignCommand { get; }
    public ICommand SendDesignCommand { get; }

    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        if (parameters == null) return;
        if (parameters.TryGetValue("QRCode", out var code) && code is string text)
        {
            QRCodeValue = text;
            await GenerateAsync();
        }
        if (parameters.TryGetValue("name", out var name) && name is string fileName && !string.IsNullOrWhiteSpace(fileName) && Vp3BytesInBase64 != null)
            await _vault.UploadFile(fileName + ".vp3", Convert.FromBase64String(Vp3BytesInBase64));
        if (parameters.TryGetValue("Machine", out var machine) && machine != null && Vp3BytesInBase64 != null)
            SendDesign(machine);
    }

    /// <summary>Sends the VP3 design to the chosen machine (the app's machine API).</summary>
    partial void SendDesign(object machine);

    /// <summary>A request made while one runs is carried out when it ends, with the latest settings.</summary>
    public async Task GenerateAsync()
    {
        if (string.IsNullOrEmpty(QRCodeValue)) return;
        if (IsRunning) { _regenerate = true; return; }
        IsRunning = true;
        try
        {
            do
            {
                _regenerate = false;
                var block = (int)Math.Round(SizeStepperValue);
                var colours = Convert.ToInt32(SelectedColour ?? 0);
                var (nCol, nRow, cells) = QRImageSource.ToModules(QRBitmapGenerator.GenerateFromString(QRCodeValue));
                var result = await Task.Run(() => _qrStitch.MakeQRCodeStitchAndPreview(nCol, nRow, cells, true, 0, colours, block, true, 0));
                Vp4BytesInBase64 = result.embroideryVP4FileBytesAsBase64String;
                Vp3BytesInBase64 = result.embroideryVP3FileBytesAsBase64String;
                StitchoutImage = result.imagePixelsABGR == null ? null
                    : QRImageSource.FromAbgr(result.imagePixelsABGR, (int)result.wImagePreview, (int)result.hImagePreview);
                Dimension = $"{nCol * block / 10.0:0.#} mm";
            } while (_regenerate);
        }
        finally
        {
            IsRunning = false;
        }
    }
}
