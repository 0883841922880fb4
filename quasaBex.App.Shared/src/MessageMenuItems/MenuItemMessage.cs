namespace quasaBex.App.Shared.MessageMenuItems;

/// <summary>
/// Sent through WeakReferenceMessenger when a menu bar item is clicked; subscribers match on the
/// item's ClassId.
/// </summary>
public class MenuItemMessage
{
    public string ClassId { get; set; }
}
