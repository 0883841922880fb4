namespace Cyvarix.Crafting;

// Messages (WeakReferenceMessenger) between the crafting pages, their views and view models.

/// <summary>
/// The coach-mark tour moved to step Index.
/// </summary>
public class CoachMarksMessenger
{
    public int Index { get; set; }
}

/// <summary>
/// A request to the lettering text editor, such as "EnableTextEditor".
/// </summary>
public class LetteringElementMessage
{
    public string LetteringMessage { get; set; }
}
