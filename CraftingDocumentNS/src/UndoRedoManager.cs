/*
 * Keeps bounded undo and redo histories of named actions that restore document states, and raises
 * change notifications for UndoAvailable and RedoAvailable after each change so bound UI can
 * refresh. Callers record a state with AddPreUndo before changing the document. ApplyUndo and
 * ApplyRedo then pop one entry, run it, and push the caller's current-state action onto the
 * opposite stack under the same name.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace CraftingDocumentNS
{
  public class UndoRedoManager : ObservableObject
  {

    public int MaxUndoStates { get; set; } = 20;

    public int NumberOfStates { get { return _undos.Count + _redos.Count; } }

    internal void Clear()
    {
      _undos.Clear();
      _redos.Clear();                   
      OnPropertyChanged("UndoAvailable");
      OnPropertyChanged("RedoAvailable");
    }

    void TrimUndoStates()
    {
      // Drops the oldest entries, undos first and then redos, until the two stacks together hold
      // at most MaxUndoStates; with 20 allowed, a 21st push loses the oldest undo.
      bool Done() => NumberOfStates <= MaxUndoStates;
      foreach (var undoList in new[] { _undos, _redos })
      {
        while (undoList.Count > 0)
        {
          if (Done())
            return;
          undoList.TrimOneFromBottom();
        }
      }
  	}				

    public struct UndoState
    {
      public Action DocumentStateApplier { get; set; }
      public string Name { get; set; }
    }

    private class Stack
    {
      public void PushOnTop(UndoState undoState)
      {
        _list.Add(undoState);
      }

      public int Count { get { return _list.Count; } }

      public UndoState PopFromTop()
      {
        var x = _list.Count - 1;
        var val = _list[x];
        _list.RemoveAt(x);
        return val;
      }

      /// <summary>
      /// Top and PopFromTop throw on an empty list; the manager checks Count before calling them.
      /// </summary>
      public UndoState Top { get { return _list[_list.Count - 1]; } }

      public void TrimOneFromBottom()
      {
        _list.RemoveAt(0);
      }

      public void Clear()
      {
        _list.Clear();
      }

      List<UndoState> _list = new();
    }

    private Stack _undos = new Stack();
    private Stack _redos = new Stack();

    internal bool ApplyUndo(UndoState revertToCurentState)
    {
      if (_undos.Count == 0)
        return false;
      var undo = _undos.PopFromTop();
      // The applier runs before the redo push, so if it throws, the undo entry is already gone and
      // no redo is recorded.
      undo.DocumentStateApplier();
      // establish the redo with the current incoming state so we can come back to where we was when undo was tapped
      var redoState = (new UndoState() { DocumentStateApplier = revertToCurentState.DocumentStateApplier, Name = undo.Name });
      _redos.PushOnTop(redoState);
      OnPropertyChanged("UndoAvailable");
      OnPropertyChanged("RedoAvailable");
      return true;
    }

    internal bool ApplyRedo(UndoState revertToCurentState)
    {
      if (_redos.Count == 0)
        return false;
      var redo = _redos.PopFromTop();
      redo.DocumentStateApplier.Invoke();
      // establish the undo with the current incoming state so we can come back to where we was when undo was tapped
      var undoState = (new UndoState() { DocumentStateApplier =revertToCurentState.DocumentStateApplier, Name = redo.Name });
      _undos.PushOnTop(undoState);
      OnPropertyChanged("UndoAvailable");
      OnPropertyChanged("RedoAvailable");
      return true;
    }

    public bool UndoAvailable { get { return _undos.Count > 0; } }
    public bool RedoAvailable { get { return _redos.Count > 0; } }

    internal void AddPreUndo(UndoState undoState)
    {
      // A new change discards any redo history, so the trim that follows removes only undos.
      _redos.Clear();
      _undos.PushOnTop(undoState);
      TrimUndoStates();
      OnPropertyChanged("UndoAvailable");
      OnPropertyChanged("RedoAvailable");
    }
  }
}
