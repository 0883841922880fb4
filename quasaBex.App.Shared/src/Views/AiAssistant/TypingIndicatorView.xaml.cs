/*
 * Bobs three dots in turn while the view is visible. IsVisible changes set _isAnimating, and
 * becoming visible starts StartAnimation, which checks the flag only between full rounds, so
 * hiding stops the loop after the current round.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.App.Shared.Views.AiAssistant;

public partial class TypingIndicatorView : ContentView
{
    private bool _isAnimating;

    public TypingIndicatorView()
    {
        InitializeComponent();

        // Runs the IsVisible handling once at creation, so a view that starts visible animates
        // without a later change.
        OnPropertyChanged(nameof(IsVisible));
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == nameof(IsVisible))
        {
            if (IsVisible)
            {
                _isAnimating = true;
                StartAnimation();
            }
            else
            {
                _isAnimating = false;
            }
        }
    }

    public async void StartAnimation()
    {
        var dots = new[] { Dot1, Dot2, Dot3 };

        while (_isAnimating)
        {
            foreach (var dot in dots)
            {
                await dot.TranslateTo(0, -6, 150);
                await dot.TranslateTo(0, 0, 150);
            }

            // One round takes about 1050 ms: three dots at 300 ms each, plus this 150 ms pause.
            await Task.Delay(150);
        }
    }
}
