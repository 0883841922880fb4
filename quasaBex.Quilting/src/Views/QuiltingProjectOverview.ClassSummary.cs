using quasaBex.Quilting.ViewModels.Fabrics;
using quasaBex.Quilting.ViewModels.Print;

namespace quasaBex.Quilting.Views;

/// <summary>
/// Represents the overview page for a quilting project.
/// </summary>
public partial class QuiltingProjectOverview : ContentPage
{
}
