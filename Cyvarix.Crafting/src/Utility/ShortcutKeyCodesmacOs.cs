namespace Cyvarix.Crafting.Utility;
public class ShortcutKeyCodesmacOs
{
    public const int CmdG = 5; // Grid
    public const int CmdR = 15; // Ruler    
    public const int CmdD = 51; // Remove Shape
    public const int CmdArrowLeft = 123; // left Arrow
    public const int CmdArrowRight = 124; // Right Arrow
    public const int CmdArrowUp = 126; // Up Arrow
    public const int CmdArrowDown = 125; // Down Arrow
    public const int CmdDelete = 51; // Remove Shape

}
