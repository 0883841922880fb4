using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CraftingDocumentNS;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Models.SendToCrafting;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.Views;

namespace quasaBex.Quilting.ViewModels;

/// <summary>
/// Send to crafting, step 1: the quilt's pieces; those that fit the chosen mat can be picked.
/// Navigation parameter "QuiltFilePath".
/// </summary>
public partial class SendToCraftingOverviewViewModel : BaseViewModel, INavigationParameterReceiver
{
	/// <summary>
	/// These keys are read back by SendToCraftingPreviewViewModel.OnNavigatedTo.
	/// </summary>
	public const string PiecesParameter = "QuiltPieces", MatParameter = "CuttingMat";

	private readonly IRecentsService _recentsService;
	private readonly IQuiltLayoutService _layoutService;
	private readonly IStitchingInstructionsService _instructionsService;
	private readonly INavigationService _navigationService;

	public SendToCraftingOverviewViewModel(IRecentsService recentsService, IQuiltLayoutService layoutService, IStitchingInstructionsService instructionsService,
		INavigationService navigationService)
	{
		_recentsService = recentsService;
		_layoutService = layoutService;
		_instructionsService = instructionsService;
		_navigationService = navigationService;
		// Setting the mat here runs UpdateFitOnMat on an empty list, so IsAllNotFitOnMat starts
		// true until pieces load.
		SelectedMat = MatTypeItemSource[0];
	}

	public List<CuttingMat> MatTypeItemSource { get; } =
	[
		new() { Name = "12\" x 12\"", WidthInMm = 304.8f, HeightInMm = 304.8f },
		new() { Name = "12\" x 24\"", WidthInMm = 304.8f, HeightInMm = 609.6f },
	];

	public ObservableCollection<QuiltPieceDetail> SendToCraftingPieces { get; } = [];

	[ObservableProperty] private QuiltProjectData _quiltProjectData;
	[ObservableProperty] private string _quiltThumbnail;
	[ObservableProperty] private CuttingMat _selectedMat;
	[ObservableProperty] private bool _isSelectAllChecked;
	[ObservableProperty] private bool _isAllNotFitOnMat;
	[ObservableProperty] private bool _isContentHidden;

	/// <summary>Quilt units to millimetres.</summary>
	public float MillimetersPerUnit => QuiltProjectData?.ProjectFile.Header.MeasurementUnits switch
	{
		MeasurementUnits.Centimeter => 10f,
		MeasurementUnits.Millimeter => 1f,
		_ => 25.4f,
	};

