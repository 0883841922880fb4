using System;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core.Extensions;
using EmbroideryApp.Models.Library;
using EmbroideryApp.ViewModels.Vault_Library;
using Microsoft.Maui.Handlers;
using SkiaSharp;
using Microsoft.Maui.Dispatching;
using Mopups.Pages;
using Mopups.Services;
using EmbroideryApp.Services;

#if WINDOWS
using Microsoft.UI.Xaml.Media;
using ButtonFlyoutBase = Microsoft.UI.Xaml.Controls.Primitives.ButtonFlyoutBase;
using EmbroideryApp.Views.MyEmbroideries;
using System.Web;
using HAL.Momento;
using HAL.Momento.Wife;
using mobileApp.Services;
using quasaBex;
using quasaBex.Crafting;
using quasaBex.Crafting.Document;
using SkiaSharp.Views.Maui.Controls;
using quasaBex.Crafting.Document.Editor;
using Point = Microsoft.Maui.Graphics.Point;
#endif
namespace EmbroideryApp.Views.Controls.VaultLibrary;

public partial class LibraryFilesView
{
   private void libraryFilesCollection_OnScrolled(object? sender, ItemsViewScrolledEventArgs e)
    { 
        // detect when list is scrolled to bottom
         if (e.FirstVisibleItemIndex >= ((CollectionView) sender).ItemsSource.Count() - 30) 
            this.vm?.GetNextPageOfSortedLibraryFilesCommand.ExecuteAsync(null); 


    }
    
    private void ClosePreview_Tapped(object? sender, EventArgs e)
    {
        vm!.ClosePreview();
    }

  
}
