using quasaBex.Quilting.Enums;
using quasaBex.Quilting.Models;
using quasaBex.Quilting.ViewModels;

namespace quasaBex.Quilting.Views.SubgridViews;

/// <summary>The drawing area of the canvas page: redraw, fit, ruler style and units.</summary>
public class CanvasLayout
{
	private readonly CanvasPageViewModel _viewModel;

	public CanvasLayout(CanvasPageViewModel viewModel) => _viewModel = viewModel;

	public RadioButtonRulerStyleTable RadioButtonRulerStyleTable { get; } = new();
	public float SeamAllowanceValue { get; set; } = 0.25f;
	public float SeamAllowanceView { get; set; } = 0.25f;

	/// <summary>Applies the block turns and redraws.</summary>
	public Task RefreshLayout() => _viewModel.RefreshDesign();

	public Task ZoomToFit()
	{
		_viewModel.IsZoomEnabled = false;
		_viewModel.IsPanEnabled = false;
		return RefreshLayout();
	}

	/// <summary>Shows the sizes in the unit of the selected style.</summary>
	public void SetUnitValue() => _viewModel.Units = (RadioButtonStyle)(int)RadioButtonRulerStyleTable.RadioButtonStyleCurrent switch
	{
		RadioButtonStyle.centimeter => MeasurementUnits.Centimeter,
		RadioButtonStyle.millimeter => MeasurementUnits.Millimeter,
		_ => MeasurementUnits.Inch,
	};

	public void ReDrawRulerAreas() => _viewModel.InvalidateCanvas?.Invoke();
}