	public async Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		if (parameters?.TryGetValue(CanvasPageViewModel.QuiltFilePathParameter, out var path) == true)
			Load(await _recentsService.LoadAsync((string)path));
	}

	public void Load(QuiltProjectFile file)
	{
		QuiltProjectData = _layoutService.CreateProjectData(file);
		QuiltThumbnail = file.Header.Thumbnail;
		SendToCraftingPieces.Clear();
		foreach (var piece in _instructionsService.GetPieceDetails(QuiltProjectData))
			SendToCraftingPieces.Add(piece);
		// Fit is recomputed for the new pieces against the mat already chosen.
		UpdateFitOnMat();
	}

	partial void OnSelectedMatChanged(CuttingMat value) => UpdateFitOnMat();

	/// <summary>A piece fits when its largest shape fits the mat, either way round; pieces that do not fit are unpicked.</summary>
	private void UpdateFitOnMat()
	{
		if (SelectedMat is null)
			return;
		foreach (var piece in SendToCraftingPieces)
		{
			// A piece fits only if every patch fits, so a piece without patches counts as fitting.
			// Pieces that don't fit are unchecked, so Next never sends them.
			piece.IsNotFitOnMat = !piece.Patches.All(p => Fits(p.FabricYardage.Shape));
			if (piece.IsNotFitOnMat)
				piece.IsChecked = false;
		}
		// An empty list counts as all not fitting.
		IsAllNotFitOnMat = SendToCraftingPieces.All(p => p.IsNotFitOnMat);
		// Select all shows checked only if every fitting piece is checked and at least one piece
		// fits.
		IsSelectAllChecked = SendToCraftingPieces.Where(p => !p.IsNotFitOnMat).All(p => p.IsChecked) && !IsAllNotFitOnMat;
	}

	private bool Fits(PieceGeometry shape)
	{
		// MillimetersPerUnit treats any unit other than centimetre and millimetre, and missing
		// project data, as inches (25.4). Example: 10 × 14 inches gives 254 × 355.6 mm.
		float w = shape.Width * MillimetersPerUnit, h = shape.Height * MillimetersPerUnit;
		// Either orientation may fit, and the edges are inclusive. 254 × 355.6 misses the 12" ×
		// 12" mat (304.8 mm) but fits 12" × 24", and a side of exactly 304.8 mm fits.
		return (w <= SelectedMat.WidthInMm && h <= SelectedMat.HeightInMm) || (h <= SelectedMat.WidthInMm && w <= SelectedMat.HeightInMm);
	}

	[RelayCommand]
	private void MatSelectionChanged(CuttingMat mat) => SelectedMat = mat ?? SelectedMat;

	[RelayCommand]
	private void BlockSelected(object piece) =>
		IsSelectAllChecked = SendToCraftingPieces.Where(p => !p.IsNotFitOnMat).All(p => p.IsChecked) && !IsAllNotFitOnMat;

	[RelayCommand]
	private void ToggleSubSection(QuiltPieceDetail piece) => piece.IsSubSectionVisible = !piece.IsSubSectionVisible;

	[RelayCommand]
	private void SelectAllPatches()
	{
		// Pieces that don't fit stay unchecked.
		foreach (var piece in SendToCraftingPieces.Where(p => !p.IsNotFitOnMat))
			piece.IsChecked = IsSelectAllChecked;
	}

	[RelayCommand]
	private void MatHelp() => IsInHelpMode = true;

	[RelayCommand]
	private void ToggleHelpMode() => IsInHelpMode = !IsInHelpMode;

	/// <summary>The picked pieces go to the preview, in millimetres.</summary>
	[RelayCommand]
	private Task Next()
	{
		// New patches are built so the project's own shapes stay in quilt units. Width, height and
		// every point are scaled, and Count is kept so the preview places each copy.
		var pieces = SendToCraftingPieces.Where(p => p.IsChecked && !p.IsNotFitOnMat).SelectMany(p => p.Patches).Select(p => new QuiltPatches
		{
			Count = p.Count,
			FabricYardage = new FabricYardage { Shape = new PieceGeometry { QuiltAreaType = p.FabricYardage.Shape.QuiltAreaType, Type = p.FabricYardage.Shape.Type,
				Fabric = p.FabricYardage.Shape.Fabric, Width = p.FabricYardage.Shape.Width * MillimetersPerUnit, Height = p.FabricYardage.Shape.Height * MillimetersPerUnit,
				Points = p.FabricYardage.Shape.Points.Select(pt => new SkiaSharp.SKPoint(pt.X * MillimetersPerUnit, pt.Y * MillimetersPerUnit)).ToList() } },
		}).ToList();
		IsNavigated = true;
		return _navigationService.NavigateAsync(nameof(SendToCraftingPreview), new() { [PiecesParameter] = pieces, [MatParameter] = SelectedMat });
	}

	[RelayCommand]
	private Task Cancel() => _navigationService.GoBackAsync();
}

/// <summary>
/// Send to crafting, step 2: the picked pieces laid out on mats, one cut document per mat (a batch).
/// </summary>
public partial class SendToCraftingPreviewViewModel : BaseViewModel, INavigationParameterReceiver
{
	/// <summary>Gap between pieces and to the mat's edge, in mm.</summary>
	public const float PieceSpacingInMm = 5f;

	private readonly INavigationService _navigationService;

	public SendToCraftingPreviewViewModel(INavigationService navigationService) => _navigationService = navigationService;

	public ObservableCollection<ICraftingDocument> CraftingDocuments { get; } = [];

	[ObservableProperty] private CuttingMat _selectedMat;
	[ObservableProperty] private string _currentUnit = "mm";
	[ObservableProperty] private double _canvasDimension;
	[ObservableProperty] private bool _isContentHidden;

	public int CraftingDocumentsCount => CraftingDocuments.Count;
	public string SelectedMatInfo => SelectedMat?.Name;

