namespace quasaBex.SewingAssistant.Models;

/// <summary>
/// Interface describing a Project.
/// </summary>
public interface IProject
{
    string ID { get; }
    string Name { get; }
    /// <summary>
    /// Typed as object so an image source or a URI can both be bound.
    /// </summary>
    object ImageSourceOrURI { get; }
}
