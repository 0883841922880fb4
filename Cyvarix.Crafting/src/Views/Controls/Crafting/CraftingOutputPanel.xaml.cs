/*
 * Shows or hides the manage-machines indicator from a stored boolean preference. The preference is
 * read once at construction and again whenever any string message arrives through the default
 * messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using Cyvarix.Crafting.Extensions;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels.Modals;
using Microsoft.Maui.Controls.Xaml;

namespace Cyvarix.Crafting.Views.Controls.Crafting;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CraftingOutputPanel : ContentView
{
   private const string UpdateIconStatusKey = "IsUpdateAvailable";

   public CraftingOutputPanel()
   {
      this.InitializeComponent();
      // Any string message triggers a re-read, whatever its content, and the weak registration
      // does not keep this view alive.
      WeakReferenceMessenger.Default.Register<string>(this, OnMessageReceived);
      this.UpdateIconVisibilityFromPreferences();
   }

   private void OnMessageReceived(object recipient, string message)
   {
       this.UpdateIconVisibilityFromPreferences();
   }

   private void UpdateIconVisibilityFromPreferences()
   {
      // Falls back to false, hiding the indicator, when the key has never been stored.
      var isAvailable = Preferences.Get(UpdateIconStatusKey, false);
      this.SetUpdateIconVisibility(isAvailable);
   }

   private void SetUpdateIconVisibility(bool isVisible)
   {
      this.ManageMachinesIndicator.IsVisible = isVisible;
   }
}
