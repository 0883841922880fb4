/*
 * Records press and touch events and reports the seconds since the latest one, or null.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IPressTouchEvents
    {
        double? GetSecondsSinceLastTouchOrPressEvent();
        void Pressed();
        void Touched();
    }
}
