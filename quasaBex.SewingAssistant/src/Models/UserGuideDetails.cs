/*
 * Locates a user guide file by its name, folder and language code.
 */
namespace quasaBex.SewingAssistant.Models;

public class UserGuideDetails
{
    public string FileName { get; set; }
    public string Folder { get; set; }
    public string LanguageCode { get; set; }
}
