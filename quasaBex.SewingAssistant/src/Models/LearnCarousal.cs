using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.SewingAssistant.Models;

/// <summary>
/// A learn card whose player controls (the first Grid of Parts) the template handlers toggle.
/// </summary>
public partial class LearnCarousal : ObservableObject
{
    public List<View> Parts { get; set; } = new();

    [ObservableProperty] private string _playPause;
}
