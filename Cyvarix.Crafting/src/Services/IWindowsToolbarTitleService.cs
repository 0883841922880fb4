/*
 * Sets the title text shown in the Windows toolbar.
 */
namespace Cyvarix.Crafting.Services;

public interface IWindowsToolbarTitleService
{
    void SetTitle(string title);
}
