namespace quasaBex.SewingAssistant.Views.Controls;

/// <summary>Whether a <see cref="BottomSheetContainer"/> shows its content.</summary>
public enum BottomSheetState { Hidden, Shown }

/// <summary>A sheet on the page that shows one view at a time; hidden until shown.</summary>
public class BottomSheetContainer : ContentView
{
    public BottomSheetContainer() => IsVisible = false;

    public BottomSheetState State
    {
        get => IsVisible ? BottomSheetState.Shown : BottomSheetState.Hidden;
        set => IsVisible = value != BottomSheetState.Hidden;
    }

    /// <summary>Shows the view in the sheet.</summary>
    public Task ShowAsync(View content)
    {
        Content = content;
        State = BottomSheetState.Shown;
        return Task.CompletedTask;
    }
}
