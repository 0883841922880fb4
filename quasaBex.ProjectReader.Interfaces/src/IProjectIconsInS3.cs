/*
 * Fetches the icons for a machine's projects, then gives a local path for each icon.
 */
namespace quasaBex.ProjectReader.Interfaces
{
    public interface IProjectIconsInS3
    {
        Task<bool> FetchIconsForMachine(string machineID);
        Task<string?> GetPathForIconFile(string machineID, string projectID);
    }
}
