/*
 * Handles taps on library file entries and their check boxes, and replays the file list when its
 * order changes. A tap on an entry passes its model to the OnFileClicked callback. A check-box tap
 * reloads the library's vault items of the same type hint and moves selection to the first hidden
 * one, naming the swap in a toast. The order handler clears the navigation busy flag and reloads
 * the list behind slide and fade animations. _isToastShowing is shared across check-box taps, so
 * overlapping taps skip the toast.
 */
using CommunityToolkit.Maui.Alerts;
using EmbroideryApp.Features.Library.Services;
using EmbroideryApp.Helpers;
using EmbroideryApp.Models.Library;
using EmbroideryApp.Services.Navigation;
using System.Collections.Specialized;
using System.Text;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class LibraryFilesView : ContentView
{
    /// <summary>
    /// Set only while a swap toast is being awaited; a tap arriving meanwhile still swaps the files
    /// but shows no toast.
    /// </summary>
    private bool _isToastShowing = false;

    /// <summary>
    /// Receives the tapped model; when no callback is set, taps on entries do nothing.
    /// </summary>
    public Action<LibraryFileModel> OnFileClicked { get; set; }

    private async void OnLibraryFileTapped(object sender, TappedEventArgs e) 
    {
        if (e.Parameter is LibraryFileModel libraryFileModel)
        {
            OnFileClicked?.Invoke(libraryFileModel);
        }
    }

    private async void OnCheckBoxChecked(object sender, TappedEventArgs e)
    {
        if (e.Parameter is LibraryFileModel libraryFileModel)
        {
            var vaultDatabase = ServiceHelper.GetService<IVaultLibraryDatabase>();
            var libraryFiles = await vaultDatabase.GetByLibraryId(libraryFileModel.LibraryId);

            // Wraps each vault item of the library whose type hint matches the tapped file's, so
            // only files of one type take part in the swap.
            var filteredLibraryFiles = libraryFiles
                                        .Where(file => file.TypeHint == libraryFileModel.TypeHint)
                                        .Select(file => new LibraryFileModel { VaultItem = file })
                                        .ToList();

            if(!libraryFileModel.IsSelected && filteredLibraryFiles.Any(x => x.HasEmbroideryFiles))
            {
                // Resetting to 0 after the spin lets the next RotateTo(360) turn again instead of
                // starting at its target.
                await _libraryFilesGrid.RotateTo(360, 500);
                _libraryFilesGrid.Rotation = 0;
                var newFileType = filteredLibraryFiles.Where(x => x.IsHidden)
                                                    .FirstOrDefault();

                if(newFileType != null)
                {
                    // Removed first so the search below for the currently shown file cannot pick
                    // the newly chosen one.
                    filteredLibraryFiles.Remove(newFileType);

                    newFileType.IsSelected = true;
                    newFileType.IsHidden = false;

                    var filteredlibraryFilesDescription = new StringBuilder();

                    // Only the first selected, visible file is hidden; when there is none, the
                    // toast names just the new file.
                    var existingLibraryFileType = filteredLibraryFiles?.Where(x => x.IsSelected && x.IsHidden == false).FirstOrDefault();
                    if (existingLibraryFileType != null)
                    {
                        existingLibraryFileType.IsHidden = true;
                        existingLibraryFileType.IsSelected = false;

                        filteredlibraryFilesDescription.AppendLine(string.Format(LocalizationManager.Instance["SwappedLibraryExtensionMessage"],
                                                                existingLibraryFileType.TypeHint,
                                                                $"{existingLibraryFileType.VaultItem.FileName}{existingLibraryFileType.VaultItem.FileExtension}"));
                        filteredlibraryFilesDescription.AppendLine();
                    }

                    filteredlibraryFilesDescription.AppendLine(string.Format(LocalizationManager.Instance["SwappedLibraryExtensionMessage"],
                                                                newFileType.TypeHint,
                                                                $"{newFileType.VaultItem.FileName}{newFileType.VaultItem.FileExtension}"));
                    filteredlibraryFilesDescription.AppendLine();

                    if (!_isToastShowing)
                    {
                        try
                        {
                            _isToastShowing = true;

                            await Toast.Make(filteredlibraryFilesDescription.ToString(), CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
                        }
                        finally
                        {
                            // Reset in finally so a failing Show does not block toasts on later
                            // taps.
                            _isToastShowing = false;
                        }
                    }
                }
            }
            else if(filteredLibraryFiles.Where(x => x.IsSelected).Count() == 1)
            {
                // Reached when the tapped file was already selected or no file of this type has
                // embroidery files. With exactly one selected file, the first selected visible
                // file is set selected and visible again.
                var defaultLibraryFileType = filteredLibraryFiles.Where(x => x.IsSelected && !x.IsHidden).FirstOrDefault();

                if(defaultLibraryFileType != null)
                {
                    defaultLibraryFileType.IsHidden = false;
                    defaultLibraryFileType.IsSelected = true;
                }
            }
        }
    }

    private void OnFilesOrderChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (sender is CollectionView view)
        {
            ServiceHelper.GetService<PageNavigationService>().IsBusy = false;

            // The async lambda is not awaited, so the handler returns before the animation
            // finishes.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                view.EmptyView = null;
                // The empty view is rebuilt on each change, so its text comes from the current
                // LocalizationManager strings.
                view.EmptyView = new Label
                {
                    Text = LocalizationManager.Instance["NoFilesAvailable"],
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };

                // Not awaited, so the slide to the right runs alongside the 200 ms fade out.
                view.TranslateTo(100, 0);
                await view.FadeTo(0, 200);
                await Task.Delay(500);

                view.ItemsSource = null;
                // Starting at -100 makes the reloaded list slide in from the left.
                view.TranslationX = -100;
                await Task.Delay(300);
                // Clearing and then reassigning the source makes the list rebuild from the view
                // model's current VaultItems. If ViewModel is not a ManageLibraryFilesViewModel,
                // the source stays null.
                view.ItemsSource = (ViewModel as ViewModels.ManageLibraryFilesViewModel)?.VaultItems;
                view.TranslateTo(0, 0);
                await view.FadeTo(1, 200);
            });
        }
    }
}
