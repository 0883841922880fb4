/*
 * Handles a tap on a canvas menu button by first switching off both zoom-selection modes, then
 * either running the home action or processing a menu item group. For a group it blocks an invalid
 * save, updates selection, runs the item and button handlers in turn, and then sets which submenu
 * popup is shown. Exceptions are written to the console, not rethrown.
 */
#region

using CommunityToolkit.Mvvm.Input;
using quasaBex.Quilting.Helpers;
using quasaBex.Quilting.Models;

#endregion

namespace quasaBex.Quilting.ViewModels;

public partial class CanvasPageViewModel : BaseViewModel
{
    [RelayCommand]
    public async Task MenuButtonTappedAsync(object data)
    {
        ZoomToRectangleStatus = ZoomToSelectionStatus = ZoomSelectionStatus.Inactive;

        try
        {
            if (data is MenuItemGroup menuItem && !IsHomeButtonAction(menuItem))
            {
                // An invalid save returns here, before any selection state changes.
                if (IsInvalidSaveAction(menuItem))
				{
                    EmptyProjectNameValidation();
                    return;
				}

                ToggleMenuItemsSelection(menuItem);

                if (menuItem.IconParameter == MenuButtons.Save ||
                    menuItem.IconParameter == MenuButtons.MultipleSelect ||
                    menuItem.IconParameter == MenuButtons.ZoomFlyout)
                {
                    //Ignore MultipleSelect item, if Help button is clicked
                    if (menuItem.IconParameter == MenuButtons.MultipleSelect && IsHelpButtonClicked) { }
                    else
                    {
                        // These three buttons also flip their own selection, except MultipleSelect
                        // while help is active.
                        menuItem.IsSelected = !menuItem.IsSelected;
                    }
                }

                await HandleMenuItemActions(menuItem);
                await HandleMenuButtonsAction(menuItem);

                // The popup is set only if the item has submenus and ended selected, so a
                // deselecting tap clears it.
                SelectedPopupMenu = menuItem.SubMenuItems?.Count > 0 && menuItem.IsSelected
                    ? menuItem
                    : null;

                // XOR toggles visibility for items with submenus (true becomes false, false
                // becomes true). MultipleSelect and items without submenus XOR with false, which
                // leaves it unchanged.
                IsSubMenuVisible = IsSubMenuVisible ^
                    ((menuItem.IconParameter is MenuButtons.MultipleSelect) ? false : menuItem.SubMenuItems?.Count > 0);

            }
            else if (IsHomeButtonAction(data))
            {
                await HomeButtonClickAsync();
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Exception occured: MenuButtonTapped: {ex.Message} ");
        }
    }
}
