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

/// <summary>Sent while a page navigation runs (true) and when it has ended (false).</summary>
public class NavigationMessage
{
    public bool NavigationInProgress { get; set; }
}
