using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Views.ContentViews;

/// <summary>
/// Sheet shown when the new-user lessons are done; it hosts LearningCompleteView bound to the sheet,
/// whose image binds SelectedMachine, and passes its NavigateToSewingAssistant on.
/// </summary>
public class LearningCompleteBottomSheet : BaseBottomSheet
{
    public static readonly BindableProperty SelectedMachineProperty = BindableProperty.Create(nameof(SelectedMachine), typeof(Machine), typeof(LearningCompleteBottomSheet));

    public event EventHandler<EventArgs> NavigateToSewingAssistant;

    public LearningCompleteBottomSheet()
    {
        var view = new LearningCompleteView();
        view.NavigateToSewingAssistant += (s, e) => NavigateToSewingAssistant?.Invoke(this, e);
        Content = view;
        BindingContext = this;
    }

    public Machine SelectedMachine
    {
        get => (Machine)GetValue(SelectedMachineProperty);
        set => SetValue(SelectedMachineProperty, value);
    }
}
