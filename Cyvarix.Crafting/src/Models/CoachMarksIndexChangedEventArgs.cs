/*
 * Carries a screen position and a flag saying whether the vertical value is measured from the
 * bottom, all fixed once by the internal constructor.
 */
namespace Cyvarix.Crafting.Models;

public class CoachMarksIndexChangedEventArgs
{
    public double PositionX { get; }
    public double PositionY { get; }
    public bool RelativeToBottom { get; }

    internal CoachMarksIndexChangedEventArgs(double posX, double posY, bool relativeToBottom)
    {
        PositionX = posX;
        PositionY = posY;
        RelativeToBottom = relativeToBottom;
    }
}
