namespace quasaBex.SewingAssistant.ViewModels;

/// <summary>
/// The speed the learn cards' players resume at (1 is normal speed).
/// </summary>
public static class VideoParams
{
    public static double PlayBackSpeed { get; set; } = 1;
}
