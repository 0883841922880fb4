namespace quasaBex.SewingAssistant.Models;

/// <summary>
/// A part of the list that changed; Id names its card in the parts view.
/// </summary>
public class PartModifiedEventArgs : EventArgs
{
    public Part Part { get; set; }
    public string Id { get; set; }
}
