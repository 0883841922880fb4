/*
 * Carries a project's listing data: name, folder, type, modified and last-sync times, an optional
 * upload id and a saved-file flag.
 */
namespace Cyvarix.Crafting.ViewModels;


public class ProjectInformation
{
    public string? FileUploadId { get; set; }
    public string? Name { get; set; }
    public string FolderPath { get; set; }
    public DateTime modifiedDate { get; set; }
    public DateTime? lastSynchronized { get; set; }
    public string Type { get; set; }
    public bool IsSavedFile { get; set; } = false;
}
