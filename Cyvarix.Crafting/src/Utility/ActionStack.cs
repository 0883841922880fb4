namespace Cyvarix.Crafting.Utility;

/// <summary>
/// A stack of undo actions: Push records how to undo a change, ApplyActionAndPop undoes the latest one.
/// </summary>
public class ActionStack
{
    private readonly Stack<Action> _actions = new();

    public void Push(Action action) => _actions.Push(action);

    public void ApplyActionAndPop()
    {
        if (_actions.TryPop(out var action))
            action();
    }

    public void Clear() => _actions.Clear();
}
