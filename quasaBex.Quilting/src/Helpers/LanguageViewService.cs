using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Helpers;

/// <summary>The view options of the canvas: the units, by their value (0 inch, 1 FQ, 2 centimeter, 3 millimeter).</summary>
public static class LanguageViewService
{
	public static List<ViewOptions> LanguageViewOptions { get; } =
		[new("Inch", 0, "en"), new("FQ", 1, "en"), new("Centimeter", 2, "en"), new("Millimeter", 3, "en")];

	public static bool IsAutoApplyChangesEnabled { get; set; } = true;
}
