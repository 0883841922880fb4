/*
 * Keys naming the values handed to a success popup page.
 */
namespace Cyvarix.Crafting.ViewModels;
public enum SuccessPopupPageKeys
{
    Machine,
    SelectedHoop,
    Title,
    Message,
    Name
}
