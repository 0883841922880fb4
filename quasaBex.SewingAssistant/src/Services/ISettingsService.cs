/*
 * Exposes app settings such as start page, selected machine, visited flags and an images version
 * number, and saving and loading a UserData model.
 */
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Services;

public interface ISettingsService
{
    string StartPage { get; set; } 
    string SelectedMachineId { get; set; }
    string UserName { get; set; }
    
    bool IsOnboardingVisited { get; set; }
    bool IsWalkthroughVisited { get; set; }
    bool IsImageUpdateNeeded { get; set; }
    int SewingAssistantImagesVersion { get; set; }

    void SaveUserModel(UserData data);
    UserData GetUserModel();

}
