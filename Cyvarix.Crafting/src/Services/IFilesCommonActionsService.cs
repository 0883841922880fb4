/*
 * Acts on a remote file card by renaming, deleting or downloading it. Rename and delete also take
 * the displayed card collection, and only delete reports success.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Cyvarix.Crafting.ViewModels.VaultLibrary;

namespace Cyvarix.Crafting.Services;

public interface IFilesCommonActionsService
{
    void RenameRemote(FileCardViewModel selectedFile, ObservableCollection<FileCardViewModel> files);
    Task<bool> DeleteRemote(FileCardViewModel selectedFile, ObservableCollection<FileCardViewModel> files);
    void DownloadRemote(FileCardViewModel selectedFile);
}
