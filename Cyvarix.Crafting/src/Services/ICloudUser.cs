namespace Cyvarix.Crafting;

/// <summary>
/// The signed-in cloud user's profile, as RegisterAccountPage fills its fields from it.
/// </summary>
public interface ICloudUser
{
    string CloudUserFirstName { get; }
    string CloudUserLastName { get; }
    string CloudUserEmail { get; }
}
