namespace Cyvarix.Crafting;

// Messages (WeakReferenceMessenger) of the vault synchronisation.

public class SynchronizationInProgressMessage
{
    public bool IsSynchronizationInProgress { get; set; }
}

public class SynchronizationDoneMessage
{
    public bool IsSynchronizationDone { get; set; }
}
