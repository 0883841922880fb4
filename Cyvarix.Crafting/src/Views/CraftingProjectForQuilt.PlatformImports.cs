using Microsoft.Maui.Controls.Platform;

namespace Cyvarix.Crafting.Views;
public partial class CraftingProjectForQuilt : ContentPage
{
}