	public Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		// Both keys are needed. Values of another type make the casts throw.
		if (parameters?.TryGetValue(SendToCraftingOverviewViewModel.PiecesParameter, out var pieces) == true
			&& parameters.TryGetValue(SendToCraftingOverviewViewModel.MatParameter, out var mat))
			Load((List<QuiltPatches>)pieces, (CuttingMat)mat);
		return Task.CompletedTask;
	}

	/// <summary>Lays the pieces in rows on mats; a mat that is full starts a new document.</summary>
	public void Load(List<QuiltPatches> pieces, CuttingMat mat)
	{
		SelectedMat = mat;
		CraftingDocuments.Clear();
		// Stays null until the first piece, which always opens the first document.
		ICraftingDocument document = null;
		float x = 0, y = 0, rowHeight = 0;
		foreach (var patch in pieces)
			for (int i = 0; i < patch.Count; i++)
			{
				var shape = patch.FabricYardage.Shape;
				// A piece stays in the row while x + width + spacing fits the mat width, and the
				// first piece of a document never wraps. Example: 100 mm pieces on a 304.8 mm mat
				// sit at x 0, 105 and 210; since 210 + 105 > 304.8, the third piece starts a new
				// row.
				if (document is not null && x + shape.Width + PieceSpacingInMm > mat.WidthInMm)
				{
					x = 0;
					y += rowHeight;
					rowHeight = 0;
				}
				// A new document starts for the first piece, or when the piece would pass the
				// mat's bottom. A piece taller than the mat gets a document of its own.
				if (document is null || y + shape.Height + PieceSpacingInMm > mat.HeightInMm)
				{
					document = CraftingDocument.Create();
					document.SetupEmptyDocument(mat.WidthInMm, mat.HeightInMm);
					// Batch ids count from 1, in the order the documents are made.
					document.SetBatchId(CraftingDocuments.Count + 1);
					CraftingDocuments.Add(document);
					// Each new mat starts filling from its top-left corner.
					x = y = rowHeight = 0;
				}
				// Shifts the shape so its smallest X and Y land one spacing in from the cell's
				// corner. Example: a minimum X of -20 at x 0 gives left = 25, which puts that
				// point at 5.
				float left = x + PieceSpacingInMm - shape.Points.Min(p => p.X), top = y + PieceSpacingInMm - shape.Points.Min(p => p.Y);
				// Without a fabric or colour, the piece is filled grey.
				var color = CraftingDocumentRGB.FromHex(shape.Fabric?.Color ?? "#808080");
				// Builds an SVG-style path "M x,y L x,y … Z". Invariant formatting keeps the
				// decimal point a dot in every culture, because a comma would split the
				// coordinates.
				document.AddPath("M" + string.Join(" L", shape.Points.Select(p => FormattableString.Invariant($"{p.X + left},{p.Y + top}"))) + " Z", color, FillRule.nonzero, null, null);
				x += shape.Width + PieceSpacingInMm;
				// The row is as tall as its tallest piece plus spacing.
				rowHeight = Math.Max(rowHeight, shape.Height + PieceSpacingInMm);
			}
		// Both are computed properties, so bindings are notified by hand once loading is done.
		OnPropertyChanged(nameof(CraftingDocumentsCount));
		OnPropertyChanged(nameof(SelectedMatInfo));
	}

	/// <summary>Opens the documents in the crafting app's project for quilts, after the slide.</summary>
	[RelayCommand]
	private Task SendToCrafting()
	{
		IsNavigated = true;
		// A copy of the list is passed, so later changes to CraftingDocuments don't reach it.
		return _navigationService.NavigateAsync(nameof(SendToCraftingAnimationPage),
			new() { [SendToCraftingAnimationPageViewModel.DocumentsParameter] = CraftingDocuments.ToList() });
	}

	[RelayCommand]
	private Task Back() => _navigationService.GoBackAsync();

	[RelayCommand]
	private Task Cancel() => _navigationService.NavigateBackAsync();

	[RelayCommand]
	private void ToggleHelpMode() => IsInHelpMode = !IsInHelpMode;

	[RelayCommand]
	private void BatchHelp() => IsInHelpMode = true;
}
