using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.App.Shared.Models;

/// <summary>
/// One toolbar button as ToolbarButtonWithOverlay binds it. The icon colour follows IsActive and
/// the theme colours.
/// </summary>
public class ToolbarItems : ObservableObject
{
    public ToolbarItems()
    {
        // The handler holds this item only weakly, so the static AppColors event alone does not
        // keep a discarded item alive.
        var weak = new WeakReference<ToolbarItems>(this);
        _observerFn = n => { if (weak.TryGetTarget(out var item)) item.OnPropertyChanged(nameof(IconColor)); };
        AppColors.AppColorsIsUpdated += _observerFn;
    }

    private readonly AppColors.AppColorsIsUpdatedEvent _observerFn;

    /// <summary>
    /// Removes the handler from the static event. Until this is called, the delegate stays
    /// subscribed.
    /// </summary>
    public void CleanupObservers() => AppColors.AppColorsIsUpdated -= _observerFn;

    public Color IconColor => IsActive ? AppColors.EmbroideryMenuButtonActiveIconColor : AppColors.PrimaryTextColor;

    private string _itemIcon;
    public string ItemIcon { get => _itemIcon; set => SetProperty(ref _itemIcon, value); }

    private bool _isEnabled = true;
    public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value); }

    private bool _isActive;
    public bool IsActive
    {
        get => _isActive;
        // IconColor depends on IsActive, so its change is raised only when IsActive actually
        // changes.
        set { if (SetProperty(ref _isActive, value)) OnPropertyChanged(nameof(IconColor)); }
    }
}
