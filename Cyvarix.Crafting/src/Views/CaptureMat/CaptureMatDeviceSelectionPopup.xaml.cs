using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels;

namespace Cyvarix.Crafting.Views.CaptureMat;

public partial class CaptureMatDeviceSelectionPopup : ContentPage
{
}
