using quasaBex.Quilting.Models;

namespace quasaBex.Quilting.Views.Controls;

public partial class DimensionsCard
{
    /// <summary>Raised with the same argument as <see cref="UpdatedCommand"/>.</summary>
    public event EventHandler<DimensionChangedArgument> DimensionsChanged;

    public void FocusEntry() => DimensionEntry.Focus();
}
