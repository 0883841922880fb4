/*
 * Static helpers inside the library files view that set a file's selection flag, return a file
 * typed as object, and pair a file with a selected state.
 */
namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

using global::Cyvarix.Crafting.Models.Library;
using System.IO;
using CommunityToolkit.Maui.Alerts;

public partial class LibraryFilesView : ContentView
{
    #region Subclasses
    private sealed partial class FileSelectionHelpers
    {
        private static void SetSelected(LibraryFileModel file, bool isSelected)
        {
            // A null file is skipped, so the call does nothing.
            if (file != null)
            {
                file.IsSelected = isSelected;
            }
        }

        private static object AsObject(LibraryFileModel file)
        {
            return file;
        }

        /// <summary>
        /// The paired flag is always true, not read from the file's IsSelected.
        /// </summary>
        private static (LibraryFileModel File, bool IsSelected) WithSelection(LibraryFileModel file)
        {
            return (file, true);
        }
    }
    #endregion
}
