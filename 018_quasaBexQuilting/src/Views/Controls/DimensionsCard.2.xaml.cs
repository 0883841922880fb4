using Microsoft.Maui.Controls;

namespace quasaBex.Quilting.Views.Controls;

public partial class DimensionsCard : Border
{
}
