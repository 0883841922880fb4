using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Services;
using quasaBex.App.Shared.Services;
using quasaBex.EmbSupport.Interfaces;
using quasaBex.PhotoStitch.Models;
using quasaBex.PhotoStitch.Services;
using SkiaSharp;
using static quasaBex.PhotoStitch.Models.CommonCodePhotoStitchCreator;

namespace quasaBex.PhotoStitch.ViewModels;

/// <summary>
/// State of the photo designer: the photo, the editing mode, the brightness threshold and the
/// chosen filter; turns the page's black-and-white matrix into stitches (photo or trace stitch, by
/// the filter's algorithm) and saves the VP3 design to the vault or sends it to a machine through
/// the save and send popups, whose answers come back under "name" and "Machine".
/// </summary>
public class PhotoDesignerPreviewPageViewModel : ObservableObject, INavigationParameterReceiver
{
    /// <summary>
    /// Width and height, in pixels, of the preview that both stitch creators render.
    /// </summary>
    private const uint PreviewSize = 512;
    private readonly IPhotostitch _photostitch;
    private readonly IFilterService _filterService;
    private readonly INavigationService _navigation;
    private readonly IVaultAPIService _vault;
    private readonly IApi _api;
    private ICollection<Filter> _filters;
    private Filter _selectedFilter;
    private SKImage _photo;
    private PhotoEditingModeEnum _photoEditingMode = PhotoEditingModeEnum.Photo;
    private double _brightness = 0.5;
    private bool _inverted, _isTakePhotoAvailable, _isCameraViewStarted, _canSwitchCamera;

    public PhotoDesignerPreviewPageViewModel(IPhotostitch photostitch, IFilterService filterService, INavigationService navigation, IVaultAPIService vault, IApi api)
    {
        _photostitch = photostitch;
        _filterService = filterService;
        _navigation = navigation;
        _vault = vault;
        _api = api;
        GoBackCommand = new AsyncRelayCommand(() => _navigation.GoBackAsync());
        // The parameter must be a name or number of PhotoEditingModeEnum. Enum.Parse throws for
        // any other string.
        SetPhotoEditingModeCommand = new RelayCommand<string>(mode => PhotoEditingMode = Enum.Parse<PhotoEditingModeEnum>(mode));
        // The parameters are empty. The popup's answer comes back through OnNavigatedTo under
        // "name" or "Machine".
        SaveDesignCommand = new AsyncRelayCommand(() => _navigation.NavigateAsync("SaveDesignPopupPage", new Dictionary<string, object>()));
        SendDesignCommand = new AsyncRelayCommand(() => _navigation.NavigateAsync("SendDesignPopupPage", new Dictionary<string, object>()));
    }

    public ICollection<Filter> Filters { get => _filters; private set => SetProperty(ref _filters, value); }
    public Filter SelectedFilter { get => _selectedFilter; set => SetProperty(ref _selectedFilter, value); }
    public SKImage Photo { get => _photo; set => SetProperty(ref _photo, value); }
    public PhotoEditingModeEnum PhotoEditingMode { get => _photoEditingMode; set => SetProperty(ref _photoEditingMode, value); }
    /// <summary>Threshold of the black-and-white conversion, 0 to 1.</summary>
    public double Brightness { get => _brightness; set => SetProperty(ref _brightness, value); }
    public bool Inverted { get => _inverted; set => SetProperty(ref _inverted, value); }
    public bool IsTakePhotoAvailable { get => _isTakePhotoAvailable; set => SetProperty(ref _isTakePhotoAvailable, value); }
    public bool IsCameraViewStarted { get => _isCameraViewStarted; set => SetProperty(ref _isCameraViewStarted, value); }
    public bool CanSwitchCamera { get => _canSwitchCamera; set => SetProperty(ref _canSwitchCamera, value); }
    public int WhichCamera { get; set; }
    public PhotoForPreview PhotoForPreviewPage { get; } = new();
    /// <summary>
    /// Must hold base64 text. OnNavigatedTo decodes it for the vault and sends it as is to a
    /// machine.
    /// </summary>
    public string Vp3BytesInBase64 { get; set; }
    public string Vp4BytesInBase64 { get; set; }

    public ICommand GoBackCommand { get; }
    public ICommand SetPhotoEditingModeCommand { get; }
    public ICommand SaveDesignCommand { get; }
    public ICommand SendDesignCommand { get; }

    public async Task InitializeAsync()
    {
        Filters = await _filterService.GetFiltersAsync();
        // Keeps a filter chosen before initialisation. Otherwise the first shipped filter is
        // taken, or null when the file lists none.
        SelectedFilter ??= Filters?.FirstOrDefault();
    }

    /// <summary>Set cells of the matrix are stitched; the filter's algorithm chooses photo or trace stitch.</summary>
    public Task<Vp3Vp4StitchAndPreview> GenerateStitchAndPreviewAsync(IQRBitMatrix matrix) => Task.Run(() =>
    {
        // Runs on a thread-pool thread and reads SelectedFilter at that moment, so it must not be
        // null.
        var p = SelectedFilter.Algorithm.Parameters;
        if (SelectedFilter.Algorithm.AlgorithmType == "trace_stitch")
            return CallTraceStitchCreationFunctionDirect(_photostitch, matrix, p.LongestSideInMm,
                (byte)Enum.Parse<PhotostitchQuickTraceType>(p.TraceType ?? nameof(PhotostitchQuickTraceType.satinLine)),
                p.BorderWidthInMm ?? 0, p.BorderDensity ?? 1, p.RunLengthInMm ?? 0, PreviewSize, PreviewSize, true);
        // Photo stitch uses Density, or 1 when absent, and the same 512 by 512 preview.
        return CallPhotoStitchCreationFunctionDirect(_photostitch, matrix, p.LongestSideInMm, p.Density ?? 1, true, PreviewSize, PreviewSize, true);
    });

    public async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // Both answers may arrive in one call. Each acts only once a VP3 design is present.
        if (parameters == null) return;
        // A blank name saves nothing. The name gets the extension added, so "rose" is stored as
        // "rose.vp3".
        if (parameters.TryGetValue("name", out var name) && name is string fileName && !string.IsNullOrWhiteSpace(fileName) && Vp3BytesInBase64 != null)
            await _vault.UploadFile(fileName + ".vp3", Convert.FromBase64String(Vp3BytesInBase64));
        // The machine receives the base64 text unchanged, while the vault receives the decoded
        // bytes.
        if (parameters.TryGetValue("Machine", out var machine) && machine is MachineDescription md && Vp3BytesInBase64 != null)
            await _api.SendMachineMessageAsync("load-embedded-design", md.clientId, md,
                new MachineMessageParameter { Key = "vp3-data-in-base64", Value = Vp3BytesInBase64 });
    }
}
