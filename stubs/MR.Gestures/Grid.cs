// Stand-in for MR.Gestures' gesture-aware Grid. MAUI itself reports no mouse wheel, so on this
// host ScrollWheelChanged is raised only through OnScrollWheelChanged.
namespace MR.Gestures;

public class ScrollWheelEventArgs : EventArgs
{
    public ScrollWheelEventArgs(Point scrollDelta) => ScrollDelta = scrollDelta;

    /// <summary>How far the wheel turned, horizontally and vertically.</summary>
    public Point ScrollDelta { get; }
}

public class Grid : Microsoft.Maui.Controls.Grid
{
    public event EventHandler<ScrollWheelEventArgs> ScrollWheelChanged;

    protected virtual void OnScrollWheelChanged(ScrollWheelEventArgs e) => ScrollWheelChanged?.Invoke(this, e);
}
