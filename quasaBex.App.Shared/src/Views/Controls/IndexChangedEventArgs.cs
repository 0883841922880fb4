using System;

namespace quasaBex.App.Shared.Views.Controls;

/// <summary>
/// Event args for a change of the selected index.
/// </summary>
public class IndexChangedEventArgs
{
    /// <summary>
    /// Index of the previously-selected item.
    /// </summary>
    public int PreviousIndex { get; }

    /// <summary>
    /// Index of the selected item.
    /// </summary>
    public int CurrentIndex { get; }

    /// <summary>
    /// Internal constructor, so only this assembly can raise the event; no range check is made, so
    /// either index may be negative or past the end.
    /// </summary>
    internal IndexChangedEventArgs(int previousIndex, int currentIndex)
    {
        PreviousIndex = previousIndex;
        CurrentIndex = currentIndex;
    }
}
