/*
 * Holds the bindable state of one toolbar item: icon, class ID, visibility, red dot, enabled,
 * active, submenu, help ID and tooltip. Its icon and background colors are computed from IsActive
 * and the current AppColors values. The constructor subscribes to the static AppColors update
 * event through a weak reference. Whenever the colors change or IsActive flips, property-change
 * notifications for both colors are raised so bound views refresh. CleanupObservers unsubscribes
 * the handler.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Plugin.Maui.AppRating;
using quasaBex.App.Shared.Models;
using Cyvarix.Crafting.Views;
             
namespace Cyvarix.Crafting.Models;

[Obsolete("ToolbarItems is now available in a common location - please use quasaBex.App.Shared.Models.ToolbarItems instead.")]
public class ToolbarItems : ObservableObject
{
    /// <summary>
    /// Keeps the exact delegate instance so it can later be removed from the static event; a new
    /// lambda would not match.
    /// </summary>
    private AppColors.AppColorsIsUpdatedEvent _observerFn;  // Strong reference to the lamda function    

    private void RemoveObserver()
    {
      if (_observerFn != null)
      {
        AppColors.AppColorsIsUpdated -= _observerFn;
        _observerFn = null;
      }
    }

    public ToolbarItems()
    {
      // The handler captures only this weak reference, so the static event does not keep the item
      // alive.
      var weak = new WeakReference<ToolbarItems>(this);
      _observerFn = (n) => BumpColorProperties(weak);
      AppColors.AppColorsIsUpdated += _observerFn;
    }

    public void CleanupObservers()
    {
      RemoveObserver();
    }

    private static void BumpColorProperties(WeakReference<ToolbarItems> item)
    {
      // If the item has already been collected, the event is ignored.
      if (item.TryGetTarget(out var p)) p.BumpColorProperties();
    }

    public void BumpColorProperties()
    {
      // Both colors are computed, so only notifications are needed for bindings to re-read them.
      OnPropertyChanged(nameof(IconBackgroundColor));
      OnPropertyChanged(nameof(IconColor));
    }


    public Microsoft.Maui.Graphics.Color IconColor => IsActive 
      ? AppColors.EmbroideryMenuButtonActiveIconColor 
      : AppColors.PrimaryTextColor;

    public Microsoft.Maui.Graphics.Color IconBackgroundColor => IsActive 
      ? AppColors.EmbroideryMenuButtonIconColor 
      : AppColors.EmbroideryMenuButtonColor;

  public string ItemIcon
  {
    get => _itemIcon;
    set => SetProperty(ref _itemIcon, value);
  }
  private string _itemIcon;

  public string ItemClassID
  {
    get => _itemClassID;
    set => SetProperty(ref _itemClassID, value);
  }
  private string _itemClassID;

  public bool ItemVisible 
  { 
    get => _itemVisible; 
    set => SetProperty(ref _itemVisible, value);
  }
  private bool _itemVisible;


  public bool ShowRedDot 
  { 
    get => _showRedDot; 
    set => SetProperty(ref _showRedDot, value);
  }
  private bool _showRedDot;


  public bool IsEnabled 
  { 
    get => _isEnabled; 
    set => SetProperty(ref _isEnabled, value);
  }
  /// <summary>
  /// New items start enabled.
  /// </summary>
  private bool _isEnabled = true;

  
  public bool IsActive 
  { 
    get => _isActive; 
    set
    {
      // SetProperty returns true only when the value actually changed, so unchanged assignments do
      // not refresh the colors.
      if (SetProperty(ref _isActive, value))
      {
        BumpColorProperties();
        OnPropertyChanged(nameof(IsActive));
      }
    }
  }
  private bool _isActive;

  public bool HasSubMenu
  {
    get => _hasSubMenu; 
    set => SetProperty(ref _hasSubMenu, value);
  }
  private bool _hasSubMenu;


  public Cyvarix.Crafting.Views.HelpView.ID HelpId
  {
    get => _helpId;
    set => SetProperty(ref _helpId, value);
  }
  private HelpView.ID _helpId;


  public string TooltipText
  {
    get => _tooltipText;
    set => SetProperty(ref _tooltipText, value);
  }
  private string _tooltipText;

}
