using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.Models.Quilt;
using quasaBex.Quilting.Services.Interfaces;

namespace quasaBex.Quilting.ViewModels.Print;

/// <summary>A tab of the print area (the layouts of the print: quilt map, block instructions).</summary>
public partial class PrintLayoutTab : ObservableObject
{
	public string Title { get; set; }
	public string Icon { get; set; }
	public string ToolTipText { get; set; }
	public List<PrintLayoutTab> SubLayouts { get; set; } = [];

	[ObservableProperty]
	private bool _isSelected;
}

/// <summary>The print instructions of a quilt: its blocks (and strips) with the pieces to cut.</summary>
public partial class PrintInstructionsViewModel : BaseViewModel
{
	private readonly IStitchingInstructionsService _instructionsService;

	public PrintInstructionsViewModel(IStitchingInstructionsService instructionsService)
	{
		_instructionsService = instructionsService;
		// The first tab starts marked, which matches the SelectedLayout that Load sets.
		Layouts = [new() { Title = "Quilt map", IsSelected = true }, new() { Title = "Block instructions" }];
	}

	public List<PrintLayoutTab> Layouts { get; }

	public ObservableCollection<QuiltPieceDetail> BlockInstructions { get; } = [];

	[ObservableProperty]
	private PrintLayoutTab _selectedLayout;

	[ObservableProperty]
	private PrintLayoutTab _selectedSubLayout;

	[ObservableProperty]
	private QuiltPieceDetail _selectedInstruction;

	public void Load(QuiltProjectData data)
	{
		BlockInstructions.Clear();
		foreach (var detail in _instructionsService.GetPieceDetails(data))
			BlockInstructions.Add(detail);
		// Every load returns to the quilt map tab.
		SelectedLayout = Layouts[0];
	}

	[RelayCommand]
	private void LayoutTapped(PrintLayoutTab tab)
	{
		foreach (var layout in Layouts)
			layout.IsSelected = layout == tab;
		SelectedLayout = tab;
	}

	[RelayCommand]
	private void SubLayoutTapped(PrintLayoutTab tab)
	{
		// Only the sub tabs of the current layout are re-marked. With no layout selected, none are
		// marked, yet SelectedSubLayout is still set.
		foreach (var layout in SelectedLayout?.SubLayouts ?? [])
			layout.IsSelected = layout == tab;
		SelectedSubLayout = tab;
	}

	[RelayCommand]
	private void BlockInstructionTapped(QuiltPieceDetail detail)
	{
		foreach (var item in BlockInstructions)
			item.IsSubSectionVisible = item == detail && !item.IsSubSectionVisible;
		SelectedInstruction = detail;
	}
}
