using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Services;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Services.Interfaces;
using quasaBex.Quilting.ViewModels.Print;

namespace quasaBex.Quilting.ViewModels;

/// <summary>
/// The project overview of a quilt (navigation parameter "QuiltFilePath"): its data and print instructions.
/// </summary>
public partial class QuiltingProjectOverviewViewModel : BaseViewModel, INavigationParameterReceiver
{
	private readonly IRecentsService _recentsService;
	private readonly IQuiltLayoutService _layoutService;

	public QuiltingProjectOverviewViewModel(IRecentsService recentsService, IQuiltLayoutService layoutService, PrintInstructionsViewModel printInstructions)
	{
		_recentsService = recentsService;
		_layoutService = layoutService;
		PrintInstructions = printInstructions;
	}

	public PrintInstructionsViewModel PrintInstructions { get; }

	[ObservableProperty]
	private QuiltProjectData _quiltProjectData;

	[ObservableProperty]
	private bool _showSmallButton;

	public async Task OnNavigatedTo(Dictionary<string, object> parameters)
	{
		// Only the quilt file path parameter loads anything, and its value must be a string.
		// Without it, the previous project stays shown.
		if (parameters?.TryGetValue(CanvasPageViewModel.QuiltFilePathParameter, out var path) == true)
			Load(await _recentsService.LoadAsync((string)path));
	}

	public void Load(QuiltProjectFile file)
	{
		// The print instructions are built from this same project data, so the data is assigned
		// first.
		QuiltProjectData = _layoutService.CreateProjectData(file);
		PrintInstructions.Load(QuiltProjectData);
	}
}
