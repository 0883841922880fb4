namespace quasaBex.App.Shared.Views.Controls;

/// <summary>
/// A clear layer laid over a page while a coach mark shows: it takes the taps, so the controls
/// beneath cannot be used until the coach mark is gone.
/// </summary>
public class TransparentOverlay : ContentView
{
    public TransparentOverlay()
    {
        BackgroundColor = Colors.Transparent;
        GestureRecognizers.Add(new TapGestureRecognizer());
    }
}
