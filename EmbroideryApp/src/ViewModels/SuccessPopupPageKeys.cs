/*
 * Keys naming the pieces of data used by a success popup page.
 */
using EmbroideryApp.Models;

namespace EmbroideryApp.ViewModels;

public enum SuccessPopupPageKeys
{
    Machine,
    SelectedHoop,
    Title,
    Message,
    Name,
}
