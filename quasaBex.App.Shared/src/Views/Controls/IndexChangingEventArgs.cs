namespace quasaBex.App.Shared.Views.Controls;

/// <summary>
/// Provides data for an upcoming change of the selected index.
/// </summary>
public class IndexChangingEventArgs
{
    /// <summary>
    /// The index of the currently-selected tab.
    /// </summary>
    public int CurrentIndex { get; }

    /// <summary>
    /// The index of the tab that is about to be selected.
    /// </summary>
    public int NewIndex { get; }

    /// <summary>
    /// Internal, so outside code reads these values but cannot build one; the indices are stored as
    /// passed, unchecked against any item count.
    /// </summary>
    internal IndexChangingEventArgs(int currentIndex, int newIndex)
    {
        CurrentIndex = currentIndex;
        NewIndex = newIndex;
    }
}
