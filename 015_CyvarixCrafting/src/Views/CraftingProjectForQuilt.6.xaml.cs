using Cyvarix.Crafting.SewingAssistant.Services.BLE.Quilter;
using Microsoft.Maui.Controls.Platform;
using quasaBex.Crafting.Document.Kinde;

namespace Cyvarix.Crafting.Views;
public partial class CraftingProjectForQuilt : ContentPage, ITouchCanvasViewHandlerDelegate
{
}
