namespace Cyvarix.Crafting.Views.Controls;

/// <summary>
/// A button drawn with one uniform border (the app's ButtonUniBorderStyle).
/// </summary>
public class UniborderButton : Button
{
}
