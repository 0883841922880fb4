/*
 * Shows or hides the ManageMachinesIndicator from a stored boolean preference, reading it once at
 * construction and again whenever any string message arrives through the default messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using EmbroideryApp.Resources.Localization;
using EmbroideryApp.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace EmbroideryApp.Views.Controls.Crafting;

public partial class CraftingOutputPanel : ContentView
{
    private const string UpdateIconStatusKey = "IsUpdateAvailable";

    public CraftingOutputPanel()
    {
        InitializeComponent();

        // Every string message sent on the default messenger triggers a re-read; the message text
        // itself is ignored.
        WeakReferenceMessenger.Default.Register<string>(this, OnMessageReceived);

        UpdateIconVisibilityFromPreferences();
    }

    private void OnMessageReceived(object recipient, string message)
    {
        UpdateIconVisibilityFromPreferences();
    }

    private void UpdateIconVisibilityFromPreferences()
    {
        // Defaults to false, so the indicator stays hidden until the preference has been stored as
        // true.
        var isAvailable = Preferences.Get(UpdateIconStatusKey, false);
        SetUpdateIconVisibility(isAvailable);
    }

    private void SetUpdateIconVisibility(bool isVisible)
    {
        ManageMachinesIndicator.IsVisible = isVisible;
    }
}
