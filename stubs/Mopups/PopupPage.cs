// Stand-in for Mopups' PopupPage: a ContentPage shown above the current page by MopupService.
using System.Windows.Input;

namespace Mopups.Pages;

public class PopupPage : ContentPage
{
    public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
        BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
    public static readonly BindableProperty BackgroundClickedCommandProperty =
        BindableProperty.Create(nameof(BackgroundClickedCommand), typeof(ICommand), typeof(PopupPage));
    public static readonly BindableProperty HasKeyboardOffsetProperty =
        BindableProperty.Create(nameof(HasKeyboardOffset), typeof(bool), typeof(PopupPage), true);
    public static readonly BindableProperty IsAnimationEnabledProperty =
        BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);

    public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
    public ICommand BackgroundClickedCommand { get => (ICommand)GetValue(BackgroundClickedCommandProperty); set => SetValue(BackgroundClickedCommandProperty, value); }
    /// <summary>
    /// Nothing reads these two here; Mopups uses them to lift content above the keyboard and to
    /// animate the popup.
    /// </summary>
    public bool HasKeyboardOffset { get => (bool)GetValue(HasKeyboardOffsetProperty); set => SetValue(HasKeyboardOffsetProperty, value); }
    public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }

    public event EventHandler BackgroundClicked;

    /// <summary>Called by the platform when the area outside the content is tapped.</summary>
    public async Task SendBackgroundClick()
    {
        BackgroundClicked?.Invoke(this, EventArgs.Empty);
        if (BackgroundClickedCommand?.CanExecute(null) == true)
            BackgroundClickedCommand.Execute(null);
        if (OnBackgroundClicked())
            await Services.MopupService.Instance.RemovePageAsync(this);
    }

    /// <summary>True closes the popup.</summary>
    protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
}
