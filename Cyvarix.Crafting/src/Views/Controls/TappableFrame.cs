namespace Cyvarix.Crafting.Views.Controls;

/// <summary>
/// The header frame of the designs and shapes popup: a Frame (its taps are handled by the page).
/// </summary>
public class TappableFrame : Frame
{
}
