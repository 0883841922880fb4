/*
 * Handles taps in a recent-files preview list. Both handlers use the view model resolved from the
 * service provider and one shared animation helper instance. A tap on a grid item either opens the
 * flyout or starts a sketch animation of the converted document. The image button closes the
 * flyout and animates from the button's position.
 */
using Cyvarix.Crafting.CustomControls;
using Cyvarix.Crafting.Models;
using Cyvarix.Crafting.ViewModels.VaultLibrary;
using Mopups.Services;
using static Mopups.Services.MopupService;

namespace Cyvarix.Crafting.Views.Controls.VaultLibrary;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RecentFilesPreview : ContentView
{
    public CraftingVaultViewModel ViewModel;
    public RecentFilesPreview()
    {
        InitializeComponent();
        ListOfTechniques.SelectedIndex = 0;
        // GetService returns null if the view model isn't registered, and both handlers
        // dereference it without a check.
        ViewModel = MauiProgram.ServiceProvider.GetService<CraftingVaultViewModel>();

        PropertyChanged += RecentFilesPreview_PropertyChanged;
    }

    private void RecentFilesPreview_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (sender is Grid gr && gr.BindingContext is CraftingTechniques technique)
        {
            Analytics.TrackEvent("Thumbnail preview tapped for " + technique.GetType().Name);

            // && binds tighter than ||, so this means (neither iOS nor Mac Catalyst) or no current
            // image. On Android it always opens the flyout; on iOS it does so only when no image
            // is set.
            if (!OperatingSystem.IsIOS() && !OperatingSystem.IsMacCatalyst() || animationHelper.CurrentAnimationImage == null)
            {
                ViewModel.CraftingMainViewManager.OpenCloseFlyout(Permission.Open);
                return;
            }
            if (!GestureNotificationDialog.HasBeenDismissed)
            {
                AnimationHelper.GestureNotification.ShowGestureNotification(ViewModel.CraftingMainViewManager.MainPage, "LongPressGesture", 10);
            }
            AnimationHelper.GestureNotification.AddViewReloadHandler(() => ViewModel.CraftingMainViewManager.Reload());
            // The as cast gives null for techniques that aren't recent files. The start rectangle
            // falls back to the workspace top area when the parent isn't a BottomSheet.
            animationHelper.GenerateSketchAnimation(await DocumentService.ConvertCraftingTechniqueToCraftingDocument(technique as CraftingVaultRecentFile, VaultDesignPattern.Library), (ViewModel.CraftingMainViewManager.Parent as BottomSheet)?.DragHandleAbsoluteRectangle ?? AnimationHelper.TopAreaOfWorkSpace);
        }
    }

    AnimationHelper animationHelper = AnimationHelper.GetCurrentInstance();

    private async void ImageButton_Pressed(object sender, EventArgs e)
    {
        if (sender is ImageButton imgButton && imgButton.BindingContext is CraftingTechniques technique)
        {
            Analytics.TrackEvent("Send to copying area found.");
            ViewModel.CraftingMainViewManager.OpenCloseFlyout(Permission.Close);
            animationHelper.AppResources = ViewModel.CraftingMainViewManager;
            // The animation starts from a 48 by 48 box at the left edge, level with the button's
            // absolute Y.
            animationHelper.GenerateSketchAnimation(await DocumentService.ConvertCraftingTechniqueToCraftingDocument(technique as CraftingVaultRecentFile, VaultDesignPattern.Library), new Microsoft.Maui.Graphics.Rect(0, imgButton.AbsoluteBounds.Y, 48, 48));
        }
    }

    public int index;
}
