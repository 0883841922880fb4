/*
 * Code-behind for a MAUI view that hands both the end of group-name entry and its loss of focus to
 * the same page view-model handler, so one edit can trigger it twice.
 */
using System;
using EmbroideryApp.ViewModels;

namespace EmbroideryApp.Views.Controls.Crafting;

[Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
public partial class CraftingMultiSelectionView : Microsoft.Maui.Controls.ContentView
{
   /// <summary>
   /// The view model is looked up from BindingContext on each access, so it is null and the
   /// handlers do nothing until that context is set to this type.
   /// </summary>
   private CraftingMachineCanvasPageViewModel? _viewModel => BindingContext as CraftingMachineCanvasPageViewModel;

   public CraftingMultiSelectionView()
   {
      InitializeComponent();
   }

   private void GroupNameCompleted(object sender, EventArgs e)
   {
      _viewModel?.OnGroupNameChanged();
   }

   private void GroupNameUnfocused(object sender, Microsoft.Maui.Controls.FocusEventArgs e)
   {
      _viewModel?.OnGroupNameChanged();
      
      // 強制刷新 IsFocused 狀態
      GroupNameInput.IsEnabled = false;
      GroupNameInput.IsEnabled = true;
   }

}
