/*
 * Sizes a preview popup from the main display when constructed, then exposes properties that
 * forward to a RecentFilesViewModel found in BindingContext. Getters read either flags on that
 * view model or fields of its SelectedFile, giving null or false when the context is another type
 * or no file is selected. Setters write through only when the context is that view model and are
 * otherwise ignored. Commands are looked up on every read, so they follow whatever context is
 * current. The IsCraftingFile setter also keeps the selected file's Techniques list in step with
 * the flag.
 */
using EmbroideryApp.ViewModels.VaultLibrary;
using EmbroideryApp.ViewModels;
using CommunityToolkit.Maui.Views;
using System.Windows.Input;
using Windows.System;
using Windows.Foundation;

namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class RecentFilesPreview : ContentView
{
    public RecentFilesPreview()
    {
        // InitializeComponent must run first, since it creates PreviewPopup, which the sizing
        // below uses.
        InitializeComponent();

        // The MainDisplayInfo values used here are in device pixels, so they are divided by the density.
        double HalfScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 2;

        // The popup takes 38% of the logical screen width; the height is fixed at half the logical
        // screen height.
        var popupWidthPercentage = 0.38;

        // Set the width to a percentage of the main display width
        PreviewPopup.WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density * popupWidthPercentage;
        // Set the height to a percentage of the main display height
        PreviewPopup.HeightRequest = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 2;
        // The left margin is half the screen minus half the popup, which centres the popup
        // horizontally; the top offset is a fixed 100. For example, a 2560x1440 display at density
        // 2.0 gives a logical width of 1280 and HalfScreenWidth 640. That yields a width of 486.4,
        // a height of 360, and a left margin of 640 - 243.2 = 396.8.
        PreviewPopup.Margin = new Thickness(HalfScreenWidth - PreviewPopup.WidthRequest / 2, 100, 0, 0);
        PreviewPopup.Opacity = 1.0;
    }

    // Binding the CloseCommand to the ClosePreviewCommand in the view model
    public ICommand CloseCommand => BindingContext is RecentFilesViewModel viewModel ? viewModel.ClosePreviewCommand : null;
    /// <summary>
    /// As with CloseCommand, this is re-read from the view model on every access and is null when
    /// the context is not a RecentFilesViewModel.
    /// </summary>
    public ICommand OpenCommand => BindingContext is RecentFilesViewModel viewModel ? viewModel.OpenInCanvasCommand : null;
    public bool IsOpening
    {
        // The pattern match makes this false whenever the context is not the view model, rather
        // than throwing.
        get => BindingContext is RecentFilesViewModel viewModel && viewModel.IsFileOpening;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.IsFileOpening = value;
            }
        }
    }

    public bool IsOnline
    {
        get => BindingContext is RecentFilesViewModel viewModel && viewModel.IsOnline;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.IsOnline = value;
            }
        }
    }

    public ICommand RenameCommand => BindingContext is RecentFilesViewModel viewModel ? viewModel.RenameCommand : null;

    public ICommand DownloadCommand => BindingContext is RecentFilesViewModel viewModel ? viewModel.DownloadCommand : null;

    public ICommand DeleteCommand => BindingContext is RecentFilesViewModel viewModel ? viewModel.DeleteCommand : null;

    public string LayersNumber
    {
        // The getter null-propagates through both the context and SelectedFile, so it yields null
        // before any file is selected. The setter writes straight into the selected file.
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.LayersNumber;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.LayersNumber = value;
            }
        }
    }

    public string ModifiedDate
    {
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.ModifiedDate;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.ModifiedDate = value;
            }
        }
    }

    public string FileName
    {
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.Title;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.Title = value;
            }
        }
    }

    public string FileSize
    {
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.FileSize;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.FileSize = value;
            }
        }
    }

    public bool IsCraftingFile
    {
        // Comparing with true turns the nullable result into false when either the context or
        // SelectedFile is missing.
        get => ((BindingContext as RecentFilesViewModel)?.SelectedFile)?.IsCraftingFile == true;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.IsCraftingFile = value;


                // True adds a CraftingFile tag, while false empties the list altogether, dropping
                // every other technique too.
                if (value == true)
                {
                    // The list is copied rather than edited in place, so a new list instance is
                    // assigned back to the file. For example, [X] becomes a new list [X,
                    // CraftingFile].
                    var techniques = viewModel.SelectedFile.Techniques == null
                        ? new List<CraftingTechniques>()
                        : new List<CraftingTechniques>(viewModel.SelectedFile.Techniques);

                    // The Contains check keeps the tag from appearing twice when the flag is set
                    // repeatedly.
                    if (!techniques.Contains(CraftingTechniques.CraftingFile))
                        techniques.Add(CraftingTechniques.CraftingFile);

                    viewModel.SelectedFile.Techniques = techniques;
                }
                else
                {
                    viewModel.SelectedFile.Techniques = new List<CraftingTechniques>();
                }
            }
        }
    }

    public string WidthMm
    {
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.WidthMm;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.WidthMm = value;
            }
        }
    }

    public string HeightMm
    {
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.HeightMm;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.HeightMm = value;
            }
        }
    }

    public string FileType
    {
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.Type;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.Type = value;
            }
        }
    }

    /// <summary>
    /// This selection flag lives on the view model itself, not on SelectedFile.
    /// </summary>
    public bool IsRecentFileSelected
    {
        get => (BindingContext as RecentFilesViewModel)?.IsRecentFileSelected == true;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.IsRecentFileSelected = value;
            }
        }
    }

    public object ImagePreviewSource
    {
        // Typed object so that whatever ImageSourceOrURI holds is passed through unchanged.
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.ImageSourceOrURI;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.ImageSourceOrURI = value;
            }
        }
    }

    public List<CraftingTechniques> Techniques
    {
        // The getter hands back the file's own list instance. Assigning here replaces the list
        // directly, without the CraftingFile handling done by IsCraftingFile.
        get => (BindingContext as RecentFilesViewModel)?.SelectedFile?.Techniques;
        set
        {
            if (BindingContext is RecentFilesViewModel viewModel)
            {
                viewModel.SelectedFile.Techniques = value;
            }
        }
    }
}
